/*
 * Passes child Values through without converting them. Read returns the Values from GetValue,
 * which callers in these converters dispose after use. Write builds a Value from the list and
 * leaves the items with the caller.
 */
using RalsaNo.ViMo.Core.Serialization.Converters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo.ViMo.Core.Serialization.Converters
{
    internal class ValueListConverter : ValueConverter<List<Value>>
    {
        internal override List<Value> Read(in Value value, Type typeToConvert, ConverterOption options)
        {
            return Enumerable.Range(0, value.ValueCount).Select(value.GetValue).ToList();
        }

        internal override Value Write(List<Value> value, ConverterOption options)
        {
            return Value.Create(value);
        }
    }
}
