using System;
using System.Collections;
using System.Collections.Generic;
using CSIntPtr = System.IntPtr;

namespace RalsaNo.ViMo
{
    /// <summary>
    /// 流水线对象接口
    /// </summary>
    public interface IPipelines : IDisposable
    {
        /// <summary>
        /// 获取模块类型
        /// </summary>
        ModuleType ModuleType {get;}
        
        /// <summary>
        /// 流水线推理
        /// </summary>
        /// <param name="req">请求数据</param>
        /// <param name="rsps">返回结果</param>
        void Run<T>(in Request req, out ResponseList<T> rsps) where T : Response;

        /// <summary>
        /// 流水线推理
        /// </summary>
        /// <param name="reqs">请求数据</param>
        /// <param name="batch_rsps">批量返回数据</param>
        void Run<T>(in IEnumerable<Request> reqs, out IEnumerable<ResponseList<T>> batch_rsps) where T : Response;
    
        /// <summary>
        /// 获取通道模块信息
        /// </summary>
        IReadOnlyList<ModuleInfo> ModuleInfos { get; }
        
        /// <summary>
        /// 加载流水线参数
        /// </summary>
        /// <param name="paramsPath">参数Json所在路径</param>
        void LoadParams(in String paramsPath);
        
        /// <summary>
        /// 保存流水线参数
        /// </summary>
        /// <param name="paramsPath">参数Json所在路径</param>
        void SaveParams(in String paramsPath);
        
        /// <summary>
        /// 获取模块参数
        /// </summary>
        /// <param name="moduleId">模块ID</param>
        /// <returns>返回对应类型的参数对象</returns>
        T GetParams<T>(in String moduleId) where T : IModuleParams;
        
        /// <summary>
        /// 设置模块参数
        /// </summary>
        /// <param name="moduleId">模块ID</param>
        /// <param name="moduleParams">模块参数</param>
        void SetParams<T>(in String moduleId, in T moduleParams) where T : IModuleParams;
    }
}
