/*
 * Binds the shared module implementation to SmartMatchParams and SmartMatchResponse behind
 * ISmartMatchModule and IModule. It owns the native pointer given to its constructor, frees it on
 * disposal and forwards each interface member to inherited methods.
 */
using System.Collections.Generic;
using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;

namespace RalsaNo.ViMo
{
    internal sealed class SmartMatchModule
        : ModuleImpl<SmartMatchParams, SmartMatchResponse>
        , ISmartMatchModule
        , IModule
    {
        internal SmartMatchModule(System.IntPtr ptr) : base(ptr) { }
        void ISmartMatchModule.Run(in Request req, out SmartMatchResponse rsp)
            => this.Run(in req, out rsp);
        void ISmartMatchModule.Run(in IEnumerable<Request> reqs, out IEnumerable<SmartMatchResponse> rsps)
            => this.Run(in reqs, out rsps);
        void IModule.LoadParams(in string paramsPath)
            => LoadParams(in paramsPath);
        void IModule.SaveParams(in string paramsPath)
            => SaveParams(in paramsPath);
    }
}
