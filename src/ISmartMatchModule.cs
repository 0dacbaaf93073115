using System;
using System.Collections;
using System.Collections.Generic;
using CSIntPtr = System.IntPtr;

namespace RalsaNo.ViMo
{
    /// <summary>
    /// 智能匹配模块接口
    /// </summary>
    public interface ISmartMatchModule : IModule, IDisposable
    {
        /// <summary>
        /// 智能匹配模块参数
        /// </summary>
        SmartMatchParams Params { get; set; }
        
        /// <summary>
        /// 模块推理
        /// </summary>
        /// <param name="req">请求数据</param>
        /// <param name="rsp">返回结果</param>
        void Run(in Request req, out SmartMatchResponse rsp);

        /// <summary>
        /// 模块推理
        /// </summary>
        /// <param name="reqs">请求数据</param>
        /// <param name="rsps">返回结果</param>
        void Run(in IEnumerable<Request> reqs, out IEnumerable<SmartMatchResponse> rsps);
    }
}
