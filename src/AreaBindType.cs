namespace RalsaNo.ViMo
{
    /// <summary>
    /// 检测区域绑定方式
    /// </summary>
    public enum AreaBindType
    {
        /// <summary>
        /// 与原图绑定
        /// </summary>
        Origin = 0,
        /// <summary>
        /// 与当前模块处理图像绑定
        /// </summary>
        View,
    }
}
