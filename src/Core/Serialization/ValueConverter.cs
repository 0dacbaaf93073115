/*
 * Defines the converter hierarchy used by ValueSerializer: a non-generic base for lookup, a
 * factory branch that only builds converters, and a typed branch that forwards object-level calls
 * to typed Read and Write.
 */
using System;
using System.Diagnostics.CodeAnalysis;

#pragma warning disable 1591

namespace RalsaNo.ViMo.Core.Serialization
{
    internal class ConverterOption
    {
        public bool MatDeepCopy { get; set; }
    }

    internal abstract class ValueConverter
    {
        /// <summary>
        /// ValueSerializer keys its converter cache on this; factories leave it null and are kept
        /// in a separate list.
        /// </summary>
        internal virtual Type? TypeToConvert => null;
        
        internal abstract bool CanConvert(Type typeToConvert);
        
        [return: MaybeNull]
        internal abstract object ReadAsObject(in Value value, Type typeToConvert, ConverterOption? options);

        internal abstract Value WriteAsObject(object? value, ConverterOption? options);
    }

    internal abstract class ValueConverterFactory : ValueConverter
    {
        public abstract ValueConverter CreateConverter(Type type);

        /// <summary>
        /// Factories are never used for conversion themselves, so calling either object-level
        /// method on one throws.
        /// </summary>
        internal sealed override object ReadAsObject(in Value value, Type type, ConverterOption? options)
        {
            throw new InvalidOperationException();
        }

        internal sealed override Value WriteAsObject(object? value, ConverterOption? options)
        {
            throw new InvalidOperationException();
        }
    }

    internal abstract class ValueConverter<T> : ValueConverter
    {
        internal override Type? TypeToConvert => typeof(T);
        
        /// <summary>
        /// Exact type match only: a converter for a base class does not accept a derived class.
        /// </summary>
        internal override bool CanConvert(Type typeToConvert) => typeToConvert == typeof(T);

        internal abstract T Read(in Value value, Type typeToConvert, ConverterOption? options);

        internal sealed override object ReadAsObject(in Value value, Type typeToConvert, ConverterOption? options) =>
            Read(in value, typeToConvert, options)!;

        internal abstract Value Write(T value, ConverterOption? options);

        internal sealed override Value WriteAsObject(object? value, ConverterOption? options)
        {
            // default(T) is non-null only for non-nullable value types, so null for int throws,
            // while null for a class or int? reaches Write.
            if (default(T) != null && value == null)
            {
                throw new NotSupportedException($"Deserialize to {typeof(T)} failed");
            }
            return Write((T) value!, options);
        }
    }
}
