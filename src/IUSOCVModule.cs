using System;
using System.Collections;
using System.Collections.Generic;
using CSIntPtr = System.IntPtr;

namespace RalsaNo.ViMo
{
    /// <summary>
    /// 无监督图像运算模块接口
    /// </summary>
    public interface IUSOCVModule : IModule, IDisposable
    {
        /// <summary>
        /// 无监督图像算法模块参数
        /// </summary>
        USOCVParams Params { get; set; }
        
        /// <summary>
        /// 模块推理
        /// </summary>
        /// <param name="req">请求数据</param>
        /// <param name="rsp">返回结果</param>
        void Run(in Request req, out USOCVResponse rsp);

        /// <summary>
        /// 模块推理
        /// </summary>
        /// <param name="reqs">请求数据</param>
        /// <param name="rsps">返回结果</param>
        void Run(in IEnumerable<Request> reqs, out IEnumerable<USOCVResponse> rsps);
    }
}
