/*
 * Fixes ModuleImpl to the multi-ROI parameter and response types and presents it as
 * IMultiRoiModule and IModule. The native pointer passed in is owned and freed on disposal; the
 * interface members forward straight to inherited methods.
 */
using System.Collections.Generic;
using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;

namespace RalsaNo.ViMo
{
    internal sealed class MultiRoiModule
        : ModuleImpl<MultiRoiParams, MultiRoiResponse>
        , IMultiRoiModule
        , IModule
    {
        internal MultiRoiModule(System.IntPtr ptr) : base(ptr) { }
        void IMultiRoiModule.Run(in Request req, out MultiRoiResponse rsp)
            => this.Run(in req, out rsp);
        void IMultiRoiModule.Run(in IEnumerable<Request> reqs, out IEnumerable<MultiRoiResponse> rsps)
            => this.Run(in reqs, out rsps);
        void IModule.LoadParams(in string paramsPath)
            => LoadParams(in paramsPath);
        void IModule.SaveParams(in string paramsPath)
            => SaveParams(in paramsPath);
    }
}
