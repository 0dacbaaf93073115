/*
 * Binds ModuleImpl to DetectionParams and DetectionResponse and exposes it as IDetectionModule and
 * IModule. The native pointer becomes owned by the handle base and is released on disposal; the
 * interface members only forward to inherited methods.
 */
using System.Collections.Generic;
using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;

namespace RalsaNo.ViMo
{
    internal sealed class DetectionModule
        : ModuleImpl<DetectionParams, DetectionResponse>
        , IDetectionModule
        , IModule
    {
        internal DetectionModule(System.IntPtr ptr) : base(ptr) { }
        void IDetectionModule.Run(in Request req, out DetectionResponse rsp)
            => this.Run(in req, out rsp);
        void IDetectionModule.Run(in IEnumerable<Request> reqs, out IEnumerable<DetectionResponse> rsps)
            => this.Run(in reqs, out rsps);
        void IModule.LoadParams(in string paramsPath)
            => LoadParams(in paramsPath);
        void IModule.SaveParams(in string paramsPath)
            => SaveParams(in paramsPath);
    }
}
