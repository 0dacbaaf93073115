using System;
using UnmanagedHandle = System.IntPtr;

namespace RalsaNo.ViMo
{
    /// <summary>
    /// 日志记录器
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="level">日志级别</param>
        /// <param name="message">日志信息</param>
        void Log(LogLevel level, string message);
    }
}
