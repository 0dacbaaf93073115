/*
 * Specialises the shared module implementation for multiple rotated ROIs, using
 * MultiRotatedRoiParams and MultiRotatedRoiResponse. It takes ownership of its native pointer and
 * forwards every IMultiRotatedRoiModule and IModule member to the inherited run and parameter
 * methods.
 */
using System.Collections.Generic;
using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;

namespace RalsaNo.ViMo
{
    internal sealed class MultiRotatedRoiModule
        : ModuleImpl<MultiRotatedRoiParams, MultiRotatedRoiResponse>
        , IMultiRotatedRoiModule
        , IModule
    {
        internal MultiRotatedRoiModule(System.IntPtr ptr) : base(ptr) { }
        void IMultiRotatedRoiModule.Run(in Request req, out MultiRotatedRoiResponse rsp)
            => this.Run(in req, out rsp);
        void IMultiRotatedRoiModule.Run(in IEnumerable<Request> reqs, out IEnumerable<MultiRotatedRoiResponse> rsps)
            => this.Run(in reqs, out rsps);
        void IModule.LoadParams(in string paramsPath)
            => LoadParams(in paramsPath);
        void IModule.SaveParams(in string paramsPath)
            => SaveParams(in paramsPath);
    }
}
