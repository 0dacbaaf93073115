/*
 * Maps a struct to and from a Value holding a string-keyed dictionary of its public properties. It
 * uses the same key table, snake_case matching and per-property MatDeepCopy handling as the class
 * form. Unlike the class form, Write includes every property, null ones too, and Read fills a
 * boxed copy so that reflection writes persist.
 */
using RalsaNo.ViMo.Core.Serialization.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace RalsaNo.ViMo.Core.Serialization.Converters
{
    internal class StructConverter<T> : ValueConverter<T> where T : struct
    {
        /// <summary>
        /// Keys come from the first ValuePropertyNameAttribute's Name, or else from ToSnakeCase of
        /// the property name. If two properties share one key, ToDictionary throws while the type
        /// initialises.
        /// </summary>
        private static Dictionary<string, System.Reflection.PropertyInfo> s_prop_map;
        static StructConverter()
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

            // The struct is boxed into obj so that PropertyInfo.SetValue changes that one box.
            // Passing a T variable instead would box a new copy on each call and lose every write.
            // Unboxing at the end returns the filled copy.
            object obj = new T();
            foreach (var field in fields)
            {
                // Keys are looked up as given, then normalised; unknown keys are skipped.
                if (s_prop_map.TryGetValue(field.Key, out var prop) ||
                    s_prop_map.TryGetValue(ToSnakeCase(field.Key), out prop))
                {
                    // MatDeepCopy is set on the shared options before each nested call, and it
                    // keeps the last matched property's setting after Read returns.
                    options.MatDeepCopy = prop.GetCustomAttributes(typeof(MatDeepCopyAttribute), true).Length != 0;
                    prop.SetValue(obj, ValueSerializer.Deserialize(field.Value, prop.PropertyType, options));
                }
                // Field Values are disposed whether or not a property matched.
                field.Value.Dispose();
            }
            return (T)obj;
        }

        internal override Value Write(T value, ConverterOption options)
        {
            if (options == null) options = new ConverterOption();

            // Every property is written, including those whose getter returns null. GetValue boxes
            // value, so the getters run on a copy.
            var fields = s_prop_map.ToDictionary(x => x.Key, x =>
            {
                options.MatDeepCopy = x.Value.GetCustomAttributes(typeof(MatDeepCopyAttribute), true).Length != 0;
                return ValueSerializer.Serialize(x.Value.GetValue(value), x.Value.PropertyType, options);
            });

            Value result = ValueSerializer.Serialize(fields, options);
            // The per-property Values are disposed after the dictionary Value is built; the caller
            // owns only the result.
            foreach (var field in fields)
            {
                field.Value.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Same rules as the class form: "PointX" gives "point_x", and "RGBValue" gives "rgb_value"
        /// because the capital run ends before the lowercase 'a'.
        /// </summary>
        private static string ToSnakeCase(in string name)
        {
            var builder = new StringBuilder(name.Length + Math.Min(2, name.Length / 5));
            UnicodeCategory? previousCategory = null;

            for (int currentIndex = 0; currentIndex < name.Length; currentIndex++)
            {
                char currentChar = name[currentIndex];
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

                    // Dropped characters mark a word break, so "point x" also gives "point_x"; a
                    // leading one is dropped without adding '_'.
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
