/*
 * Typed wrapper for a native USOCV module. ModuleFactory builds it from a native pointer, and each
 * member forwards to ModuleImpl with USOCVParams and USOCVResponse.
 */
using OpenCvSharp;
using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;
using System.Collections.Generic;

namespace RalsaNo.ViMo
{
    internal sealed class USOCVModule : ModuleImpl<USOCVParams, USOCVResponse>, IUSOCVModule
    {
        internal USOCVModule(nint ptr) : base(ptr) { }

        /// <summary>
        /// These are explicit interface members, reachable only through an IUSOCVModule or IModule
        /// reference.
        /// </summary>
        void IUSOCVModule.Run(in Request req, out USOCVResponse rsp)
        {
            base.Run(in req, out rsp);
        }

        void IUSOCVModule.Run(in IEnumerable<Request> reqs, out IEnumerable<USOCVResponse> rsps)
        {
            base.Run(in reqs, out rsps);
        }

        void IModule.LoadParams(in string paramsPath)
        {
            base.LoadParams(in paramsPath);
        }

        void IModule.SaveParams(in string paramsPath)
        {
            base.SaveParams(in paramsPath);
        }
    }
}
