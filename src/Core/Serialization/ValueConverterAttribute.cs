/*
 * Attribute for classes or structs that names a converter type; CreateConverter instantiates it
 * through its parameterless constructor, and this base version ignores typeToConvert.
 */
#pragma warning disable CA1813

using System;

namespace RalsaNo.ViMo.Core.Serialization
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    internal class ValueConverterAttribute : Attribute
    {
        public ValueConverterAttribute(Type converterType)
        {
            ConverterType = converterType;
        }

        public Type ConverterType { get; private set; }

        public virtual ValueConverter CreateConverter(Type typeToConvert)
        {
            return (ValueConverter) Activator.CreateInstance(ConverterType)!;
        }
    }
}
