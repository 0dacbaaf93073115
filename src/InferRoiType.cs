namespace RalsaNo.ViMo
{
    /// <summary>
    /// 推理ROI的类型
    /// </summary>
    public enum InferRoiType
    {
        /// <summary>
        /// Selects whether inference regions are axis-aligned or rotated rectangles.
        /// </summary>
        Roi = 0,
        RotatedRoi,
    }
}
