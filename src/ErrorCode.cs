namespace RalsaNo.ViMo
{
    /// <summary>
    /// 错误码
    /// </summary>
    public enum ErrorCode
    {
        Success = 0,            // 成功
        Fail,                   // 失败

        /// <summary>
        /// Codes are grouped by range: 1xxxx argument errors, 2xxxx creation or loading, 3xxxx
        /// internal, 4xxxx license.
        /// </summary>
        InvalidArgument = 10000, // 无效参数
        FileNotExists,          // 文件不存在
        InvalidImageData,       // 无效图像
        NotInit,                // 模型未初始化
        ValidateFailed,         // 验证失败

        /// <summary>
        /// Numbers are explicit, so inserting members never shifts existing codes.
        /// </summary>
        SolutionLoadFailed = 20000, // 解决方案文件加载失败

        ModuleCreateFailed = 20100, // 识别模块创建失败

        PipelinesCreateFailed = 20200, // 识别流水线创建失败

        InternalError = 30000,  // 内部错误

        LicenseError = 40000,   // 授权异常
    }
}
