/*
 * Converts a Rect to and from a four-element int array value, with the array itself handled by
 * ValueSerializer.
 */
using System;
using OpenCvSharp;

namespace RalsaNo.ViMo.Core.Serialization.Converters.OpenCvSharp
{
    internal class RectConverter : ValueConverter<Rect>
    {
        internal override Rect Read(in Value value, Type typeToConvert, ConverterOption options)
        {
            var data = ValueSerializer.Deserialize<int[]>(value, options);
            // Elements are X, Y, Width, Height, not two corners; Rect(10, 20, 30, 40) round-trips
            // as [10, 20, 30, 40].
            return new Rect(data[0], data[1], data[2], data[3]);
        }

        internal override Value Write(Rect value, ConverterOption options)
        {
            return ValueSerializer.Serialize(new[] { value.X, value.Y, value.Width, value.Height }, options);
        }
    }
}
