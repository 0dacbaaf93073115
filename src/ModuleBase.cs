/*
 * Wraps a native inference module handle in a SafeHandle and exposes what all module kinds share:
 * module info, loading and saving parameters by path, and the maximum batch size. Each member
 * first checks that the handle is still valid, makes one native call, turns a non-zero status into
 * a VimoException and deserializes the reply. Derived classes supply Run.
 */
using System;
using Microsoft.Win32.SafeHandles;

using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;

namespace RalsaNo.ViMo
{
    internal abstract class ModuleBase : SafeHandleZeroOrMinusOneIsInvalid, IModule
    {
        /// <summary>
        /// Owns the pointer (ownsHandle is true), so ReleaseHandle frees the native module when
        /// this object is disposed or finalized.
        /// </summary>
        internal ModuleBase(IntPtr ptr) : base(true)
        {
            SetHandle(ptr);
        }

        public abstract Response Run(in Request req);

        public ModuleInfo Info
        {
            get
            {
                VimoException.Expects(ErrorCode.InternalError,
                    !IsInvalid, "object be disposed");
                VimoException.ThrowOnError(
                    ViMoStd.InferenceApi.GetModuleInfoFromModule(
                        handle, out var dsv_info));
                return ValueSerializer.Deserialize<ModuleInfo>(dsv_info);
            }
        }

        public void LoadParams(in string paramsPath)
        {
            VimoException.Expects(ErrorCode.InternalError,
                !IsInvalid, "object be disposed");
            using (var dsv_path = ValueSerializer.Serialize(paramsPath))
            {
                VimoException.ThrowOnError(
                    ViMoStd.InferenceApi.LoadModuleParams(
                        handle, dsv_path.DangerousGetHandle()));
            }
        }

        public void SaveParams(in string paramsPath)
        {
            VimoException.Expects(ErrorCode.InternalError,
                !IsInvalid, "object be disposed");
            using (var dsv_path = ValueSerializer.Serialize(paramsPath))
            {
                VimoException.ThrowOnError(
                    ViMoStd.InferenceApi.SaveModuleParams(
                        handle, dsv_path.DangerousGetHandle()));
            }
        }

        /// <summary>
        /// Queried from the native module on every read rather than cached.
        /// </summary>
        public int MaxBatchSize
        {
            get
            {
                VimoException.Expects(ErrorCode.InternalError,
                    !IsInvalid, "object be disposed");
                VimoException.ThrowOnError(
                    ViMoStd.InferenceApi.QueryModuleFeature(
                        handle,
                        ViMoStd.InferenceApi.ModuleFeature.MaxBatchSize, out var batchsize));
                return ValueSerializer.Deserialize<int>(batchsize);
            }
        }



        protected override bool ReleaseHandle()
        {
            ViMoStd.InferenceApi.ReleaseModule(handle);
            // Zeroing the field makes IsInvalid true after release, which is what lets the
            // disposal checks above throw on later use.
            handle = IntPtr.Zero;
            return true;
        }

        void IModule.LoadParams(in string paramsPath)
            => LoadParams(in paramsPath);
        void IModule.SaveParams(in string paramsPath)
            => SaveParams(in paramsPath);
    }
}
