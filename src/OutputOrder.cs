namespace RalsaNo.ViMo
{
    /// <summary>
    /// 输出排列顺序
    /// <remarks>有些模块没有此项配置</remarks>
    /// </summary>
    public enum OutputOrder
    {
        /// <summary>
        /// 与输入保持一致
        /// </summary>
        Default = 0,
        
        /// <summary>
        /// 从左往右
        /// </summary>
        LeftToRight = 1,
        
        /// <summary>
        /// 从上往下
        /// </summary>
        TopToBottom = 2,
    }
}
