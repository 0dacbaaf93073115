/*
 * Defines the library's exception, which carries an ErrorCode alongside the message, and the
 * helpers that turn native status pointers and failed preconditions into it.
 */
using System;

using RalsaNo.ViMo.Common;
using RalsaNo.ViMo.Core;

namespace RalsaNo.ViMo
{
    /// <summary>
    /// ViMo framework exception.
    /// </summary>
    public class VimoException : Exception
    {
        internal VimoException(ErrorCode errorCode, string message) :
            base(message)
        {
            Code = errorCode;
        }

        public ErrorCode Code { get; private set; }

        /// <summary>
        /// A zero status means success. The code and message are read before ReleaseStatus frees
        /// the status, because the message is copied out of native memory.
        /// </summary>
        internal static void ThrowOnError(IntPtr status)
        {
            if (status != IntPtr.Zero)
            {
                ErrorCode errorCode = ApiBase.GetErrorCode(status);
                string message = InteropServices.PtrToStringUTF8(
                    ApiBase.GetErrorMessage(status));
                ApiBase.ReleaseStatus(status);
                throw new VimoException(errorCode, message);
            }
        }

        /// <summary>
        /// Precondition guard: a false value throws the exception built by Create.
        /// </summary>
        internal static void Expects(ErrorCode code, bool value, string message)
        {
            if (!value)
                throw Create(code, message);
        }

        internal static VimoException Create(ErrorCode code, string message)
        {
            // The message is converted to a zero-terminated UTF-8 array, pinned while the engine
            // reads it.
            var message_bytes = InteropServices.StringToZeroTerminatedUtf8(message);
            IntPtr status;
            unsafe
            {
                fixed (byte* messagePtr = message_bytes)
                    status = ApiBase.CreateStatus(code, (IntPtr)messagePtr);
            }
            // The native status is released at once, so only the managed exception is returned for
            // the caller to throw.
            ApiBase.ReleaseStatus(status);
            return new VimoException(code, message);
        }
    }
}
