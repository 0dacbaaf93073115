/*
 * Loads a table of native function pointers from the vimo_inference library and exposes each one
 * as a typed delegate in a public static field. A single exported entry point,
 * ViMoInferenceGetApi, is called with a fixed version number and returns the table by reference.
 * The table is copied into a private struct, and every delegate field is then built from one slot
 * of that struct. All of this runs during static initialization, on the first access to the class.
 * Callers pass native handles and strings as IntPtr and get handles back through out parameters,
 * while most entries also return an IntPtr directly.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using RalsaNo.ViMo.Core;
using RalsaNo.ViMo.Core.Serialization;
using RalsaNo.ViMo.Core.Serialization.Converters.OpenCvSharp;
using OpenCvSharp;

namespace RalsaNo.ViMo.Container.ViMoStd
{
    internal static class InferenceApi
    {
        /// <summary>
        /// Version number passed to ViMoInferenceGetApi. The struct layout below has to match the
        /// table the native side returns for this number, because the slots are read purely by
        /// position.
        /// </summary>
        private static readonly int s_vimo_sdk_api_version = 6;

        /// <summary>
        /// Native ViMo library.
        /// </summary>
        [DllImport(NativeLib.DllName)]
        private static extern ref ViMoInferenceApi ViMoInferenceGetApi(int version);

        /// <summary>
        /// Assigning the ref return to a non-ref field copies the whole table into managed memory
        /// once. C# runs static initializers in textual order, so this line must stay above every
        /// delegate field. If it moved below them, those fields would read IntPtr.Zero slots and
        /// GetDelegateForFunctionPointer would throw. A failure to load the library or resolve the
        /// export surfaces as a TypeInitializationException on first use of the class.
        /// </summary>
        private static ViMoInferenceApi s_api = ViMoInferenceGetApi(s_vimo_sdk_api_version);

        #region
        /// <summary>
        /// Copied through as a raw pointer; unlike the other slots, it is not turned into a
        /// delegate.
        /// </summary>
        public static IntPtr ApiBase = s_api.ApiBase;

        /// <summary>
        /// Each field below follows the same pattern: wrap one table slot in the delegate type of
        /// the same name. The delegate's parameter list and UnmanagedFunctionPointer attribute
        /// decide how arguments are marshaled, so they must match the native signature exactly.
        /// </summary>
        public static DGetVersion GetVersion =
            (DGetVersion)Marshal.GetDelegateForFunctionPointer(s_api.GetVersion, typeof(DGetVersion));

        public static DCreateSolutionFromFile CreateSolutionFromFile =
            (DCreateSolutionFromFile)Marshal.GetDelegateForFunctionPointer(s_api.CreateSolutionFromFile, typeof(DCreateSolutionFromFile));

        public static DCreateSolutionFromMemory CreateSolutionFromMemory =
            (DCreateSolutionFromMemory)Marshal.GetDelegateForFunctionPointer(s_api.CreateSolutionFromMemory, typeof(DCreateSolutionFromMemory));

        public static DCreateModule CreateModule =
            (DCreateModule)Marshal.GetDelegateForFunctionPointer(s_api.CreateModule, typeof(DCreateModule));

        public static DCreatePipelines CreatePipelines =
            (DCreatePipelines)Marshal.GetDelegateForFunctionPointer(s_api.CreatePipelines, typeof(DCreatePipelines));

        public static DGetModuleInfoList GetModuleInfoList =
            (DGetModuleInfoList)Marshal.GetDelegateForFunctionPointer(s_api.GetModuleInfoList, typeof(DGetModuleInfoList));

        public static DGetEdgeList GetEdgeList =
            (DGetEdgeList)Marshal.GetDelegateForFunctionPointer(s_api.GetEdgeList, typeof(DGetEdgeList));

        public static DGetModuleInfoFromSolution GetModuleInfoFromSolution =
            (DGetModuleInfoFromSolution)Marshal.GetDelegateForFunctionPointer(s_api.GetModuleInfoFromSolution, typeof(DGetModuleInfoFromSolution));

        public static DReleaseSolution ReleaseSolution =
            (DReleaseSolution)Marshal.GetDelegateForFunctionPointer(s_api.ReleaseSolution, typeof(DReleaseSolution));

        public static DGetModuleInfoFromModule GetModuleInfoFromModule =
            (DGetModuleInfoFromModule)Marshal.GetDelegateForFunctionPointer(s_api.GetModuleInfoFromModule, typeof(DGetModuleInfoFromModule));

        public static DGetModuleParams GetModuleParams =
            (DGetModuleParams)Marshal.GetDelegateForFunctionPointer(s_api.GetModuleParams, typeof(DGetModuleParams));

        public static DSetModuleParams SetModuleParams =
            (DSetModuleParams)Marshal.GetDelegateForFunctionPointer(s_api.SetModuleParams, typeof(DSetModuleParams));

        public static DRunModule RunModule =
            (DRunModule)Marshal.GetDelegateForFunctionPointer(s_api.RunModule, typeof(DRunModule));

        public static DSaveModuleParams SaveModuleParams =
            (DSaveModuleParams)Marshal.GetDelegateForFunctionPointer(s_api.SaveModuleParams, typeof(DSaveModuleParams));

        public static DLoadModuleParams LoadModuleParams =
            (DLoadModuleParams)Marshal.GetDelegateForFunctionPointer(s_api.LoadModuleParams, typeof(DLoadModuleParams));

        public static DReleaseModule ReleaseModule =
            (DReleaseModule)Marshal.GetDelegateForFunctionPointer(s_api.ReleaseModule, typeof(DReleaseModule));

        public static DRunPipelines RunPipelines =
            (DRunPipelines)Marshal.GetDelegateForFunctionPointer(s_api.RunPipelines, typeof(DRunPipelines));

        public static DReleasePipelines ReleasePipelines =
            (DReleasePipelines)Marshal.GetDelegateForFunctionPointer(s_api.ReleasePipelines, typeof(DReleasePipelines));

        public static DConvertToAnyResponse ConvertToAnyResponse =
            (DConvertToAnyResponse)Marshal.GetDelegateForFunctionPointer(s_api.ConvertToAnyResponse, typeof(DConvertToAnyResponse));

        public static DVisualize Visualize =
            (DVisualize)Marshal.GetDelegateForFunctionPointer(s_api.Visualize, typeof(DVisualize));

        public static DConvertResponseToBoundingBox ConvertResponseToBoundingBox =
            (DConvertResponseToBoundingBox)Marshal.GetDelegateForFunctionPointer(s_api.ConvertResponseToBoundingBox, typeof(DConvertResponseToBoundingBox));

        public static DRoiAlign RoiAlign =
            (DRoiAlign)Marshal.GetDelegateForFunctionPointer(s_api.RoiAlign, typeof(DRoiAlign));

        public static DGetLoggingConfig GetLoggingConfig =
            (DGetLoggingConfig)Marshal.GetDelegateForFunctionPointer(s_api.GetLoggingConfig, typeof(DGetLoggingConfig));

        public static DSetLoggingConfig SetLoggingConfig =
            (DSetLoggingConfig)Marshal.GetDelegateForFunctionPointer(s_api.SetLoggingConfig, typeof(DSetLoggingConfig));

        public static DGetLicenseInfo GetLicenseInfo =
            (DGetLicenseInfo)Marshal.GetDelegateForFunctionPointer(s_api.GetLicenseInfo, typeof(DGetLicenseInfo));

        public static DBindLicenseKey BindLicenseKey =
            (DBindLicenseKey)Marshal.GetDelegateForFunctionPointer(s_api.BindLicenseKey, typeof(DBindLicenseKey));

        public static DUnbindLicenseKey UnbindLicenseKey =
            (DUnbindLicenseKey)Marshal.GetDelegateForFunctionPointer(s_api.UnbindLicenseKey, typeof(DUnbindLicenseKey));

        public static DRefreshLicenseStatus RefreshLicenseStatus =
            (DRefreshLicenseStatus)Marshal.GetDelegateForFunctionPointer(s_api.RefreshLicenseStatus, typeof(DRefreshLicenseStatus));

        public static DCreateModuleWithOption CreateModuleWithOption =
            (DCreateModuleWithOption)Marshal.GetDelegateForFunctionPointer(s_api.CreateModuleWithOption, typeof(DCreateModuleWithOption));

        public static DCreatePipelinesWithOptions CreatePipelinesWithOptions =
            (DCreatePipelinesWithOptions)Marshal.GetDelegateForFunctionPointer(s_api.CreatePipelinesWithOptions, typeof(DCreatePipelinesWithOptions));

        /// <summary>
        /// Marshaling a LoggerCallBack to native code creates a function pointer without rooting
        /// the managed delegate. The caller has to keep its delegate referenced for as long as
        /// native code may invoke it, or the garbage collector can reclaim it.
        /// </summary>
        public static DSetCustomLogger SetCustomLogger =
            (DSetCustomLogger)Marshal.GetDelegateForFunctionPointer(s_api.SetCustomLogger, typeof(DSetCustomLogger));

        /// <summary>
        /// The feature argument is a ModuleFeature value marshaled as its underlying int, and the
        /// answer comes back through the out IntPtr.
        /// </summary>
        public static DQueryModuleFeature QueryModuleFeature =
            (DQueryModuleFeature)Marshal.GetDelegateForFunctionPointer(s_api.QueryModuleFeature, typeof(DQueryModuleFeature));

        public static DRunModuleBatch RunModuleBatch =
            (DRunModuleBatch)Marshal.GetDelegateForFunctionPointer(s_api.RunModuleBatch, typeof(DRunModuleBatch));

        public static DRunPipelinesBatch RunPipelinesBatch =
            (DRunPipelinesBatch)Marshal.GetDelegateForFunctionPointer(s_api.RunPipelinesBatch, typeof(DRunPipelinesBatch));

        public static DConvertResponseToBoundingBoxAndMask ConvertResponseToBoundingBoxAndMask =
            (DConvertResponseToBoundingBoxAndMask)Marshal.GetDelegateForFunctionPointer(s_api.ConvertResponseToBoundingBoxAndMask, typeof(DConvertResponseToBoundingBoxAndMask));

        public static DConvertResponseToMinAreaRectAndMask ConvertResponseToMinAreaRectAndMask =
            (DConvertResponseToMinAreaRectAndMask)Marshal.GetDelegateForFunctionPointer(s_api.ConvertResponseToMinAreaRectAndMask, typeof(DConvertResponseToMinAreaRectAndMask));

        public static DConvertResponseToMinAreaRect ConvertResponseToMinAreaRect =
            (DConvertResponseToMinAreaRect)Marshal.GetDelegateForFunctionPointer(s_api.ConvertResponseToMinAreaRect, typeof(DConvertResponseToMinAreaRect));

        public static DGetPipelinesModuleInfoList GetPipelinesModuleInfoList =
            (DGetPipelinesModuleInfoList)Marshal.GetDelegateForFunctionPointer(s_api.GetPipelinesModuleInfoList, typeof(DGetPipelinesModuleInfoList));

        public static DGetPipelinesParams GetPipelinesParams =
            (DGetPipelinesParams)Marshal.GetDelegateForFunctionPointer(s_api.GetPipelinesParams, typeof(DGetPipelinesParams));

        public static DSetPipelinesParams SetPipelinesParams =
            (DSetPipelinesParams)Marshal.GetDelegateForFunctionPointer(s_api.SetPipelinesParams, typeof(DSetPipelinesParams));

        public static DSavePipelinesParams SavePipelinesParams =
            (DSavePipelinesParams)Marshal.GetDelegateForFunctionPointer(s_api.SavePipelinesParams, typeof(DSavePipelinesParams));

        public static DLoadPipelinesParams LoadPipelinesParams =
            (DLoadPipelinesParams)Marshal.GetDelegateForFunctionPointer(s_api.LoadPipelinesParams, typeof(DLoadPipelinesParams));
        #endregion

        /// <summary>
        /// The runtime resolves this bare name using its native library probing, which adds the
        /// platform's usual prefix and extension, such as a .dll or lib*.so file name.
        /// </summary>
        internal class NativeLib
        {
            internal const string DllName = "vimo_inference";
        }
        /// <summary>
        /// VIMO SDK API structure.
        /// </summary>
        private struct ViMoInferenceApi
        {
            public IntPtr ApiBase; // non-const pointer to api base
            // apis
            public IntPtr GetVersion;
            public IntPtr CreateSolutionFromFile;
            public IntPtr CreateSolutionFromMemory;
            public IntPtr CreateModule;
            public IntPtr CreatePipelines;
            public IntPtr GetModuleInfoList;
            public IntPtr GetEdgeList;

            public IntPtr GetModuleInfoFromSolution;
            public IntPtr ReleaseSolution;
            public IntPtr GetModuleInfoFromModule;
            public IntPtr GetModuleParams;
            public IntPtr SetModuleParams;
            public IntPtr RunModule;
            public IntPtr SaveModuleParams;
            public IntPtr LoadModuleParams;
            public IntPtr ReleaseModule;
            public IntPtr RunPipelines;
            public IntPtr ReleasePipelines;
            public IntPtr ConvertToAnyResponse;
            public IntPtr Visualize;
            public IntPtr ConvertResponseToBoundingBox;
            public IntPtr RoiAlign;
            public IntPtr GetLoggingConfig;
            public IntPtr SetLoggingConfig;
            public IntPtr GetLicenseInfo;
            public IntPtr BindLicenseKey;
            public IntPtr UnbindLicenseKey;
            public IntPtr RefreshLicenseStatus;

            public IntPtr CreateModuleWithOption;
            public IntPtr CreatePipelinesWithOptions;
            public IntPtr SetCustomLogger;
            /// <summary>
            /// No delegate is built from this slot, but the field has to stay so that
            /// QueryModuleFeature and every later slot keep their offsets.
            /// </summary>
            public IntPtr SetCustomLoggerWithHelper; // To be reserved
            public IntPtr QueryModuleFeature;

            public IntPtr RunModuleBatch;
            public IntPtr RunPipelinesBatch;
            public IntPtr ConvertResponseToBoundingBoxAndMask;
            public IntPtr ConvertResponseToMinAreaRectAndMask;
            public IntPtr ConvertResponseToMinAreaRect;

            public IntPtr GetPipelinesModuleInfoList;
            public IntPtr GetPipelinesParams;
            public IntPtr SetPipelinesParams;
            public IntPtr SavePipelinesParams;
            public IntPtr LoadPipelinesParams;
        }

        /// <summary>
        /// Values are passed to QueryModuleFeature as plain ints, so each member's number must
        /// equal the native constant it selects.
        /// </summary>
        internal enum ModuleFeature
        {
            MaxBatchSize = 0,
        }

        /// <summary>
        /// Winapi selects the platform default convention: stdcall on 32-bit Windows and the C
        /// convention elsewhere. Every delegate in this class uses the same attribute.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DGetVersion();

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DCreateSolutionFromFile(IntPtr configPath, out IntPtr outPtr);

        /// <summary>
        /// UIntPtr is pointer-sized, so the length matches a native size_t on both 32-bit and
        /// 64-bit processes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DCreateSolutionFromMemory(IntPtr buffer, UIntPtr length, out IntPtr outPtr);

        /// <summary>
        /// With default marshaling, a bool parameter is passed as a 4-byte Win32 BOOL, not a single
        /// byte. The same applies to DCreatePipelines.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DCreateModule(IntPtr solution, IntPtr id, bool useGpu, int deviceId, out IntPtr outPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DCreatePipelines(IntPtr solution, IntPtr id, bool useGpu, int deviceId, out IntPtr outPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DGetModuleInfoList(IntPtr solution, out IntPtr outPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DGetEdgeList(IntPtr solution, out IntPtr outPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DGetModuleInfoFromSolution(IntPtr solution, IntPtr id, out IntPtr outPtr);

        /// <summary>
        /// This entry and the other release delegates return nothing, so there is no result to
        /// check after the call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate void DReleaseSolution(IntPtr ptr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DGetModuleInfoFromModule(IntPtr module, out IntPtr outPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DGetModuleParams(IntPtr module, out IntPtr paramsPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DSetModuleParams(IntPtr module, IntPtr paramsPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DRunModule(IntPtr module, IntPtr req, out IntPtr rsp);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DSaveModuleParams(IntPtr module, IntPtr filePathPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DLoadModuleParams(IntPtr module, IntPtr filePathPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate void DReleaseModule(IntPtr ptr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DRunPipelines(IntPtr module, IntPtr req, out IntPtr rsp_list);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate void DReleasePipelines(IntPtr ptr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DConvertToAnyResponse(IntPtr rsp, out IntPtr outPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DVisualize(IntPtr rsp, IntPtr inputImage, out IntPtr outImage);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DConvertResponseToBoundingBox(IntPtr rsp, out IntPtr outPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DConvertResponseToBoundingBoxAndMask(IntPtr rsp, out IntPtr outPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DConvertResponseToMinAreaRectAndMask(IntPtr rsp, out IntPtr outPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DConvertResponseToMinAreaRect(IntPtr rsp, out IntPtr outPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DRoiAlign(IntPtr roi, IntPtr shifting, IntPtr padding, out IntPtr outPtr);

        /// <summary>
        /// The level comes back as the LogLevel enum's underlying integer, and the path comes back
        /// as a raw pointer that the caller has to read.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DGetLoggingConfig(out LogLevel level, out IntPtr filePath);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DSetLoggingConfig(LogLevel level, IntPtr filePath);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DGetLicenseInfo(out IntPtr info);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DBindLicenseKey(IntPtr key);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DUnbindLicenseKey(IntPtr key);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DRefreshLicenseStatus();

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DCreateModuleWithOption(IntPtr solution, IntPtr id, IntPtr initOption, out IntPtr outPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DCreatePipelinesWithOptions(IntPtr solution, IntPtr id, IntPtr initOption, out IntPtr outPtr);

        /// <summary>
        /// The message is marshaled from a native character pointer into a new managed string
        /// before the callback runs, so the managed string stays valid after the callback returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate void LoggerCallBack(LogLevel level, string message);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DSetCustomLogger(LoggerCallBack cb);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DQueryModuleFeature(IntPtr module, ModuleFeature feature, out IntPtr result);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DRunModuleBatch(IntPtr module, IntPtr reqs, out IntPtr rsps);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DRunPipelinesBatch(IntPtr pipelines, IntPtr reqs, out IntPtr rsps_lists);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DGetPipelinesModuleInfoList(IntPtr pipelines, out IntPtr outPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DGetPipelinesParams(IntPtr pipelines, IntPtr id, out IntPtr outPtr);

        /// <summary>
        /// All three arguments are passed into the native call by value; nothing comes back through
        /// the parameters.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DSetPipelinesParams(IntPtr pipelines, IntPtr id, IntPtr outPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DSavePipelinesParams(IntPtr pipelines, IntPtr filePath);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DLoadPipelinesParams(IntPtr pipelines, IntPtr filePath);
    }
}
