/*
 * Wraps native values as safe handles and reads their tensor metadata. Value owns one native
 * handle, which is freed through ApiBase.ReleaseValue on dispose or finalization. Its static
 * Create methods build tensors or sequences in the engine, and its properties query the value's
 * kind, child count, children, data pointer and info. TensorInfo reads the scalar type and
 * dimensions from an info pointer and releases that pointer itself. Every status result goes
 * through VimoException.ThrowOnError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32.SafeHandles;
using RalsaNo.ViMo.Container;

#pragma warning disable 1591

namespace RalsaNo.ViMo.Core
{
    internal class TensorInfo
    {
        /// <summary>
        /// Takes ownership of ptr: it is released at the end of construction, so the caller must
        /// not use or release it again.
        /// </summary>
        public TensorInfo(IntPtr ptr)
        {
            VimoException.ThrowOnError(ApiBase.GetScalarType(ptr, out ScalarType type));
            Type = type;

            VimoException.ThrowOnError(ApiBase.GetDimensionsCount(ptr, out var count));
            var dims = new ulong[(uint) count];
            unsafe
            {
                // Pinned while the engine writes into it.
                fixed (ulong* dimsPtr = dims)
                    VimoException.ThrowOnError(ApiBase.GetDimensions(ptr, (IntPtr) dimsPtr, count));
            }
            // unchecked wraps dimensions above int.MaxValue instead of throwing: 4294967301
            // becomes 5, and ulong.MaxValue becomes -1.
            Dims = dims.Select(x => unchecked((int) x)).ToArray();

            ApiBase.ReleaseTensorInfo(ptr);
        }

        public ScalarType Type { get; private set; }
        public int[] Dims { get; private set; }
    }
    
    /// <summary>
    /// A handle of zero or -1 counts as invalid, and ReleaseHandle is not called for it.
    /// </summary>
    internal class Value : SafeHandleZeroOrMinusOneIsInvalid
    {
        public Value(IntPtr ptr) : base(true) 
        { 
            SetHandle(ptr); 
        }

        public Value() : this(IntPtr.Zero)
        {
        }

        public static Value Create(in long[] shape, ScalarType type)
        {
            VimoException.ThrowOnError(ApiBase.CreateTensorAsValue(shape,
                (UIntPtr) shape.Length, type, out var ptr));
            return new Value(ptr);
        }

        public static Value Create(IntPtr data, in long[] shape, ScalarType type)
        {
            VimoException.ThrowOnError(ApiBase.CreateTensorWithDataAsValue(data, shape,
                (UIntPtr) shape.Length, type, out var ptr));
            return new Value(ptr);
        }

        public static Value Create(in List<Value> sequence)
        {
            // Only the raw handles are passed, in an array pinned for the call. The sequence's
            // Values keep ownership and must stay alive at least until the native call returns.
            var handles = sequence.Select(x => x.DangerousGetHandle()).ToArray();
            IntPtr ptr;
            unsafe
            {
                fixed (IntPtr* handlesPtr = handles)
                    VimoException.ThrowOnError(ApiBase.CreateValueSequence(
                        (IntPtr) handlesPtr, (UIntPtr) handles.Count(), out ptr));
            }
            return new Value(ptr);
        }

        public bool IsTensor
        {
            get
            {
                VimoException.ThrowOnError(ApiBase.IsTensor(handle, out int result));
                return result != 0;
            }
        }

        public bool IsSequence
        {
            get
            {
                VimoException.ThrowOnError(ApiBase.IsSequence(handle, out int result));
                return result != 0;
            }
        }

        public int ValueCount
        {
            get
            {
                VimoException.ThrowOnError(ApiBase.GetValueCount(handle, out var result));
                // Counts above int.MaxValue wrap to negative instead of throwing.
                return unchecked((int) result);
            }
        }

        /// <summary>
        /// The child comes back as its own owning Value, released when that Value is disposed.
        /// </summary>
        public Value GetValue(int index)
        {
            VimoException.ThrowOnError(ApiBase.GetValue(handle, (UIntPtr) index, out var value));
            return new Value(value);
        }

        public IntPtr TensorMutableData
        {
            get
            {
                // Returns the native data pointer as is, with no copy; BoolConverter reads the
                // tensor's bytes straight from it.
                VimoException.ThrowOnError(ApiBase.GetTensorMutableData(handle, out var ptr));
                return ptr;
            }
        }

        public TensorInfo Info
        {
            get
            {
                VimoException.ThrowOnError(ApiBase.GetTensorInfo(handle, out var ptr));
                // TensorInfo releases the info pointer after reading it.
                return new TensorInfo(ptr);
            }
        }

        /// <summary>
        /// Marks the handle invalid without calling ReleaseHandle, so this object gives up freeing
        /// the native value.
        /// </summary>
        public void Release()
        {
            SetHandleAsInvalid();
        }
        
        protected override bool ReleaseHandle()
        {
            ApiBase.ReleaseValue(handle);
            // Zeroing the field stops the old pointer from being reached again through this
            // object; returning true reports success to the runtime.
            handle = IntPtr.Zero;
            return true;
        }
    }
}
