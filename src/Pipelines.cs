/*
 * Wraps a native pipeline handle that chains several modules, and runs single or batch requests
 * through it, giving a list of responses per request. The module type given at creation and the
 * module info list read once in the constructor are the shared state: the type gates which
 * response type Run may ask for, and the info list is searched by module id before one module's
 * parameters are read or written. Requests are copied as in module runs, with non-continuous
 * images and masks cloned and the clones disposed after the native call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Win32.SafeHandles;

using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;
using RalsaNo.ViMo.Core.Serialization;

namespace RalsaNo.ViMo
{
    internal sealed class Pipelines
        : SafeHandleZeroOrMinusOneIsInvalid
        , IPipelines
    {
        /// <summary>
        /// Fixed at construction and compared against the requested response type in each
        /// single-request Run.
        /// </summary>
        private readonly ModuleType _type;

        /// <summary>
        /// SetHandle must come before the info query, which reads the handle field. Once set, the
        /// handle is owned and released by ReleaseHandle even if the query throws.
        /// </summary>
        internal Pipelines(IntPtr ptr, ModuleType type) : base(true)
        {
            SetHandle(ptr);
            _type = type;
            VimoException.ThrowOnError(ViMoStd.InferenceApi
                .GetPipelinesModuleInfoList(handle, out var dsv_infos));
            // Read only here, so ModuleInfos reflects the pipeline as it was when this wrapper was
            // created.
            _infos = ValueSerializer.Deserialize<List<ModuleInfo>>(dsv_infos);
        }

        public void Run<T>(in Request req, out ResponseList<T> rsps)
            where T : Response
        {
            VimoException.Expects(ErrorCode.InvalidImageData,
                !req.Image.Empty(), "request image is empty");
            // For example, a pipeline of type Classification asked for DetectionResponse fails
            // with "want: Classification, got: Detection"; asking for AnyResponse always passes.
            VimoException.Expects(ErrorCode.ValidateFailed,
                ModuleTypeCheck<T>(_type), "type check failed, want: " + _type.ToString() + ", got: " + GetModuleType<T>().ToString());
            var createdReq = new Request(req.Image.IsContinuous() ? req.Image : req.Image.Clone(),
                                         req.Roi,
                                         req.RotatedRoi,
                                         req.InferRoiType,
                                         req.RoiMask.IsContinuous() ? req.RoiMask : req.RoiMask.Clone());
            using (var dsv_req = ValueSerializer.Serialize(createdReq))
            {
                // One native call runs the whole pipeline on the request and yields a serialized
                // list of responses.
                VimoException.ThrowOnError(ViMoStd.InferenceApi.RunPipelines(
                    handle, dsv_req.DangerousGetHandle(), out var dsv_rsps));
                rsps = ValueSerializer.Deserialize<ResponseList<T>>(dsv_rsps);
                // Keeps the request and any cloned buffers alive until the native pipeline run has
                // returned; the clones are released then.
                GC.KeepAlive(createdReq);
                if (!ReferenceEquals(createdReq.Image, req.Image)) createdReq.Image.Dispose();
                if (!ReferenceEquals(createdReq.RoiMask, req.RoiMask)) createdReq.RoiMask.Dispose();
            }
        }

        public void Run<T>(in IEnumerable<Request> reqs, out IEnumerable<ResponseList<T>> rsps)
            where T : Response
        {
            // ToList runs the copies now, so the list that is kept alive is the same one that was
            // serialized; the caller's requests are enumerated once, so the clones can be told
            // from their images.
            var originals = reqs.ToList();
            // Each request is copied with non-continuous images and masks cloned, as in the
            // single-request Run.
            var requests = originals.Select(x => new Request(x.Image.IsContinuous() ? x.Image : x.Image.Clone(),
                                                      x.Roi,
                                                      x.RotatedRoi,
                                                      x.InferRoiType,
                                                      x.RoiMask.IsContinuous() ? x.RoiMask : x.RoiMask.Clone())).ToList();
            using (var dsv_reqs = ValueSerializer.Serialize(requests))
            {
                // All copied requests go to the native pipeline in one call, and the reply is
                // deserialized as a list of response lists.
                VimoException.ThrowOnError(ViMoStd.InferenceApi.RunPipelinesBatch(
                    handle, dsv_reqs.DangerousGetHandle(), out var dsv_rsps));
                rsps = ValueSerializer.Deserialize<List<ResponseList<T>>>(dsv_rsps);
                GC.KeepAlive(requests);
                // Zip pairs copies and originals by index, which matches because Select keeps
                // order; only copies that are not the caller's own Mat are disposed.
                foreach (var (createdReq, req) in requests.Zip(originals))
                {
                    if (!ReferenceEquals(createdReq.Image, req.Image)) createdReq.Image.Dispose();
                    if (!ReferenceEquals(createdReq.RoiMask, req.RoiMask)) createdReq.RoiMask.Dispose();
                }
            }
        }

        public ModuleType ModuleType => _type;

        private readonly List<ModuleInfo> _infos;
        /// <summary>
        /// Wraps the same list in a new read-only view on each access, so callers cannot add or
        /// remove entries.
        /// </summary>
        public IReadOnlyList<ModuleInfo> ModuleInfos => _infos.AsReadOnly();

        public void LoadParams(in string paramsPath)
        {
            VimoException.Expects(ErrorCode.InternalError,
                !IsInvalid, "object be disposed");
            using (var dsv_path = ValueSerializer.Serialize(paramsPath))
            {
                VimoException.ThrowOnError(ViMoStd.InferenceApi
                    .LoadPipelinesParams(handle, dsv_path.DangerousGetHandle()));
            }
        }

        public void SaveParams(in string paramsPath)
        {
            VimoException.Expects(ErrorCode.InternalError,
                !IsInvalid, "object be disposed");
            using (var dsv_path = ValueSerializer.Serialize(paramsPath))
            {
                VimoException.ThrowOnError(ViMoStd.InferenceApi
                    .SavePipelinesParams(handle, dsv_path.DangerousGetHandle()));
            }
        }

        /// <summary>
        /// Finds the module by id in the cached info list, checks that T matches that module's
        /// type, then asks the native pipeline for its parameters. With duplicate ids the first
        /// match wins; an id missing from the list throws InternalError without any native call.
        /// </summary>
        public T GetParams<T>(in string moduleId) where T : IModuleParams
        {
            VimoException.Expects(ErrorCode.InternalError,
                !IsInvalid, "object be disposed");
            foreach (var info in ModuleInfos)
            {
                if (info.Id == moduleId)
                {
                    // For example, requesting DetectionParams for a module whose type is Ocr fails
                    // here with ValidateFailed.
                    VimoException.Expects(ErrorCode.ValidateFailed,
                    info.Type == GetParamsType<T>(), $"type check failed, want: {info.Type}, got: {GetParamsType<T>()}");
                    using (var dsv_id = ValueSerializer.Serialize(moduleId))
                    {
                        VimoException.ThrowOnError(ViMoStd.InferenceApi
                            .GetPipelinesParams(handle, dsv_id.DangerousGetHandle(), out var dsv_param));
                        return ValueSerializer.Deserialize<T>(dsv_param);
                    }
                }
            }
            throw VimoException.Create(ErrorCode.InternalError, "module id not found");
        }

        /// <summary>
        /// Uses the same lookup and type check as GetParams. The id and the parameters are both
        /// serialized and stay alive until the native call returns; the early return means the
        /// not-found throw is reached only when no id matches.
        /// </summary>
        public void SetParams<T>(in string moduleId, in T moduleParams) where T : IModuleParams
        {
            VimoException.Expects(ErrorCode.InternalError,
                !IsInvalid, "object be disposed");
            foreach (var info in ModuleInfos)
            {
                if (info.Id == moduleId)
                {
                    VimoException.Expects(ErrorCode.ValidateFailed,
                    info.Type == GetParamsType<T>(), $"type check failed, want: {info.Type}, got: {GetParamsType<T>()}");
                    using (var dsv_id = ValueSerializer.Serialize(moduleId))
                    using (var dsv_params = ValueSerializer.Serialize(moduleParams))
                    {
                        VimoException.ThrowOnError(ViMoStd.InferenceApi
                            .SetPipelinesParams(handle, dsv_id.DangerousGetHandle(), dsv_params.DangerousGetHandle()));
                        return;
                    }
                }
            }
            throw VimoException.Create(ErrorCode.InternalError, "module id not found");
        }

        /// <summary>
        /// Decides whether T may be requested from a pipeline of the given type. AnyResponse passes
        /// for every type, and OcrResponse passes for both Ocr and SequenceOcr, so a SequenceOcr
        /// pipeline asked for OcrResponse returns true at the SequenceOcr line. Any other pairing
        /// falls through to false.
        /// </summary>
        private bool ModuleTypeCheck<T>(ModuleType type) where T : Response
        {
            if (typeof(T) == typeof(AnyResponse)) return true;
            if (typeof(T) == typeof(ClassificationResponse) && type == ModuleType.Classification) return true;
            if (typeof(T) == typeof(DetectionResponse) && type == ModuleType.Detection) return true;
            if (typeof(T) == typeof(OcrResponse) && type == ModuleType.Ocr) return true;
            if (typeof(T) == typeof(OcrResponse) && type == ModuleType.SequenceOcr) return true;
            if (typeof(T) == typeof(SegmentationResponse) && type == ModuleType.Segmentation) return true;
            if (typeof(T) == typeof(MultiRoiResponse) && type == ModuleType.MultiRoi) return true;
            if (typeof(T) == typeof(UADResponse) && type == ModuleType.UAD) return true;
            if (typeof(T) == typeof(DetRotationResponse) && type == ModuleType.DetRotation) return true;
            if (typeof(T) == typeof(MultiRotatedRoiResponse) && type == ModuleType.MultiRotatedRoi) return true;
            if (typeof(T) == typeof(SmartMatchResponse) && type == ModuleType.SmartMatch) return true;
            if (typeof(T) == typeof(SOCVResponse) && type == ModuleType.SOCV) return true;
            if (typeof(T) == typeof(USOCVResponse) && type == ModuleType.USOCV) return true;
            return false;
        }

        /// <summary>
        /// Maps a response type to a module type for the mismatch message only. OcrResponse maps to
        /// Ocr, and any unlisted type, including AnyResponse, maps to None.
        /// </summary>
        private ModuleType GetModuleType<T>() where T : Response
        {
            if (typeof(T) == typeof(ClassificationResponse)) return ModuleType.Classification;
            if (typeof(T) == typeof(DetectionResponse)) return ModuleType.Detection;
            if (typeof(T) == typeof(OcrResponse)) return ModuleType.Ocr;
            if (typeof(T) == typeof(SegmentationResponse)) return ModuleType.Segmentation;
            if (typeof(T) == typeof(MultiRoiResponse)) return ModuleType.MultiRoi;
            if (typeof(T) == typeof(UADResponse)) return ModuleType.UAD;
            if (typeof(T) == typeof(DetRotationResponse)) return ModuleType.DetRotation;
            if (typeof(T) == typeof(MultiRotatedRoiResponse)) return ModuleType.MultiRotatedRoi;
            if (typeof(T) == typeof(SmartMatchResponse)) return ModuleType.SmartMatch;
            if (typeof(T) == typeof(SOCVResponse)) return ModuleType.SOCV;
            if (typeof(T) == typeof(USOCVResponse)) return ModuleType.USOCV;
            return ModuleType.None;
        }

        /// <summary>
        /// Maps a parameter type to its module type, which GetParams and SetParams compare with
        /// ModuleInfo.Type. SequenceOcrParams has its own SequenceOcr entry, and unlisted types
        /// give None.
        /// </summary>
        private ModuleType GetParamsType<T>() where T : IModuleParams
        {
            if (typeof(T) == typeof(ClassificationParams)) return ModuleType.Classification;
            if (typeof(T) == typeof(DetectionParams)) return ModuleType.Detection;
            if (typeof(T) == typeof(OcrParams)) return ModuleType.Ocr;
            if (typeof(T) == typeof(SequenceOcrParams)) return ModuleType.SequenceOcr;
            if (typeof(T) == typeof(SegmentationParams)) return ModuleType.Segmentation;
            if (typeof(T) == typeof(MultiRoiParams)) return ModuleType.MultiRoi;
            if (typeof(T) == typeof(UADParams)) return ModuleType.UAD;
            if (typeof(T) == typeof(DetRotationParams)) return ModuleType.DetRotation;
            if (typeof(T) == typeof(MultiRotatedRoiParams)) return ModuleType.MultiRotatedRoi;
            if (typeof(T) == typeof(SmartMatchParams)) return ModuleType.SmartMatch;
            if (typeof(T) == typeof(SOCVParams)) return ModuleType.SOCV;
            if (typeof(T) == typeof(USOCVParams)) return ModuleType.USOCV;
            return ModuleType.None;
        }

        /// <summary>
        /// Frees the native pipeline. Zeroing the field makes IsInvalid true, so later calls to the
        /// guarded members throw InternalError.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            ViMoStd.InferenceApi.ReleasePipelines(handle);
            handle = IntPtr.Zero;
            return true;
        }

        /// <summary>
        /// The explicit interface members forward to the public methods above.
        /// </summary>
        void IPipelines.Run<T>(in Request req, out ResponseList<T> rsps)
            => this.Run(in req, out rsps);
        void IPipelines.Run<T>(in IEnumerable<Request> reqs, out IEnumerable<ResponseList<T>> batch_rsps)
            => this.Run(in reqs, out batch_rsps);
        void IPipelines.LoadParams(in string paramsPath)
            => LoadParams(in paramsPath);
        void IPipelines.SaveParams(in string paramsPath)
            => SaveParams(in paramsPath);
        T IPipelines.GetParams<T>(in string moduleId)
            => this.GetParams<T>(in moduleId);
        void IPipelines.SetParams<T>(in string moduleId, in T moduleParams)
            => this.SetParams<T>(in moduleId, in moduleParams);
    }
}
