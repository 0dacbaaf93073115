/*
 * Fixes ModuleImpl to SegmentationParams and SegmentationResponse and exposes it as
 * ISegmentationModule and IModule. Ownership of the native pointer passes to the handle base,
 * which frees it on disposal; the interface members just forward to inherited methods.
 */
using System.Collections.Generic;
using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;

namespace RalsaNo.ViMo
{
    internal sealed class SegmentationModule
        : ModuleImpl<SegmentationParams, SegmentationResponse>
        , ISegmentationModule
        , IModule
    {
        internal SegmentationModule(System.IntPtr ptr) : base(ptr) { }
        void ISegmentationModule.Run(in Request req, out SegmentationResponse rsp)
            => this.Run(in req, out rsp);
        void ISegmentationModule.Run(in IEnumerable<Request> reqs, out IEnumerable<SegmentationResponse> rsps)
            => this.Run(in reqs, out rsps);
        void IModule.LoadParams(in string paramsPath)
            => LoadParams(in paramsPath);
        void IModule.SaveParams(in string paramsPath)
            => SaveParams(in paramsPath);
    }
}
