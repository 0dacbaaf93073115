/*
 * Maps a class that has a public parameterless constructor to and from a Value holding a
 * string-keyed dictionary of its public properties. The static constructor builds one
 * name-to-property table per T, and both Read and Write go through it. On Read, a key not found as
 * given is retried after ToSnakeCase, and keys that match no property are dropped. Each property's
 * own Value is made or consumed by ValueSerializer with MatDeepCopy set from that property's
 * attribute, then disposed.
 */
using RalsaNo.ViMo.Core.Serialization.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace RalsaNo.ViMo.Core.Serialization.Converters
{
    internal class ClassConverter<T> : ValueConverter<T> where T : class, new()
    {
        /// <summary>
        /// Built once per closed T. A property's key is the Name of its first
        /// ValuePropertyNameAttribute, inherited ones included, or else its snake_case name. If two
        /// properties end up with the same key, ToDictionary throws and the converter for T cannot
        /// be initialised.
        /// </summary>
        private static Dictionary<string, System.Reflection.PropertyInfo> s_prop_map;
        static ClassConverter()
        {
            s_prop_map = typeof(T).GetProperties().
                                    ToDictionary(x =>
                                    {
                                        var attrs = x.GetCustomAttributes(typeof(ValuePropertyNameAttribute), true);
                                        foreach (ValuePropertyNameAttribute attr in attrs)
                                        {
                                            return attr.Name;
                                        }
                                        string name = x.Name;
                                        return ToSnakeCase(name);
                                    },
                                    x => x);
        }

        internal override T Read(in Value value, Type typeToConvert, ConverterOption options)
        {
            if (options == null) options = new ConverterOption();
            var fields = ValueSerializer.Deserialize<Dictionary<string, Value>>(value, options);

            // Properties whose keys are absent from the Value keep whatever the parameterless
            // constructor gave them.
            object obj = new T();
            foreach (var field in fields)
            {
                // A key is looked up as given, then normalised, so "BoxWidth" and "box_width" both
                // find a property keyed "box_width" and an attribute name matches as written.
                if (s_prop_map.TryGetValue(field.Key, out var prop) ||
                    s_prop_map.TryGetValue(ToSnakeCase(field.Key), out prop))
                {
                    // MatDeepCopy is written on the options object that the nested Deserialize
                    // calls share. It therefore holds per property, and after Read returns it
                    // keeps the last matched property's setting.
                    options.MatDeepCopy = prop.GetCustomAttributes(typeof(MatDeepCopyAttribute), true).Length != 0;
                    prop.SetValue(obj, ValueSerializer.Deserialize(field.Value, prop.PropertyType, options));
                }
                // Every field Value is disposed after use, whether or not it matched a property,
                // so the dictionary's contents are released here and not by the caller.
                field.Value.Dispose();
            }
            return (T)obj;
        }

        internal override Value Write(T value, ConverterOption options)
        {
            if (options == null) options = new ConverterOption();

            // Properties whose getter returns null are left out of the dictionary, so Read gives
            // them constructor defaults. For each kept property the getter is called twice: once
            // in this filter and once when serialising.
            var fields = s_prop_map.Where(x => x.Value.GetValue(value) != null)
                                    .ToDictionary(x => x.Key, x =>
                                    {
                                        options.MatDeepCopy = x.Value.GetCustomAttributes(typeof(MatDeepCopyAttribute), true).Length != 0;
                                        return ValueSerializer.Serialize(x.Value.GetValue(value), x.Value.PropertyType, options);
                                    });
            Value result = ValueSerializer.Serialize(fields, options);
            // The per-property Values are disposed once the dictionary Value has been built from
            // them; only the returned result belongs to the caller.
            foreach (var field in fields)
            {
                field.Value.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Lowercases letters and puts '_' before an upper or titlecase letter in three cases:
        /// after a lowercase letter, after a dropped character, or where a run of capitals ends and
        /// a word begins. Traces: "BoxWidth" gives "box_width". "HTTPServer" gives "http_server",
        /// with the '_' before 'S' because a lowercase 'e' follows it. "Item2Name" gives
        /// "item2name", since no break is made after a digit.
        /// </summary>
        private static string ToSnakeCase(in string name)
        {
            var builder = new StringBuilder(name.Length + Math.Min(2, name.Length / 5));
            UnicodeCategory? previousCategory = null;

            for (int currentIndex = 0; currentIndex < name.Length; currentIndex++)
            {
                char currentChar = name[currentIndex];
                // An underscore is kept and resets the state, so no second '_' is added before the
                // next letter: "box_Width" gives "box_width".
                if (currentChar == '_')
                {
                    builder.Append('_');
                    previousCategory = null;
                    continue;
                }

                UnicodeCategory currentCategory = char.GetUnicodeCategory(currentChar);
                switch (currentCategory)
                {
                    case UnicodeCategory.UppercaseLetter:
                    case UnicodeCategory.TitlecaseLetter:
                        if (previousCategory == UnicodeCategory.SpaceSeparator ||
                            previousCategory == UnicodeCategory.LowercaseLetter ||
                            (previousCategory != UnicodeCategory.DecimalDigitNumber &&
                             previousCategory != null &&
                             currentIndex > 0 &&
                             currentIndex + 1 < name.Length &&
                             char.IsLower(name[currentIndex + 1])))
                        {
                            builder.Append('_');
                        }

                        currentChar = char.ToLower(currentChar);
                        break;

                    case UnicodeCategory.LowercaseLetter:
                    case UnicodeCategory.DecimalDigitNumber:
                        if (previousCategory == UnicodeCategory.SpaceSeparator)
                        {
                            builder.Append('_');
                        }

                        break;

                    // Characters other than letters, digits and '_' are dropped. They only mark a
                    // word break for the next letter or digit, so "box width" gives "box_width". A
                    // leading one leaves previousCategory null and adds no '_'.
                    default:
                        if (previousCategory != null)
                        {
                            previousCategory = UnicodeCategory.SpaceSeparator;
                        }
                        continue;
                }

                builder.Append(currentChar);
                previousCategory = currentCategory;
            }

            return builder.ToString();
        }
    }
}
