/*
 * Converts a Point2f to and from a float array value in X, Y order, delegating the array itself to
 * ValueSerializer.
 */
using System;
using OpenCvSharp;

namespace RalsaNo.ViMo.Core.Serialization.Converters.OpenCvSharp
{
    internal class Point2fConverter : ValueConverter<Point2f>
    {
        internal override Point2f Read(in Value value, Type typeToConvert, ConverterOption options)
        {
            var data = ValueSerializer.Deserialize<float[]>(value, options);
            // Only the first two elements are read; a shorter array throws
            // IndexOutOfRangeException.
            return new Point2f(data[0], data[1]);
        }

        internal override Value Write(Point2f value, ConverterOption options)
        {
            return ValueSerializer.Serialize(new[] { value.X, value.Y }, options);
        }
    }
}
