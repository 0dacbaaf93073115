/*
 * Handles types that are exactly IEnumerable<T> by going through List<T>. Write materialises the
 * sequence once with ToList and serialises the list. Read deserialises a List<T> and hands it back
 * as the IEnumerable<T>.
 */
using RalsaNo.ViMo.Core.Serialization.Converters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo.ViMo.Core.Serialization.Converters
{
    internal class IEnumerableConverter : ValueConverterFactory
    {
        internal override bool CanConvert(Type type)
        {
            if (!type.IsGenericType) return false;
            // Types that merely implement IEnumerable<T> are not accepted here; only the interface
            // itself is.
            return type.GetGenericTypeDefinition() == typeof(IEnumerable<>);
        }
        public override ValueConverter CreateConverter(Type type)
        {
            return (ValueConverter)Activator.CreateInstance(typeof(IEnumerableConverterInner<>).MakeGenericType(type.GetGenericArguments()));
        }

        private class IEnumerableConverterInner<T> : ValueConverter<IEnumerable<T>>
        {
            internal override IEnumerable<T> Read(in Value value, Type typeToConvert, ConverterOption options)
            {
                var list = ValueSerializer.Deserialize<List<T>>(value, options);
                return list;
            }

            internal override Value Write(IEnumerable<T> value, ConverterOption options)
            {
                List<T> list = value.ToList();
                return ValueSerializer.Serialize(list, options);
            }
        }
    }
}
