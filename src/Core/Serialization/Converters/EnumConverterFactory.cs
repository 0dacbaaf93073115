using RalsaNo.ViMo.Core.Serialization.Converters;
using System;
using System.Runtime.CompilerServices;

namespace RalsaNo.ViMo.Core.Serialization.Converters
{
    internal class EnumConverterFactory : ValueConverterFactory
    {
        internal override bool CanConvert(Type type)
        {
            return type.IsEnum;
        }

        public override ValueConverter CreateConverter(Type type)
        {
            return (ValueConverter)Activator.CreateInstance(typeof(EnumConverterInner<>).MakeGenericType(type));
        }

        /// <summary>
        /// Enums travel as a 32-bit int.
        /// </summary>
        private class EnumConverterInner<T> : ValueConverter<T> where T : Enum
        {
            internal override T Read(in Value value, Type typeToConvert, ConverterOption options)
            {
                // The int is reinterpreted in place; this assumes the enum's underlying type is
                // four bytes wide.
                int type = ValueSerializer.Deserialize<int>(value, options);
                return Unsafe.As<int, T>(ref type);
            }

            internal override Value Write(T value, ConverterOption options)
            {
                // Reinterprets the enum bits as an int, with no range check on the value.
                return ValueSerializer.Serialize(Unsafe.As<T, int>(ref value), options);
            }
        }
    }
}
