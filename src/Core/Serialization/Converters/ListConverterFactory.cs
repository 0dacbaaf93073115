/*
 * Converts List<T> to and from Value in one of two forms, chosen by item type. For the seven
 * scalar types in s_typeMap, the whole list becomes one 1-D tensor whose memory is copied element
 * by element. Any other item type becomes a Value list whose children are serialised one by one
 * through ValueSerializer.
 */
using RalsaNo.ViMo.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo.ViMo.Core.Serialization.Converters
{
    internal class ListConverterFactory : ValueConverterFactory
    {
        internal override bool CanConvert(Type type)
        {
            if (!type.IsGenericType) return false;

            // Only List<T> itself is accepted, not subclasses or other list types.
            if (type.GetGenericTypeDefinition() != typeof(List<>)) return false;
            return true;
        }

        public override ValueConverter CreateConverter(Type type)
        {
            var itemType = type.GetGenericArguments()[0];
            Type converterType;
            // For example, List<float> takes the tensor path with Float32, while List<string> or
            // List<uint> take the child-list path.
            if (!s_typeMap.ContainsKey(itemType))
            {
                converterType = typeof(ListConverterInner<>);
            }
            else
            {
                converterType = typeof(PrimitiveListConverterInner<>);
            }

            return (ValueConverter)Activator.CreateInstance(converterType.MakeGenericType(itemType));
        }

        private static readonly Dictionary<Type, ScalarType> s_typeMap = new Dictionary<Type, ScalarType>() {
            { typeof(byte), ScalarType.Uint8 },
            { typeof(sbyte), ScalarType.Int8 },
            { typeof(ushort), ScalarType.Uint16 },
            { typeof(short), ScalarType.Int16 },
            { typeof(int), ScalarType.Int32 },
            { typeof(float), ScalarType.Float32 },
            { typeof(double), ScalarType.Float64 }
        };

        private class PrimitiveListConverterInner<T> : ValueConverter<List<T>>
        {
            internal override List<T> Read(in Value value, Type type, ConverterOption options)
            {
                // A Value that is not a tensor, or has no dimensions, reads as an empty list
                // instead of failing.
                if (!value.IsTensor)
                {
                    return new List<T>();
                }
                var info = value.Info;
                if (info.Dims.Count() == 0)
                {
                    return new List<T>();
                }

                unsafe
                {
                    // Dims[0] elements are read from the tensor memory as T with no type check, so
                    // the tensor's scalar type must match T in element size and layout. A Float32
                    // tensor of dims [3] fills three floats.
                    T[] arr = new T[info.Dims[0]];
                    var from = new Span<T>(value.TensorMutableData.ToPointer(), arr.Count());
                    var to = new Span<T>(arr);
                    from.CopyTo(to);
                    return arr.ToList();
                }
            }

            internal override Value Write(List<T> value, ConverterOption _)
            {
                unsafe
                {
                    var items = value.ToArray();
                    var dims = new long[] { items.Count() };
                    // The tensor is 1-D with length equal to the item count, so an empty list
                    // gives dims [0].
                    var result = Value.Create(dims, s_typeMap[typeof(T)]);
                    var resultData = result.TensorMutableData;
                    var arr = new Span<T>(resultData.ToPointer(), items.Count());
                    var from = new Span<T>(items);
                    from.CopyTo(arr);
                    return result;
                }
            }
        }

        private class ListConverterInner<T> : ValueConverter<List<T>>
        {
            internal override List<T> Read(in Value value, Type type, ConverterOption options)
            {
                // Each child Value is disposed right after it is converted, so the returned list
                // holds only the converted T results.
                return Enumerable.Range(0, value.ValueCount)
                    .Select(value.GetValue)
                    .Select(x =>
                    {
                        var result = ValueSerializer.Deserialize<T>(x, options);
                        x.Dispose();
                        return result;
                    }).ToList();
            }

            internal override Value Write(List<T> value, ConverterOption options)
            {
                // The child Values are disposed after Value.Create has been given the list; only
                // the new result goes back to the caller.
                var items = value.Select(x => ValueSerializer.Serialize(x, options)).ToList();
                var result = Value.Create(items);
                foreach (var item in items)
                {
                    item.Dispose();
                }
                return result;
            }
        }
    }
}
