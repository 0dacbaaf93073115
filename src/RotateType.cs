namespace RalsaNo.ViMo
{
    /// <summary>
    /// 旋转方式
    /// </summary>
    public enum RotateType
    {
        /// <summary>
        /// None keeps the rotated rectangle's orientation as given.
        /// </summary>
        None = 0,

        /// <summary>
        /// 自动旋转
        /// </summary>
        Auto = 1,

        /// <summary>
        /// 旋转矩形的长边作为宽
        /// </summary>
        LongSideAsWidth = 2,

        /// <summary>
        /// 旋转矩形的长边作为高
        /// </summary>
        LongSideAsHeight,
    }
}
