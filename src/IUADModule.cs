using System;
using System.Collections;
using System.Collections.Generic;
using CSIntPtr = System.IntPtr;

namespace RalsaNo.ViMo
{
    /// <summary>
    /// 无监督异常检测模块接口
    /// </summary>
    public interface IUADModule : IModule, IDisposable
    {
        /// <summary>
        /// 无监督异常检测模块识别参数
        /// </summary>
        UADParams Params { get; set; }

        /// <summary>
        /// 模块推理
        /// </summary>
        /// <param name="req">请求数据</param>
        /// <param name="rsp">返回结果</param>
        void Run(in Request req, out UADResponse rsp);

        /// <summary>
        /// 模块推理
        /// </summary>
        /// <param name="reqs">请求数据</param>
        /// <param name="rsps">返回结果</param>
        void Run(in IEnumerable<Request> reqs, out IEnumerable<UADResponse> rsps);
    }
}
