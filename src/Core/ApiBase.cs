/*
 * Turns a native table of function pointers into callable managed delegates. On first use of the
 * class, the static constructor copies the table from the address in ViMoStd.InferenceApi.ApiBase
 * into a private struct. It then wraps each pointer with Marshal.GetDelegateForFunctionPointer and
 * stores the delegate in a public static field. Value and TensorInfo call these fields directly.
 * Most of the functions return a status pointer, which those callers pass to
 * VimoException.ThrowOnError, and deliver their results through out parameters or caller buffers.
 * The struct's field order must match the native table, because the copy is positional.
 */
using System;
using System.Runtime.InteropServices;
using RalsaNo.ViMo.Container;

namespace RalsaNo.ViMo.Core
{
    internal static class ApiBase
    {
        /// <summary>
        /// Winapi selects the platform's default native calling convention when the delegate is
        /// invoked through its native pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate ErrorCode DGetErrorCode(IntPtr status);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DGetErrorMessage(IntPtr status);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DCreateStatus(ErrorCode code, IntPtr msg);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate void DReleaseStatus(IntPtr ptr);

        /// <summary>
        /// The shape array is marshalled as a pointer to its first element, and shapeLen tells the
        /// engine how many entries to read; the created value's handle comes back in outPtr.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DCreateTensorAsValue(long[] shape, UIntPtr shapeLen, ScalarType type, out IntPtr outPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DCreateTensorWithDataAsValue(IntPtr pData, long[] shape, UIntPtr shapeLen,
            ScalarType type, out IntPtr outPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DIsTensor(IntPtr value, out int outValue);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DGetTensorMutableData(IntPtr value, out IntPtr outPtr);

        /// <summary>
        /// inValue points to a block of numValues raw value handles, which Value.Create builds from
        /// a pinned IntPtr array.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DCreateValueSequence(IntPtr inValue, UIntPtr numValues, out IntPtr outPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DIsSequence(IntPtr value, out int outValue);

        /// <summary>
        /// Value.GetValue wraps the handle returned in outPtr as a new owning Value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DGetValue(IntPtr value, UIntPtr index, out IntPtr outPtr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DGetValueCount(IntPtr value, out UIntPtr outValue);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DGetTensorInfo(IntPtr value, out IntPtr info);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate void DReleaseValue(IntPtr ptr);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DGetScalarType(IntPtr info, out ScalarType type);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DGetDimensionsCount(IntPtr info, out UIntPtr outCount);

        /// <summary>
        /// Fills a caller-supplied buffer rather than returning one: dimValues must have room for
        /// dimsValuesLength entries, and TensorInfo sizes its ulong buffer from GetDimensionsCount.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr DGetDimensions(IntPtr info, IntPtr dimValues, UIntPtr dimsValuesLength);

        public delegate void DReleaseTensorInfo(IntPtr ptr);

        /// <summary>
        /// Assigned once by the static constructor, which the runtime runs before any of these
        /// fields can be read.
        /// </summary>
        public static DGetErrorCode GetErrorCode;
        public static DGetErrorMessage GetErrorMessage;
        public static DCreateStatus CreateStatus;
        public static DReleaseStatus ReleaseStatus;

        public static DCreateTensorAsValue CreateTensorAsValue;
        public static DCreateTensorWithDataAsValue CreateTensorWithDataAsValue;
        public static DIsTensor IsTensor;
        public static DGetTensorMutableData GetTensorMutableData;

        public static DCreateValueSequence CreateValueSequence;
        public static DIsSequence IsSequence;
        public static DGetValue GetValue;
        public static DGetValueCount GetValueCount;

        public static DGetTensorInfo GetTensorInfo;
        public static DReleaseValue ReleaseValue;

        public static DGetScalarType GetScalarType;
        public static DGetDimensionsCount GetDimensionsCount;
        public static DGetDimensions GetDimensions;
        public static DReleaseTensorInfo ReleaseTensorInfo;

        /// <summary>
        /// Mirrors the native table. C# structs default to sequential layout, so PtrToStructure
        /// fills these fields in declaration order, one pointer-sized slot each. Inserting,
        /// removing or reordering a field would shift every later pointer and bind delegates to the
        /// wrong native functions.
        /// </summary>
        private struct ViMoApiBase
        {
            public IntPtr GetErrorCode; 
            public IntPtr GetErrorMessage;
            public IntPtr CreateStatus;
            public IntPtr ReleaseStatus;

            public IntPtr CreateTensorAsValue;
            public IntPtr CreateTensorWithDataAsValue;
            public IntPtr IsTensor;
            public IntPtr GetTensorMutableData;

            public IntPtr CreateValueSequence;
            public IntPtr IsSequence;
            public IntPtr GetValue;
            public IntPtr GetValueCount;

            public IntPtr GetTensorInfo;
            public IntPtr ReleaseValue;

            public IntPtr GetScalarType;
            public IntPtr GetDimensionsCount;
            public IntPtr GetDimensions;
            public IntPtr ReleaseTensorInfo;
        }

        /// <summary>
        /// Copy of the native table taken at type initialization; only the static constructor reads
        /// it.
        /// </summary>
        private static ViMoApiBase _vimoApiBase;
        
        /// <summary>
        /// InitApiBase must run first, since every assignment below reads a pointer from
        /// _vimoApiBase. If anything here throws, the runtime rethrows it as
        /// TypeInitializationException on this access and on every later access to ApiBase.
        /// </summary>
        static ApiBase()
        {
            InitApiBase();
            
            GetErrorCode =
                Marshal.GetDelegateForFunctionPointer<DGetErrorCode>(_vimoApiBase.GetErrorCode);
            GetErrorMessage =
                Marshal.GetDelegateForFunctionPointer<DGetErrorMessage>(_vimoApiBase.GetErrorMessage);

            CreateStatus = Marshal.GetDelegateForFunctionPointer<DCreateStatus>(_vimoApiBase.CreateStatus);
            ReleaseStatus = Marshal.GetDelegateForFunctionPointer<DReleaseStatus>(_vimoApiBase.ReleaseStatus);
            
            CreateTensorAsValue = Marshal.GetDelegateForFunctionPointer<DCreateTensorAsValue>(_vimoApiBase.CreateTensorAsValue);
            CreateTensorWithDataAsValue = Marshal.GetDelegateForFunctionPointer<DCreateTensorWithDataAsValue>(_vimoApiBase.CreateTensorWithDataAsValue);
            IsTensor = Marshal.GetDelegateForFunctionPointer<DIsTensor>(_vimoApiBase.IsTensor);
            GetTensorInfo = Marshal.GetDelegateForFunctionPointer<DGetTensorInfo>(_vimoApiBase.GetTensorInfo);
            
            CreateValueSequence = Marshal.GetDelegateForFunctionPointer<DCreateValueSequence>(_vimoApiBase.CreateValueSequence);
            IsSequence = Marshal.GetDelegateForFunctionPointer<DIsSequence>(_vimoApiBase.IsSequence);
            GetValue = Marshal.GetDelegateForFunctionPointer<DGetValue>(_vimoApiBase.GetValue);
            GetValueCount = Marshal.GetDelegateForFunctionPointer<DGetValueCount>(_vimoApiBase.GetValueCount);
            
            GetTensorMutableData = Marshal.GetDelegateForFunctionPointer<DGetTensorMutableData>(_vimoApiBase.GetTensorMutableData);
            ReleaseValue = Marshal.GetDelegateForFunctionPointer<DReleaseValue>(_vimoApiBase.ReleaseValue);
            
            GetScalarType = Marshal.GetDelegateForFunctionPointer<DGetScalarType>(_vimoApiBase.GetScalarType);
            GetDimensionsCount = Marshal.GetDelegateForFunctionPointer<DGetDimensionsCount>(_vimoApiBase.GetDimensionsCount);
            GetDimensions = Marshal.GetDelegateForFunctionPointer<DGetDimensions>(_vimoApiBase.GetDimensions);
            
            ReleaseTensorInfo = Marshal.GetDelegateForFunctionPointer<DReleaseTensorInfo>(_vimoApiBase.ReleaseTensorInfo);
        }

        private static void InitApiBase()
        {
            // Copies the table by value out of native memory, so later changes at that address are
            // not seen.
            _vimoApiBase = Marshal.PtrToStructure<ViMoApiBase>(ViMoStd.InferenceApi.ApiBase);
        }
    }
}
