/*
 * Typed wrapper for a native SOCV module. Solution's ModuleFactory builds it from a native
 * pointer, and each member forwards to ModuleImpl with SOCVParams and SOCVResponse.
 */
using OpenCvSharp;
using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;
using System.Collections.Generic;

namespace RalsaNo.ViMo
{
    internal sealed class SOCVModule : ModuleImpl<SOCVParams, SOCVResponse>, ISOCVModule
    {
        internal SOCVModule(nint ptr) : base(ptr) { }

        /// <summary>
        /// These are explicit interface members, so callers reach them only through an ISOCVModule
        /// or IModule reference.
        /// </summary>
        void ISOCVModule.Run(in Request req, out SOCVResponse rsp)
        {
            base.Run(in req, out rsp);
        }

        void ISOCVModule.Run(in IEnumerable<Request> reqs, out IEnumerable<SOCVResponse> rsps)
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
