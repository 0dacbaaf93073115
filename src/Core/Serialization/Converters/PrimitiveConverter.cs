/*
 * Converts a single scalar to and from a 1-D tensor of length one, copying raw element memory in
 * both directions.
 */
using RalsaNo.ViMo.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace RalsaNo.ViMo.Core.Serialization.Converters
{
    /// <summary>
    /// byte sbyte ushort short int float double
    /// </summary>
    internal class PrimitiveConverter<T> : ValueConverter<T>
    {
        /// <summary>
        /// The Value must be a tensor with at least one element of T's size; its first element is
        /// read as T.
        /// </summary>
        internal override T Read(in Value value, Type typeToConvert, ConverterOption options)
        {
            unsafe
            {
                var arr = new T[1];
                var from = new Span<T>(value.TensorMutableData.ToPointer(), arr.Count());
                var to = new Span<T>(arr);
                from.CopyTo(to);
                return arr[0];
            }
        }
        internal override Value Write(T value, ConverterOption _)
        {
            unsafe
            {
                var arr = new T[] { value };
                var dims = new long[]{ arr.Count() };
                // T must be one of the keys in s_typeMap; for any other type this lookup throws
                // KeyNotFoundException.
                var result = Value.Create(dims, s_typeMap[typeof(T)]);
                var resultData = result.TensorMutableData;
                var to = new Span<T>(resultData.ToPointer(), arr.Count());
                var from = new Span<T>(arr);
                from.CopyTo(to);
                return result;
            }
        }
        /// <summary>
        /// uint is stored in an Int32 tensor bit for bit. For example, 4294967295 is held as the
        /// bit pattern of -1 and reads back as 4294967295 only when read as uint.
        /// </summary>
        private static readonly Dictionary<Type, ScalarType> s_typeMap = new Dictionary<Type, ScalarType>() {
            { typeof(byte), ScalarType.Uint8 },
            { typeof(sbyte), ScalarType.Int8 },
            { typeof(ushort), ScalarType.Uint16 },
            { typeof(short), ScalarType.Int16 },
            { typeof(int), ScalarType.Int32 },
            { typeof(float), ScalarType.Float32 },
            { typeof(double), ScalarType.Float64 },
            { typeof(uint), ScalarType.Int32 }
        };
    }
}
