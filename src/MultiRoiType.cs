namespace RalsaNo.ViMo
{
    /// <summary>
    /// 检测区域的坐标类型
    /// </summary>
    public enum MultiRoiType
    {
        /// <summary>
        /// 像素
        /// </summary>
        Pixel = 0,
        /// <summary>
        /// 比例 [0.0, 1.0]
        /// </summary>
        Ratio
    }
}
