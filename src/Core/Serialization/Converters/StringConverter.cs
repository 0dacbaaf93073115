/*
 * Stores a string as a 1-D Uint8 tensor of its UTF-8 bytes with no terminator, the length being
 * the byte count; "héllo" becomes dims [6].
 */
using RalsaNo.ViMo.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo.ViMo.Core.Serialization.Converters
{
    internal class StringConverter : ValueConverter<string>
    {
        internal override string Read(in Value value, Type typeToConvert, ConverterOption options)
        {
            // A non-tensor or dimensionless Value reads as an empty string.
            if (!value.IsTensor)
            {
                return "";
            }
            var info = value.Info;
            if (info.Dims.Count() == 0)
            {
                return "";
            }
            // Dims[0] is the number of bytes, not characters.
            int count = info.Dims[0];
            return InteropServices.PtrToStringUTF8(value.TensorMutableData, count);
        }

        internal override Value Write(string value, ConverterOption options)
        {
            unsafe
            {
                // A null string makes GetBytes throw ArgumentNullException.
                byte[] array = System.Text.Encoding.UTF8.GetBytes(value);
                var dims = new long[] { array.Length };
                var result = Value.Create(dims, ScalarType.Uint8);
                var _data = result.TensorMutableData;
                var to = new Span<byte>(_data.ToPointer(), array.Length);
                var from = new Span<byte>(array);
                from.CopyTo(to);
                return result;
            }
        }
    }
}
