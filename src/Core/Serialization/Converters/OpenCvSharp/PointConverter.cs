/*
 * Converts an integer Point to and from an int array value in X, Y order, delegating the array to
 * ValueSerializer.
 */
using System;
using OpenCvSharp;

namespace RalsaNo.ViMo.Core.Serialization.Converters.OpenCvSharp
{
    internal class PointConverter : ValueConverter<Point>
    {
        internal override Point Read(in Value value, Type typeToConvert, ConverterOption options)
        {
            var data = ValueSerializer.Deserialize<int[]>(value, options);
            // Extra elements are ignored, and fewer than two elements throw
            // IndexOutOfRangeException.
            return new Point(data[0], data[1]);
        }

        internal override Value Write(Point value, ConverterOption options)
        {
            return ValueSerializer.Serialize(new[] { value.X, value.Y }, options);
        }
    }
}
