using System;

namespace RalsaNo.ViMo
{
    /// <summary>
    /// 识别模块基类接口
    /// </summary>
    public interface IModule : IDisposable
    {
        /// <summary>
        /// 获取模块信息
        /// </summary>
        ModuleInfo Info { get; }

        /// <summary>
        /// 获取模块的最大Batch数量
        /// </summary>
        int MaxBatchSize  { get; }

        /// <summary>
        /// 模块推理
        /// </summary>
        /// <param name="req">请求数据</param>
        /// <returns>返回通用识别结果</returns>
        Response Run(in Request req);

        /// <summary>
        /// 加载模块参数
        /// </summary>
        /// <param name="paramsPath">参数Json所在路径</param>
        void LoadParams(in String paramsPath);
        
        /// <summary>
        /// 保存模块参数
        /// </summary>
        /// <param name="paramsPath">参数Json所在路径</param>
        void SaveParams(in String paramsPath);
    }
}
