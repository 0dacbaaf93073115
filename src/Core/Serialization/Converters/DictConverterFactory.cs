/*
 * Converts IDictionary<TKey, TValue>, and generic types implementing it, to and from a Value
 * holding two lists paired by index: all keys, then all values. CanConvert accepts a type, and
 * CreateConverter resolves its key and value types from the IDictionary<,> it implements.
 * CreateConverter then instantiates one of two inner converters by reflection. Each key and value
 * is converted on its own through ValueSerializer, and the inner converters dispose the
 * intermediate Values they create or unpack.
 */
using RalsaNo.ViMo.Core.Serialization.Converters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo.ViMo.Core.Serialization.Converters
{
    /// <summary>
    /// Handles IDictionary&lt;,&gt; itself and any generic type implementing it. CreateConverter
    /// builds a converter of the concrete type for anything that is not IDictionary&lt;,&gt;.
    /// </summary>
    internal class DictConverterFactory : ValueConverterFactory
    {
        /// <summary>
        /// Must only be called with types CanConvert accepted: GetGenericTypeDefinition throws for
        /// a non-generic type, and First throws if no IDictionary&lt;,&gt; interface exists. For
        /// Dictionary&lt;string, int&gt;, the interface found is IDictionary&lt;string, int&gt;,
        /// giving kType string and vType int.
        /// </summary>
        public override ValueConverter CreateConverter(Type type)
        {
            // The key and value types are those of the IDictionary<,> that the type implements.
            var dictType = type.GetGenericTypeDefinition() == typeof(IDictionary<,>) ? type
                : type.GetInterfaces().First(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            var kType = dictType.GetGenericArguments()[0];
            var vType = dictType.GetGenericArguments()[1];

            // A concrete type goes to DictionaryConverterInner. Its new() constraint makes
            // MakeGenericType throw for a type that has no public parameterless constructor.
            return type.GetGenericTypeDefinition() == typeof(IDictionary<,>)
                ? (ValueConverter)Activator.CreateInstance(
                    typeof(IDictionaryConverterInner<,>).MakeGenericType(kType, vType))
                : (ValueConverter)Activator.CreateInstance(
                    typeof(DictionaryConverterInner<,,>).MakeGenericType(type, kType, vType));
        }

        /// <summary>
        /// A generic type qualifies when it is IDictionary&lt;,&gt; itself or implements any closed
        /// form of it. Non-generic dictionary classes are rejected even if they implement the
        /// interface.
        /// </summary>
        internal override bool CanConvert(Type typeToConvert)
        {
            if (!typeToConvert.IsGenericType) return false;

            if (typeToConvert.GetGenericTypeDefinition() == typeof(IDictionary<,>)) return true;
            else if (typeToConvert.GetInterfaces()
                .Where(x => x.IsGenericType)
                .Select(x => x.GetGenericTypeDefinition())
                .Contains(typeof(IDictionary<,>))) return true;

            return false;
        }

        private class IDictionaryConverterInner<TKey, TValue> : ValueConverter<IDictionary<TKey, TValue>>
        {
            internal override IDictionary<TKey, TValue> Read(in Value value, Type typeToConvert, ConverterOption options)
            {
                var dict = new Dictionary<TKey, TValue>();
                // Expects a list of at least two lists: lists[0] holds keys and lists[1] holds
                // values, matched by position. Zip stops at the shorter of the two, and Add throws
                // on a repeated key.
                var lists = ValueSerializer.Deserialize<List<List<Value>>>(value, options);
                var keys = lists[0];
                var values = lists[1];

                foreach (var kvPair in keys.Zip(values, Tuple.Create))
                {
                    dict.Add((TKey)ValueSerializer.Deserialize(kvPair.Item1, typeof(TKey), options),
                        (TValue)ValueSerializer.Deserialize(kvPair.Item2, typeof(TValue), options));
                    // Each unpacked Value is disposed after conversion unless the target type is
                    // Value itself; those are left live inside the returned dictionary for its
                    // user to dispose.
                    if (typeof(TKey) != typeof(Value))
                    {
                        kvPair.Item1.Dispose();
                    }
                    if (typeof(TValue) != typeof(Value))
                    {
                        kvPair.Item2.Dispose();
                    }
                }

                return dict;
            }

            internal override Value Write(IDictionary<TKey, TValue> dictionary, ConverterOption options)
            {
                var keys = new List<Value>();
                var values = new List<Value>();
                // Keys and values are taken in the dictionary's enumeration order, so position i
                // in both lists belongs to one entry; for example {a:1, b:2} is written as [[a,
                // b], [1, 2]].
                foreach (var kvPair in dictionary)
                {
                    keys.Add(ValueSerializer.Serialize(kvPair.Key, typeof(TKey), options));
                    values.Add(ValueSerializer.Serialize(kvPair.Value, typeof(TValue), options));
                }
                var lists = new List<Value>
                {
                    ValueSerializer.Serialize(keys, options),
                    ValueSerializer.Serialize(values, options)
                };
                var result = ValueSerializer.Serialize(lists, options);
                // All intermediate Values are disposed after the outer Value is built: the single
                // items and the two wrapping lists. Only the result is returned to the caller.
                foreach (var key in keys)
                {
                    key.Dispose();
                }
                foreach (var value in values)
                {
                    value.Dispose();
                }
                foreach (var listItem in lists)
                {
                    listItem.Dispose();
                }
                return result;
            }
        }

        /// <summary>
        /// Same wire form and disposal rules as the IDictionary converter, but it returns and
        /// accepts the concrete dictionary type.
        /// </summary>
        private class DictionaryConverterInner<TDict, TKey, TValue> : ValueConverter<TDict>
            where TDict : IDictionary<TKey, TValue>, new()
        {
            internal override TDict Read(in Value value, Type typeToConvert, ConverterOption options)
            {
                // TDict is created by its parameterless constructor, so the result always has that
                // constructor's default comparer and settings.
                var dict = new TDict();
                var lists = ValueSerializer.Deserialize<List<List<Value>>>(value, options);
                var keys = lists[0];
                var values = lists[1];

                foreach (var kvPair in keys.Zip(values, Tuple.Create))
                {
                    dict.Add((TKey)ValueSerializer.Deserialize(kvPair.Item1, typeof(TKey), options),
                        (TValue)ValueSerializer.Deserialize(kvPair.Item2, typeof(TValue), options));
                    if (typeof(TKey) != typeof(Value))
                    {
                        kvPair.Item1.Dispose();
                    }
                    if (typeof(TValue) != typeof(Value))
                    {
                        kvPair.Item2.Dispose();
                    }
                }

                return dict;
            }

            internal override Value Write(TDict dictionary, ConverterOption options)
            {
                var keys = new List<Value>();
                var values = new List<Value>();
                foreach (var kvPair in dictionary)
                {
                    keys.Add(ValueSerializer.Serialize(kvPair.Key, typeof(TKey), options));
                    values.Add(ValueSerializer.Serialize(kvPair.Value, typeof(TValue), options));
                }
                var lists = new List<Value>
                {
                    ValueSerializer.Serialize(keys, options),
                    ValueSerializer.Serialize(values, options)
                };
                var result = ValueSerializer.Serialize(lists, options);
                foreach (var key in keys)
                {
                    key.Dispose();
                }
                foreach (var value in values)
                {
                    value.Dispose();
                }
                foreach (var listItem in lists)
                {
                    listItem.Dispose();
                }
                return result;
            }
        }
    }
}
