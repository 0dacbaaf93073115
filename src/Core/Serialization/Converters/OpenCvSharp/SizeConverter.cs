/*
 * Converts an integer Size to and from an int array value, with the array handled by
 * ValueSerializer.
 */
using System;
using OpenCvSharp;

namespace RalsaNo.ViMo.Core.Serialization.Converters.OpenCvSharp
{
    internal class SizeConverter : ValueConverter<Size>
    {
        internal override Size Read(in Value value, Type typeToConvert, ConverterOption options)
        {
            var data = ValueSerializer.Deserialize<int[]>(value, options);
            // Width comes first, so a 640x480 Size is [640, 480], the reverse of the rows-first
            // order Mat shapes use.
            return new Size(data[0], data[1]);
        }

        internal override Value Write(Size value, ConverterOption options)
        {
            return ValueSerializer.Serialize(new[] { value.Width, value.Height }, options);
        }
    }
}
