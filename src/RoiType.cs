namespace RalsaNo.ViMo
{
    /// <summary>
    /// 检测区域类型
    /// </summary>
    public enum RoiType
    {
        /// <summary>
        /// Pixel coordinates are absolute; Ratio values are fractions of image size.
        /// </summary>
        Pixel = 0,
        Ratio,
    }
}
