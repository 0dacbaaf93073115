using System;
using System.Collections;
using System.Collections.Generic;
using CSIntPtr = System.IntPtr;

namespace RalsaNo.ViMo
{
    /// <summary>
    /// 多区域检测模块 接口
    /// </summary>
    public interface IMultiRoiModule : IModule, IDisposable
    {
        /// <summary>
        /// 多区域检测模块参数
        /// </summary>
        MultiRoiParams Params { get; set; }
        
        /// <summary>
        /// 模块推理
        /// </summary>
        /// <param name="req">请求数据</param>
        /// <param name="rsp">返回结果</param>
        void Run(in Request req, out MultiRoiResponse rsp);

        /// <summary>
        /// 模块推理
        /// </summary>
        /// <param name="reqs">请求数据</param>
        /// <param name="rsps">返回结果</param>
        void Run(in IEnumerable<Request> reqs, out IEnumerable<MultiRoiResponse> rsps);
    }
}
