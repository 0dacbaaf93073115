/*
 * Handles non-generic array types by routing them through List<T>. Reads deserialize a list and
 * copy it into an array, and writes copy the array into a list and serialize that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RalsaNo.ViMo.Container;

namespace RalsaNo.ViMo.Core.Serialization.Converters
{
    internal class ArrayConverterFactory : ValueConverterFactory
    {
        internal override bool CanConvert(Type type) =>
            !type.IsGenericType && type.IsArray;

        public override ValueConverter CreateConverter(Type type)
        {
            // For int[], the element type is int, so this instantiates ArrayConverterInner<int>,
            // which ValueSerializer then caches under int[].
            return (ValueConverter) Activator.CreateInstance(
                typeof(ArrayConverterInner<>).MakeGenericType(type.GetElementType()!))!;
        }

        private class ArrayConverterInner<T> : ValueConverter<T[]>
        {
            internal override T[] Read(in Value value, Type type, ConverterOption? options)
            {
                return ValueSerializer.Deserialize<List<T>>(in value, options)!.ToArray();
            }

            internal override Value Write(T[] value, ConverterOption? options)
            {
                return ValueSerializer.Serialize(value.ToList(), options);
            }
        }
    }
}
