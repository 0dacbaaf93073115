using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RalsaNo.ViMo.Common
{
    /// <summary>
    /// UTF-8 string conversions between managed strings and native buffers.
    /// </summary>
    internal static class InteropServices
    {
        /// <summary>
        /// Reads a zero-terminated UTF-8 string; a null pointer reads as "".
        /// </summary>
        public static string PtrToStringUTF8(IntPtr ptr)
            => Marshal.PtrToStringUTF8(ptr) ?? string.Empty;

        /// <summary>
        /// Reads exactly byteCount bytes of UTF-8, without a terminator.
        /// </summary>
        public static string PtrToStringUTF8(IntPtr ptr, int byteCount)
            => byteCount == 0 ? string.Empty : Marshal.PtrToStringUTF8(ptr, byteCount);

        public static byte[] StringToZeroTerminatedUtf8(string value)
        {
            var bytes = new byte[Encoding.UTF8.GetByteCount(value) + 1];
            Encoding.UTF8.GetBytes(value, 0, value.Length, bytes, 0);
            return bytes;
        }
    }
}
