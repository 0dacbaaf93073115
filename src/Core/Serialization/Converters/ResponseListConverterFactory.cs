/*
 * Converts ResponseList<T> by way of List<Tuple<Rect, T>>. Write casts the value to that list
 * type, and Read wraps the deserialised list in a new ResponseList<T>. The wire form is therefore
 * whatever ValueSerializer produces for that list.
 */
using RalsaNo.ViMo.Common;
using System;
using System.Collections.Generic;

namespace RalsaNo.ViMo.Core.Serialization.Converters
{
    internal class ResponseListConverterFactory : ValueConverterFactory
    {
        internal override bool CanConvert(Type type)
        {
            if (!type.IsGenericType) return false;

            if (type.GetGenericTypeDefinition() != typeof(ResponseList<>)) return false;
            return true;
        }

        public override ValueConverter CreateConverter(Type type)
        {
            // The generic argument must derive from Response, or MakeGenericType throws
            // ArgumentException.
            return (ValueConverter)Activator.CreateInstance(typeof(ResponseListConverterInner<>).MakeGenericType(type.GetGenericArguments()));
        }

        private class ResponseListConverterInner<T> : ValueConverter<ResponseList<T>> where T : Response
        {
            internal override ResponseList<T> Read(in Value value, Type type, ConverterOption options)
            {
                return new ResponseList<T>(ValueSerializer.Deserialize<List<Tuple<global::OpenCvSharp.Rect, T>>>(value, options));
            }

            internal override Value Write(ResponseList<T> value, ConverterOption options)
            {
                return ValueSerializer.Serialize((List<Tuple<global::OpenCvSharp.Rect, T>>)value, options);
            }
        }
    }
}
