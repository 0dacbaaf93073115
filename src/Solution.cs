/*
 * Wraps a native inference solution handle. A Solution is loaded from a config file or a memory
 * buffer and is then asked for module metadata, edge lists, typed modules and pipelines. Each
 * query first checks that a handle is loaded and throws NotInit otherwise. It then serializes any
 * arguments into native values with ValueSerializer, calls ViMoStd.InferenceApi and deserializes
 * the returned pointer. CreateModule checks the requested interface against the module's reported
 * type, and ModuleFactory then maps that interface to its concrete wrapper class. The SafeHandle
 * base owns the handle and frees it through ReleaseHandle.
 */
using Microsoft.Win32.SafeHandles;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Text;

using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;

namespace RalsaNo.ViMo
{
    /// <summary>
    /// The base class treats 0 and -1 as invalid. A new Solution is therefore invalid until a Load
    /// method stores a handle, and every query below throws NotInit before that.
    /// </summary>
    public sealed class Solution : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// These options are serialized and passed to native module and pipeline creation. When
        /// left unset they mean no GPU, device 0, a batch size of 1 and no extra arguments.
        /// </summary>
        public class InitOption
        {
            public bool UseGpu { get; set; }
            public int DeviceId { get; set; }
            public Dictionary<string, string> ExtraArgs { get; set; } = new Dictionary<string, string>();
            public int MaxBatch { get; set; } = 1;
        }

        /// <summary>
        /// base(true) makes this object the owner of the handle, so disposal or finalization calls
        /// ReleaseHandle.
        /// </summary>
        public Solution()
            : base(true) { }

        /// <summary>
        /// The path is serialized into a disposable native value that is freed when the method
        /// returns; the engine writes the new handle straight into the handle field, and a
        /// solution loaded before is released once the new one has loaded.
        /// </summary>
        public void LoadFromFile(in string configPath)
        {
            using var path = ValueSerializer.Serialize<string>(in configPath);
            // The old handle is captured before the call, because the out argument overwrites the
            // handle field.
            var previous = handle;
            VimoException.ThrowOnError(ViMoStd.InferenceApi.CreateSolutionFromFile(path.DangerousGetHandle(), out handle));
            if (previous != IntPtr.Zero) ViMoStd.InferenceApi.ReleaseSolution(previous);
        }

        [Obsolete("Use LoadFromMemory(in byte[] bufferByte) instead")]
        public void LoadFromMemory(in string buffer)
        {
            // GetBytes adds no terminator or byte-order mark, so the length sent is the UTF-8 byte
            // count; for example, "aé" gives 3 bytes.
            byte[] byteBuffer = Encoding.UTF8.GetBytes(buffer);
            var previous = handle;
            // The array is pinned for the call; an empty string gives an empty array, which goes
            // over as a null pointer of length zero.
            unsafe
            {
                fixed (byte* bufferPtr = byteBuffer)
                    VimoException.ThrowOnError(ViMoStd.InferenceApi.CreateSolutionFromMemory((IntPtr)bufferPtr, (UIntPtr)byteBuffer.LongLength, out handle));
            }
            if (previous != IntPtr.Zero) ViMoStd.InferenceApi.ReleaseSolution(previous);
        }

        public void LoadFromMemory(in byte[] bufferByte)
        {
            // The old handle is set aside and released only after ThrowOnError returns. If
            // creation reports an error, the exception skips the release line.
            var previous = handle;
            // The array is pinned for the call; the length goes over as an unsigned native size
            // taken from LongLength.
            unsafe
            {
                fixed (byte* bufferPtr = bufferByte)
                    VimoException.ThrowOnError(ViMoStd.InferenceApi.CreateSolutionFromMemory((IntPtr)bufferPtr, (UIntPtr)bufferByte.LongLength, out handle));
            }
            if (previous != IntPtr.Zero) ViMoStd.InferenceApi.ReleaseSolution(previous);
        }

        /// <summary>
        /// Convenience overload that builds an InitOption from the three values and leaves
        /// ExtraArgs empty.
        /// </summary>
        public T CreateModule<T>(in string moduleId, bool useGpu, int deviceId, int maxBatchSize = 1) where T : IModule
            => CreateModule<T>(moduleId, new InitOption { UseGpu = useGpu, DeviceId = deviceId, MaxBatch = maxBatchSize });

        /// <summary>
        /// Asks the solution for the module's reported type and refuses a mismatching T before any
        /// native module is created. For example, requesting IOcrModule for a module reported as
        /// Detection throws ValidateFailed with "want: Detection, got: Ocr". On success,
        /// ModuleFactory wraps the native pointer in the concrete class for T.
        /// </summary>
        public T CreateModule<T>(in string moduleId, in InitOption option) where T : IModule
        {
            VimoException.Expects(ErrorCode.NotInit, !IsInvalid, "not init");
            ModuleType type = GetModuleInfo(moduleId).Type;
            // Any T outside the twelve known interfaces fails here too, and its message reads
            // "got: None".
            VimoException.Expects(ErrorCode.ValidateFailed,
                ModuleTypeCheck<T>(type), $"type check failed, want: {type}, got: {GetModuleType<T>()}");
            using var moduleIdValue = ValueSerializer.Serialize<string>(in moduleId);
            using var optionValue = ValueSerializer.Serialize<InitOption>(in option);
            VimoException.ThrowOnError(ViMoStd.InferenceApi.CreateModuleWithOption(
                handle, moduleIdValue.DangerousGetHandle(), optionValue.DangerousGetHandle(), out nint pointer));
            return ModuleFactory.Create<T>(pointer);
        }

        /// <summary>
        /// Creates the native pipelines first, then queries the module info a second time to give
        /// its type to the Pipelines wrapper.
        /// </summary>
        public IPipelines CreatePipelines(in string moduleId, bool useGpu, int deviceId)
        {
            VimoException.Expects(ErrorCode.NotInit, !IsInvalid, "not init");
            using var moduleIdValue = ValueSerializer.Serialize<string>(in moduleId);
            VimoException.ThrowOnError(ViMoStd.InferenceApi.CreatePipelines(
                handle, moduleIdValue.DangerousGetHandle(), useGpu, deviceId, out nint pointer));
            return new Pipelines(pointer, GetModuleInfo(moduleId).Type);
        }

        /// <summary>
        /// Same flow as the overload above, but the whole map of InitOption values is serialized
        /// and passed in one native argument.
        /// </summary>
        public IPipelines CreatePipelines(in string moduleId, Dictionary<string, InitOption> optionMap)
        {
            VimoException.Expects(ErrorCode.NotInit, !IsInvalid, "not init");
            using var moduleIdValue = ValueSerializer.Serialize<string>(in moduleId);
            using var optionMapValue = ValueSerializer.Serialize(in optionMap);
            VimoException.ThrowOnError(ViMoStd.InferenceApi.CreatePipelinesWithOptions(
                handle, moduleIdValue.DangerousGetHandle(), optionMapValue.DangerousGetHandle(), out nint pointer));
            return new Pipelines(pointer, GetModuleInfo(moduleId).Type);
        }

        /// <summary>
        /// CreateModule and both CreatePipelines overloads use this too. The native side looks up
        /// the id and returns a pointer, which is deserialized into a ModuleInfo.
        /// </summary>
        public ModuleInfo GetModuleInfo(in string moduleId)
        {
            VimoException.Expects(ErrorCode.NotInit, !IsInvalid, "not init");
            using var moduleIdValue = ValueSerializer.Serialize<string>(in moduleId);
            VimoException.ThrowOnError(ViMoStd.InferenceApi.GetModuleInfoFromSolution(handle, moduleIdValue.DangerousGetHandle(), out nint pointer));
            return ValueSerializer.Deserialize<ModuleInfo>(in pointer);
        }

        /// <summary>
        /// Each read makes a fresh native call and deserializes a new List, so callers that iterate
        /// it often can keep the result.
        /// </summary>
        public IEnumerable<ModuleInfo> ModuleInfoList
        {
            get
            {
                VimoException.Expects(ErrorCode.NotInit, !IsInvalid, "not init");
                VimoException.ThrowOnError(ViMoStd.InferenceApi.GetModuleInfoList(handle, out nint pointer));
                return ValueSerializer.Deserialize<List<ModuleInfo>>(in pointer);
            }
        }
        public IEnumerable<Tuple<string, string>> EdgeList
        {
            get
            {
                // This is the same NotInit guard as the other queries, with only a different
                // message.
                VimoException.Expects(ErrorCode.NotInit, !IsInvalid, "object be disposed");
                VimoException.ThrowOnError(ViMoStd.InferenceApi.GetEdgeList(handle, out nint pointer));
                return ValueSerializer.Deserialize<List<Tuple<string, string>>>(in pointer);
            }
        }
        /// <summary>
        /// Returns true only when T is one of the twelve module interfaces and type is the
        /// ModuleType that matches it. Any other T returns false, so CreateModule rejects it before
        /// reaching ModuleFactory. Adding a module kind needs an entry here, in GetModuleType and
        /// in the ModuleFactory static constructor.
        /// </summary>
        private bool ModuleTypeCheck<T>(ModuleType type) where T : IModule
        {
            if (typeof(T) == typeof(IClassificationModule)
                && type == ModuleType.Classification) return true;
            if (typeof(T) == typeof(IDetectionModule)
                && type == ModuleType.Detection) return true;
            if (typeof(T) == typeof(IOcrModule)
                && type == ModuleType.Ocr) return true;
            if (typeof(T) == typeof(ISegmentationModule)
                && type == ModuleType.Segmentation) return true;
            if (typeof(T) == typeof(ISequenceOcrModule)
                && type == ModuleType.SequenceOcr) return true;
            if (typeof(T) == typeof(IMultiRoiModule)
                && type == ModuleType.MultiRoi) return true;
            if (typeof(T) == typeof(IUADModule)
                && type == ModuleType.UAD) return true;
            if (typeof(T) == typeof(IDetRotationModule)
                && type == ModuleType.DetRotation) return true;
            if (typeof(T) == typeof(IMultiRotatedRoiModule)
                && type == ModuleType.MultiRotatedRoi) return true;
            if (typeof(T) == typeof(ISmartMatchModule)
                && type == ModuleType.SmartMatch) return true;
            if (typeof(T) == typeof(ISOCVModule)
                && type == ModuleType.SOCV) return true;
            if (typeof(T) == typeof(IUSOCVModule)
                && type == ModuleType.USOCV) return true;
            return false;
        }

        /// <summary>
        /// Used only to build the error message in CreateModule. It returns None for an interface
        /// that is not in the list.
        /// </summary>
        private ModuleType GetModuleType<T>() where T : IModule
        {
            if (typeof(T) == typeof(IClassificationModule)) return ModuleType.Classification;
            if (typeof(T) == typeof(IDetectionModule)) return ModuleType.Detection;
            if (typeof(T) == typeof(IOcrModule)) return ModuleType.Ocr;
            if (typeof(T) == typeof(ISegmentationModule)) return ModuleType.Segmentation;
            if (typeof(T) == typeof(ISequenceOcrModule)) return ModuleType.SequenceOcr;
            if (typeof(T) == typeof(IMultiRoiModule)) return ModuleType.MultiRoi;
            if (typeof(T) == typeof(IUADModule)) return ModuleType.UAD;
            if (typeof(T) == typeof(IDetRotationModule)) return ModuleType.DetRotation;
            if (typeof(T) == typeof(IMultiRotatedRoiModule)) return ModuleType.MultiRotatedRoi;
            if (typeof(T) == typeof(ISmartMatchModule)) return ModuleType.SmartMatch;
            if (typeof(T) == typeof(ISOCVModule)) return ModuleType.SOCV;
            if (typeof(T) == typeof(IUSOCVModule)) return ModuleType.USOCV;
            return ModuleType.None;
        }

        /// <summary>
        /// The SafeHandle base calls this once, on Dispose or finalization, and only while the
        /// handle is valid. Zeroing the field afterwards keeps IsInvalid true.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            ViMoStd.InferenceApi.ReleaseSolution(handle);
            handle = IntPtr.Zero;
            return true;
        }

        /// <summary>
        /// Maps each module interface to the constructor of its wrapper class. The static
        /// constructor runs before the first Create call and registers one delegate per interface.
        /// </summary>
        private static class ModuleFactory
        {
            private static IClassificationModule CreateClassificationModule(IntPtr ptr) => new ClassificationModule(ptr);

            private static ISegmentationModule CreateSegmentationModule(IntPtr ptr) => new SegmentationModule(ptr);

            private static IDetectionModule CreateDetectionModule(IntPtr ptr) => new DetectionModule(ptr);

            private static IOcrModule CreateOcrModule(IntPtr ptr) => new OcrModule(ptr);

            private static ISequenceOcrModule CreateSequenceOcrModule(IntPtr ptr) => new SequenceOcrModule(ptr);

            private static IMultiRoiModule CreateMultiRoiModule(IntPtr ptr) => new MultiRoiModule(ptr);

            private static IUADModule CreateUADModule(IntPtr ptr) => new UADModule(ptr);

            private static IDetRotationModule CreateDetRotationModule(IntPtr ptr)=> new DetRotationModule(ptr);

            private static IMultiRotatedRoiModule CreateMultiRotatedRoiModule(IntPtr ptr) => new MultiRotatedRoiModule(ptr);

            private static ISmartMatchModule CreateSmartMatchModule(IntPtr ptr) => new SmartMatchModule(ptr);

            private static ISOCVModule CreateSOCVModule(IntPtr ptr) => new SOCVModule(ptr);

            private static IUSOCVModule CreateUSOCVModule(IntPtr ptr) => new USOCVModule(ptr);

            /// <summary>
            /// Each closed Specializer&lt;T&gt; type has its own s_fun field. These twelve
            /// assignments therefore act as a lookup keyed by type, with no dictionary or type
            /// switch at call time.
            /// </summary>
            static ModuleFactory()
            {
                Specializer<IClassificationModule>.s_fun = CreateClassificationModule;
                Specializer<IDetectionModule>.s_fun = CreateDetectionModule;
                Specializer<IOcrModule>.s_fun = CreateOcrModule;
                Specializer<ISegmentationModule>.s_fun = CreateSegmentationModule;
                Specializer<ISequenceOcrModule>.s_fun = CreateSequenceOcrModule;
                Specializer<IMultiRoiModule>.s_fun = CreateMultiRoiModule;
                Specializer<IUADModule>.s_fun = CreateUADModule;
                Specializer<IDetRotationModule>.s_fun = CreateDetRotationModule;
                Specializer<IMultiRotatedRoiModule>.s_fun = CreateMultiRotatedRoiModule;
                Specializer<ISmartMatchModule>.s_fun = CreateSmartMatchModule;
                Specializer<ISOCVModule>.s_fun = CreateSOCVModule;
                Specializer<IUSOCVModule>.s_fun = CreateUSOCVModule;
            }

            internal static T Create<T>(nint ptr)
                => Specializer<T>.Create(ptr);

            
            /// <summary>
            /// s_fun stays null for any T that is not registered in the static constructor, and
            /// Create then throws NotSupportedException naming that type.
            /// </summary>
            internal static class Specializer<T>
            {
                internal static System.Func<nint, T> s_fun = null;
                internal static T Create(nint ptr)
                {
                    if (s_fun == null) throw new NotSupportedException($"unsupported module type: {typeof(T)}");
                    return s_fun(ptr);
                }

            }
        }
    }
}
