/*
 * Specialises the shared module implementation for rotated detection, with DetRotationParams and
 * DetRotationResponse as its types. It takes ownership of the native pointer passed in and
 * forwards each IDetRotationModule and IModule member to inherited code.
 */
using System.Collections.Generic;
using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;

namespace RalsaNo.ViMo
{
    internal sealed class DetRotationModule
        : ModuleImpl<DetRotationParams, DetRotationResponse>
        , IDetRotationModule
        , IModule
    {
        internal DetRotationModule(System.IntPtr ptr) : base(ptr) { }
        void IDetRotationModule.Run(in Request req, out DetRotationResponse rsp)
            => this.Run(in req, out rsp);
        void IDetRotationModule.Run(in IEnumerable<Request> reqs, out IEnumerable<DetRotationResponse> rsps)
            => this.Run(in reqs, out rsps);
        void IModule.LoadParams(in string paramsPath)
            => LoadParams(in paramsPath);
        void IModule.SaveParams(in string paramsPath)
            => SaveParams(in paramsPath);
    }
}
