/*
 * Converts any module response into one general response that holds a list of annotations, by
 * passing it through the native inference library. A new instance starts with an empty annotation
 * list.
 */
using System.Collections.Generic;

using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;

namespace RalsaNo.ViMo
{
    public class AnyResponse : Response
    {
        /// <summary>
        /// All calculated results are contained in this structure.
        /// </summary>
        public IEnumerable<Annotation> Annotations { get; set; }

        public AnyResponse()
        {
            Annotations = new List<Annotation>();
        }

        public AnyResponse(in Response rsp)
        {
            // Serializing by the runtime type keeps the fields of the derived response, not only
            // those of the base Response.
            using (var dsv_rsp = ValueSerializer.Serialize(rsp, rsp.GetType()))
            {
                VimoException.ThrowOnError(
                    ViMoStd.InferenceApi.ConvertToAnyResponse(
                        dsv_rsp.DangerousGetHandle(), out var dsv_any_rsp));
                var any_rsp = ValueSerializer.Deserialize<AnyResponse>(dsv_any_rsp);
                Annotations = any_rsp.Annotations;
                Type = any_rsp.Type;
                Roi = any_rsp.Roi;
                RotatedRoi = any_rsp.RotatedRoi;
            }
        }
    }
}
