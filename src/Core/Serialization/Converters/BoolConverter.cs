/*
 * Stores a bool as a one-byte tensor: writing serializes 1 or 0 as a byte, and reading treats any
 * nonzero first data byte as true.
 */
using System;
using System.Linq;

namespace RalsaNo.ViMo.Core.Serialization.Converters
{
    internal class BoolConverter: ValueConverter<bool>
    {
        internal override unsafe bool Read(in Value value, System.Type typeToConvert, ConverterOption? options)
        {
            var buff = new byte[1];
            // Only the first byte of the tensor data is copied.
            var src = new Span<byte>(value.TensorMutableData.ToPointer(), buff.Count());
            var dst = new Span<byte>(buff);
            src.CopyTo(dst);

            return buff[0] != 0;
        }

        internal override Value Write(bool value, ConverterOption? options)
        {
            return ValueSerializer.Serialize((byte) (value ? 1 : 0), options);
        }
    }
}
