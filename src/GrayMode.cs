namespace RalsaNo.ViMo
{
    /// <summary>
    /// 灰度化方式
    /// </summary>
    public enum GrayMode
    {
        /// <summary>
        /// 自动
        /// </summary>
        Auto = 0,
        
        /// <summary>
        /// 取红通道
        /// </summary>
        ROnly = 1,
        
        /// <summary>
        /// 取绿通道
        /// </summary>
        GOnly = 2,
        
        /// <summary>
        /// 取蓝通道
        /// </summary>
        BOnly = 3,
    }
}
