using RalsaNo.ViMo.Core.Serialization.Converters;
using System;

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
        /// Enums travel as a 32-bit int, whatever their underlying type.
        /// </summary>
        private class EnumConverterInner<T> : ValueConverter<T> where T : Enum
        {
            internal override T Read(in Value value, Type typeToConvert, ConverterOption options)
            {
                int type = ValueSerializer.Deserialize<int>(value, options);
                return (T)Enum.ToObject(typeof(T), type);
            }

            internal override Value Write(T value, ConverterOption options)
            {
                // Narrows the enum value to an int, with no range check on the value.
                return ValueSerializer.Serialize(unchecked((int)Convert.ToInt64(value)), options);
            }
        }
    }
}
