namespace RalsaNo.ViMo
{
    /// <summary>
    /// 日志级别
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// 关键错误
        /// </summary>
        Error = 0,
        
        /// <summary>
        /// 常规错误
        /// </summary>
        Warning,
        
        /// <summary>
        /// 关键信息
        /// </summary>
        Info,
        
        /// <summary>
        /// 调试信息
        /// </summary>
        Debug,
        
        /// <summary>
        /// 关键数据
        /// </summary>
        Trace,
    }
}
