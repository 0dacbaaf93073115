using System;
using System.Collections;
using System.Collections.Generic;
using CSIntPtr = System.IntPtr;

namespace RalsaNo.ViMo
{
    /// <summary>
    /// 有监督旋转目标检测模块接口
    /// </summary>
    public interface IDetRotationModule : IModule, IDisposable
    {
        /// <summary>
        /// 有监督旋转目标检测模块识别参数
        /// </summary>
        DetRotationParams Params { get; set; }

        /// <summary>
        /// 模块推理
        /// </summary>
        /// <param name="req">请求数据</param>
        /// <param name="rsp">返回结果</param>
        void Run(in Request req, out DetRotationResponse rsp);

        /// <summary>
        /// 模块推理
        /// </summary>
        /// <param name="reqs">请求数据</param>
        /// <param name="rsps">返回结果</param>
        void Run(in IEnumerable<Request> reqs, out IEnumerable<DetRotationResponse> rsps);
    }
}
