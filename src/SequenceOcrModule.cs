/*
 * Pairs SequenceOcrParams with the same OcrResponse that the plain OCR module returns, exposed as
 * ISequenceOcrModule and IModule. The native pointer passed in is owned and freed on disposal, and
 * each interface member forwards to inherited code.
 */
using System.Collections.Generic;
using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;

namespace RalsaNo.ViMo
{
    internal sealed class SequenceOcrModule
        : ModuleImpl<SequenceOcrParams, OcrResponse>
        , ISequenceOcrModule
        , IModule
    {
        internal SequenceOcrModule(System.IntPtr ptr) : base(ptr) { }
        void ISequenceOcrModule.Run(in Request req, out OcrResponse rsp)
            => this.Run(in req, out rsp);
        void ISequenceOcrModule.Run(in IEnumerable<Request> reqs, out IEnumerable<OcrResponse> rsps)
            => this.Run(in reqs, out rsps);
        void IModule.LoadParams(in string paramsPath)
            => LoadParams(in paramsPath);
        void IModule.SaveParams(in string paramsPath)
            => SaveParams(in paramsPath);
    }
}
