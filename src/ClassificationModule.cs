/*
 * Fixes the shared module implementation to classification parameters and responses, exposed
 * through IClassificationModule and IModule. The constructor's native pointer is owned from then
 * on and freed on disposal; each interface member forwards to an inherited method.
 */
using System.Collections.Generic;
using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;

namespace RalsaNo.ViMo
{
    internal sealed class ClassificationModule
        : ModuleImpl<ClassificationParams, ClassificationResponse>
        , IClassificationModule
        , IModule
    {
        internal ClassificationModule(System.IntPtr ptr) : base(ptr) { }
        void IClassificationModule.Run(in Request req, out ClassificationResponse rsp)
            => this.Run(in req, out rsp);
        void IClassificationModule.Run(in IEnumerable<Request> reqs, out IEnumerable<ClassificationResponse> rsps)
            => this.Run(in reqs, out rsps);
        void IModule.LoadParams(in string paramsPath)
            => LoadParams(in paramsPath);
        void IModule.SaveParams(in string paramsPath)
            => SaveParams(in paramsPath);
    }
}
