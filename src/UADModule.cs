/*
 * Typed wrapper for a native UAD module. ModuleFactory builds it from a native pointer, and each
 * member forwards to ModuleImpl with UADParams and UADResponse.
 */
using OpenCvSharp;
using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;
using System.Collections.Generic;

namespace RalsaNo.ViMo
{
    internal sealed class UADModule : ModuleImpl<UADParams, UADResponse>, IUADModule
    {
        internal UADModule(nint ptr) : base(ptr) { }

        /// <summary>
        /// These are explicit interface members, reachable only through an IUADModule or IModule
        /// reference.
        /// </summary>
        void IUADModule.Run(in Request req, out UADResponse rsp)
        {
            base.Run(in req, out rsp);
        }

        void IUADModule.Run(in IEnumerable<Request> reqs, out IEnumerable<UADResponse> rsps)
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
