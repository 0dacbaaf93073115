/*
 * Converts a RotatedRect to and from a five-element float array value, with the array handled by
 * ValueSerializer.
 */
using System;
using OpenCvSharp;

namespace RalsaNo.ViMo.Core.Serialization.Converters.OpenCvSharp
{
    internal class RotatedRectConverter : ValueConverter<RotatedRect>
    {
        internal override RotatedRect Read(in Value value, Type typeToConvert, ConverterOption options)
        {
            var data = ValueSerializer.Deserialize<float[]>(value, options);
            // Order is center X, center Y, width, height, angle. The angle is passed through
            // unchanged, in the RotatedRect's own unit.
            return new RotatedRect(new Point2f(data[0], data[1]), new Size2f(data[2], data[3]), data[4]);
        }

        internal override Value Write(RotatedRect value, ConverterOption options)
        {
            return ValueSerializer.Serialize(new[] { value.Center.X, value.Center.Y, value.Size.Width, value.Size.Height, value.Angle }, options);
        }
    }
}
