/*
 * Converts between managed objects and native Values by looking up a converter for the exact type.
 * A concurrent cache is seeded at type initialization from a fixed list of simple converters. On a
 * miss, the factories are asked in order, and the first that accepts builds a converter that is
 * cached for later calls. The typed Deserialize and Serialize cast the converter to
 * ValueConverter<T> and call Read or Write, while the object overloads call ReadAsObject or
 * WriteAsObject and pass Value through unchanged. Converters call back into these entry points for
 * nested members, as ArrayConverterInner does with lists.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;
using System.Collections.Generic;
using RalsaNo.ViMo.Core.Serialization;
using RalsaNo.ViMo.Core.Serialization.Converters;

namespace RalsaNo.ViMo.Core 
{
    internal static class ValueSerializer
    {
        /// <summary>
        /// A fresh instance is created on each enumeration, and the list is enumerated once, when
        /// the cache is seeded. Order decides duplicates: if two entries report the same
        /// TypeToConvert, the first one listed is kept.
        /// </summary>
        private static IEnumerable<ValueConverter> DefaultSimpleConverters
        {
            get
            {
                yield return new ValueListConverter();
                yield return new BoolConverter();

                yield return new PrimitiveConverter<byte>();
                yield return new PrimitiveConverter<sbyte>();
                yield return new PrimitiveConverter<ushort>();
                yield return new PrimitiveConverter<short>();
                yield return new PrimitiveConverter<int>();
                yield return new PrimitiveConverter<float>();
                yield return new PrimitiveConverter<double>();
                
                yield return new StringConverter();
                yield return new PrimitiveConverter<uint>();


                yield return new StructConverter<ModuleInfo>();
                yield return new ClassConverter<Request>();
                yield return new ClassConverter<Solution.InitOption>();
                yield return new ClassConverter<Response>();
                yield return new StructConverter<Annotation>();

                yield return new AnyResponseConverter();
                yield return new StructConverter<ClassLabel>();
                yield return new ClassConverter<ClassificationResponse>();
                yield return new StructConverter<DetBox>();
                yield return new ClassConverter<DetectionResponse>();
                yield return new ClassConverter<SegRegionInfo>();
                yield return new ClassConverter<SegmentationResponse>();
                yield return new StructConverter<TextBlock>();
                yield return new ClassConverter<OcrResponse>();
                yield return new ClassConverter<MultiRoiResponse>();
                yield return new ClassConverter<AbnormalRegion>();
                yield return new ClassConverter<UADResponse>();

                yield return new StructConverter<RotatedDetBox>();
                yield return new ClassConverter<DetRotationResponse>();
                yield return new ClassConverter<MultiRotatedRoiResponse>();
                yield return new StructConverter<MatchResult>();
                yield return new ClassConverter<SmartMatchResponse>();

                yield return new ClassConverter<CharacterInfo>();
                yield return new ClassConverter<SOCVInfo>();
                yield return new ClassConverter<SOCVResponse>();
                yield return new ClassConverter<USOCVInfo>();
                yield return new ClassConverter<USOCVResponse>();

                yield return new StructConverter<OcrParams>();
                yield return new StructConverter<SequenceOcrParams>();
                yield return new StructConverter<ClassificationParams>();
                yield return new StructConverter<DetectionParams>();
                yield return new StructConverter<SegmentationRegionParams>();
                yield return new StructConverter<SegmentationParams>();
                yield return new ClassConverter<RoiParams>();
                yield return new StructConverter<MultiRoiBox>();
                yield return new StructConverter<MultiRoiParams>();
                yield return new StructConverter<CoefficientPolygon>();
                yield return new StructConverter<UADParams>();
                yield return new StructConverter<DetRotationParams>();
                yield return new StructConverter<MultiRotatedRoiBox>();
                yield return new StructConverter<MultiRotatedRoiParams>();
                yield return new ClassConverter<SmartMatchTemplateParams>();
                yield return new ClassConverter<SmartMatchParams>();
                yield return new ClassConverter<CharacterRecognitionParams>();
                yield return new ClassConverter<SVerificationParams>();
                yield return new ClassConverter<SOCVParams>();
                yield return new ClassConverter<USVerificationParams>();
                yield return new ClassConverter<USOCVParams>();


                yield return new Serialization.Converters.OpenCvSharp.PointConverter();
                yield return new Serialization.Converters.OpenCvSharp.Point2fConverter();
                yield return new Serialization.Converters.OpenCvSharp.SizeConverter();
                yield return new Serialization.Converters.OpenCvSharp.RectConverter();
                yield return new Serialization.Converters.OpenCvSharp.MatConverter();
                yield return new Serialization.Converters.OpenCvSharp.RotatedRectConverter();

                yield return new StructConverter<RegionMaskInfo>();
            }
        }

        /// <summary>
        /// Starts with the simple converters and grows as factories build converters for new types;
        /// it is shared by all threads.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, ValueConverter> s_defaultSimpleConverters =
            GetDefaultSimpleConverters();

        /// <summary>
        /// Checked in this order, and the first factory whose CanConvert accepts a type wins. A
        /// type accepted by two factories therefore goes to the earlier one, such as
        /// IEnumerableConverter before ResponseListConverterFactory.
        /// </summary>
        private static readonly ValueConverterFactory[] s_defaultFactoryConverters = 
        {
            new ArrayConverterFactory(),
            new ListConverterFactory(),
            new DictConverterFactory(),
            new EnumConverterFactory(),
            new Tuple2ConverterFactory(),
            new IEnumerableConverter(),
            new ResponseListConverterFactory()
        };


        public static T? Deserialize<T>(in Value value, ConverterOption? options = null)
        {
            return GetConverter<T>().Read(in value, typeof(T), options);
        }

        /// <summary>
        /// Takes ownership of ptr: the temporary Value releases it once deserialization returns, so
        /// the caller must not release it again.
        /// </summary>
        public static T? Deserialize<T>(in IntPtr ptr, ConverterOption? options = null)
        {
            using (var value = new Value(ptr))
            {
                return Deserialize<T>(in value, options);
            }
        }
        
        [return: MaybeNull]
        public static object Deserialize(in Value value, Type type, ConverterOption? options = null)
        {
            // A request for Value itself returns the same instance, not a copy, so the caller
            // shares its handle.
            if (type == typeof(Value))
            {
                return value;
            }
            return GetConverter(type).ReadAsObject(in value, type, options)!;
        }

        public static Value Serialize<T>(in T value, ConverterOption? options = null)
        {
            return GetConverter<T>().Write(value, options);
        }

        public static Value Serialize(object value, Type type, ConverterOption? options = null)
        {
            // Same pass-through as in Deserialize: the given Value is returned as is.
            if (type == typeof(Value))
            {
                return (Value) value;
            }
            return GetConverter(type).WriteAsObject(value, options);
        }

        /// <summary>
        /// For int[], the first call misses the cache, ArrayConverterFactory accepts the type and
        /// its converter is cached, so later calls hit the cache directly. If no factory accepts
        /// the type, this returns null, and the caller's next call on it throws
        /// NullReferenceException.
        /// </summary>
        private static ValueConverter GetConverter(Type type)
        {
            if (s_defaultSimpleConverters.TryGetValue(type, out var converter))
                return converter;

            foreach (var factoryConverter in s_defaultFactoryConverters)
            {
                if (factoryConverter.CanConvert(type))
                {
                    converter = factoryConverter.CreateConverter(type);
                    // If two threads build a converter for the same type at once, only the first
                    // is stored; the other thread still uses its own instance for that call.
                    s_defaultSimpleConverters.TryAdd(type, converter);
                    break;
                }
            }

            return converter;
        }

        private static ValueConverter<T> GetConverter<T>()
        {
            // The cast holds as long as the converter cached for typeof(T) derives from
            // ValueConverter<T>; otherwise it throws InvalidCastException.
            return (ValueConverter<T>) GetConverter(typeof(T));
        }


        private static ConcurrentDictionary<Type, ValueConverter> GetDefaultSimpleConverters()
        {
            var dict = new ConcurrentDictionary<Type, ValueConverter>();
            foreach (var converter in DefaultSimpleConverters)
            {
                // TryAdd keeps the first converter for a type and silently skips later ones.
                dict.TryAdd(converter.TypeToConvert, converter);
            }

            return dict;
        }
    }
}
