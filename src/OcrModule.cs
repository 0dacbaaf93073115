/*
 * Binds ModuleImpl to OcrParams and OcrResponse and exposes it as IOcrModule and IModule. The
 * constructor's native pointer is owned and released on disposal, and each interface member
 * forwards to inherited code.
 */
using System.Collections.Generic;
using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;

namespace RalsaNo.ViMo
{
    internal sealed class OcrModule
        : ModuleImpl<OcrParams, OcrResponse>
        , IOcrModule
        , IModule
    {
        internal OcrModule(System.IntPtr ptr) : base(ptr) { }
        void IOcrModule.Run(in Request req, out OcrResponse rsp)
            => this.Run(in req, out rsp);
        void IOcrModule.Run(in IEnumerable<Request> reqs, out IEnumerable<OcrResponse> rsps)
            => this.Run(in reqs, out rsps);
        void IModule.LoadParams(in string paramsPath)
            => LoadParams(in paramsPath);
        void IModule.SaveParams(in string paramsPath)
            => SaveParams(in paramsPath);
    }
}
