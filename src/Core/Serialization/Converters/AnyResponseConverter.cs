/*
 * Reads an AnyResponse by having the engine convert the incoming value first, then mapping the
 * converted value with the inherited class reader.
 */
using RalsaNo.ViMo.Container;

namespace RalsaNo.ViMo.Core.Serialization.Converters
{
    internal class AnyResponseConverter : ClassConverter<AnyResponse>
    {
        internal override AnyResponse Read(in Value value, System.Type typeToConvert, ConverterOption? options)
        {
            // A failed conversion throws before any managed wrapper exists.
            VimoException.ThrowOnError(ViMoStd.InferenceApi.ConvertToAnyResponse(value.DangerousGetHandle(), out var ptr));
            // typedValue is released once the class mapping has read it.
            using var typedValue = new Value(ptr);
            return base.Read(in typedValue, typeToConvert, options);
        }
    }
}
