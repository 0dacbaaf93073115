/*
 * Provides typed parameter access and the single and batch run paths shared by all module
 * wrappers, with TParam and TResponse fixed by each subclass. A run copies each request, cloning
 * any image or ROI mask that is not continuous in memory, serializes the copies, calls the native
 * module, deserializes the typed response, then disposes only the clones it made and leaves the
 * caller's images untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;

namespace RalsaNo.ViMo
{
    internal class ModuleImpl<TParam, TResponse>
        : ModuleBase where TResponse : Response
    {
        internal ModuleImpl(IntPtr ptr) : base(ptr) { }

        /// <summary>
        /// Each get fetches the current parameters from the native module; edits to the returned
        /// value reach the module only when assigned back through the setter.
        /// </summary>
        public TParam Params
        {
            get
            {
                VimoException.Expects(ErrorCode.InternalError,
                    !IsInvalid, "object be disposed");
                VimoException.ThrowOnError(
                    ViMoStd.InferenceApi.GetModuleParams(
                        handle, out var dsv_params));
                return ValueSerializer.Deserialize<TParam>(dsv_params);
            }
            set
            {
                VimoException.Expects(ErrorCode.InternalError,
                    !IsInvalid, "object be disposed");
                using (var dsv_params = ValueSerializer.Serialize(value))
                {
                    VimoException.ThrowOnError(
                        ViMoStd.InferenceApi.SetModuleParams(
                            handle, dsv_params.DangerousGetHandle()));
                }
            }
        }

        /// <summary>
        /// Checking disposal before the typed Run means a disposed module reports InternalError
        /// even when the image is also empty.
        /// </summary>
        public override Response Run(in Request req)
        {
            VimoException.Expects(ErrorCode.InternalError,
                !IsInvalid, "object be disposed");
            this.Run(in req, out TResponse ret);
            return ret;
        }

        public void Run(in Request req, out TResponse rsp)
        {
            VimoException.Expects(ErrorCode.InvalidImageData,
                !req.Image.Empty(), "request image is empty");
            VimoException.Expects(ErrorCode.InternalError,
                !IsInvalid, "object be disposed");
            // Clone yields a continuous buffer. A continuous Mat is passed through as is, so for
            // an already continuous 640x480 image no copy is made and nothing is disposed
            // afterwards.
            var createdReq = new Request(req.Image.IsContinuous() ? req.Image : req.Image.Clone(),
                                         req.Roi,
                                         req.RotatedRoi,
                                         req.InferRoiType,
                                         req.RoiMask.IsContinuous() ? req.RoiMask : req.RoiMask.Clone());
            using (var dsv_req = ValueSerializer.Serialize(createdReq))
            {
                VimoException.ThrowOnError(ViMoStd.InferenceApi.RunModule(
                    handle, dsv_req.DangerousGetHandle(), out var dsv_rsp));
                rsp = ValueSerializer.Deserialize<TResponse>(dsv_rsp);
                // Keeps the request and any clones alive until the native run has returned, so
                // their pixel buffers are not collected while in use; the clones are released then.
                GC.KeepAlive(createdReq);
                // ReferenceEquals tells a clone from the caller's Mat, so only memory allocated
                // here is freed.
                if (!ReferenceEquals(createdReq.Image, req.Image)) createdReq.Image.Dispose();
                if (!ReferenceEquals(createdReq.RoiMask, req.RoiMask)) createdReq.RoiMask.Dispose();
            }
        }

        public void Run(in IEnumerable<Request> reqs, out IEnumerable<TResponse> rsps)
        {
            VimoException.Expects(ErrorCode.InternalError,
                !IsInvalid, "object be disposed");
            // Enumerated once, so the clones below can be told from the caller's images.
            var originals = reqs.ToList();
            var requests = new List<Request>();
            // An empty image anywhere in the batch throws before the native call is made.
            foreach (var req in originals)
            {
                VimoException.Expects(ErrorCode.InvalidImageData,
                !req.Image.Empty(), "request image is empty");
                requests.Add(new Request(req.Image.IsContinuous() ? req.Image : req.Image.Clone(),
                                         req.Roi,
                                         req.RotatedRoi,
                                         req.InferRoiType,
                                         req.RoiMask.IsContinuous() ? req.RoiMask : req.RoiMask.Clone()));
            }
            using (var dsv_reqs = ValueSerializer.Serialize(requests))
            {
                // The whole batch goes to the native module in one call; the number of responses
                // is whatever the native side returns.
                VimoException.ThrowOnError(ViMoStd.InferenceApi.RunModuleBatch(
                    handle, dsv_reqs.DangerousGetHandle(), out var dsv_rsps));
                rsps = ValueSerializer.Deserialize<List<TResponse>>(dsv_rsps);
                // Keeps every request in the batch, including clones, alive until the native batch
                // run has returned; the clones are released then.
                GC.KeepAlive(requests);
                // Zip pairs by index, which holds because requests was built in the same order as
                // originals. With three requests where only the second was cloned, only that clone
                // is disposed.
                foreach (var (createdReq, req) in requests.Zip(originals))
                {
                    if (!ReferenceEquals(createdReq.Image, req.Image)) createdReq.Image.Dispose();
                    if (!ReferenceEquals(createdReq.RoiMask, req.RoiMask)) createdReq.RoiMask.Dispose();
                }
            }
        }
    }
}
