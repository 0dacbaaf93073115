/*
 * Converts Tuple<T1, T2> to and from a Value holding a list of two children, Item1 first, each
 * child converted through ValueSerializer.
 */
using RalsaNo.ViMo.Core.Serialization.Converters;
using System;
using System.Collections.Generic;

namespace RalsaNo.ViMo.Core.Serialization.Converters
{
    internal class Tuple2ConverterFactory : ValueConverterFactory
    {
        internal override bool CanConvert(Type type)
        {
            if (!type.IsGenericType) return false;
            // Only the two-item System.Tuple is accepted; ValueTuple and other arities are not.
            return type.GetGenericTypeDefinition() == typeof(Tuple<,>);
        }

        public override ValueConverter CreateConverter(Type type)
        {
            var types = type.GetGenericArguments();
            return (ValueConverter)Activator.CreateInstance(typeof(TupleConverterInner<,>).MakeGenericType(types));
        }

        private class TupleConverterInner<T1, T2> : ValueConverter<Tuple<T1, T2>>
        {
            internal override Tuple<T1, T2> Read(in Value value, Type typeToConvert, ConverterOption options)
            {
                // The Value must have at least two children; the using declarations dispose both
                // when Read leaves.
                using var v1 = value.GetValue(0);
                using var v2 = value.GetValue(1);
                // Both children are deserialised before either is released, also when one fails.
                var result = new Tuple<T1, T2>(ValueSerializer.Deserialize<T1>(v1, options),
                                    ValueSerializer.Deserialize<T2>(v2, options));
                return result;
            }

            internal override Value Write(Tuple<T1, T2> value, ConverterOption options)
            {
                var v1 = ValueSerializer.Serialize(value.Item1, options);
                var v2 = ValueSerializer.Serialize(value.Item2, options);
                // The item Values are disposed after the list Value has been built from them; the
                // caller owns only the result.
                var result = ValueSerializer.Serialize(new List<Value> { v1, v2 }, options);
                v1.Dispose();
                v2.Dispose();
                return result;
            }
        }
    }
}
