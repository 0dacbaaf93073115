namespace RalsaNo.ViMo
{
    /// <summary>
    /// 模块类型枚举
    /// </summary>
    public enum ModuleType
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0,

        /// <summary>
        /// 分类模块
        /// </summary>
        Classification,

        /// <summary>
        /// 检测模块
        /// </summary>
        Detection,

        /// <summary>
        /// OCR模块
        /// </summary>
        Ocr,

        /// <summary>
        /// 分割模块
        /// </summary>
        Segmentation,

        /// <summary>
        /// 序列OCR模块
        /// </summary>
        SequenceOcr,

        /// <summary>
        /// 多区域检测模块
        /// </summary>
        MultiRoi,

        /// <summary>
        /// 无监督异常检测模块
        /// </summary>
        UAD,

        /// <summary>
        /// 有监督旋转目标检测模块
        /// </summary>
        DetRotation,

        /// <summary>
        /// 多旋转矩形区域检测模块
        /// </summary>
        MultiRotatedRoi,
        
        /// <summary>
        /// 智能匹配模块
        /// </summary>
        SmartMatch,
        
        /// <summary>
        /// 图像运算模块
        /// </summary>
        SOCV,

        /// <summary>
        /// 无监督图像运算模块
        /// </summary>
        USOCV,
    }
}
