using System;
using System.Collections;
using System.Collections.Generic;

namespace RalsaNo.ViMo
{
    /// <summary>
    /// 分割模块接口
    /// </summary>
    public interface ISegmentationModule : IModule, IDisposable
    {
        /// <summary>
        /// 分割模块参数
        /// </summary>
        SegmentationParams Params { get; set; }

        /// <summary>
        /// 模块推理
        /// </summary>
        /// <param name="req">请求数据</param>
        /// <param name="rsp">返回结果</param>
        void Run(in Request req, out SegmentationResponse rsp);

        /// <summary>
        /// 模块推理
        /// </summary>
        /// <param name="reqs">请求数据</param>
        /// <param name="rsps">返回结果</param>
        void Run(in IEnumerable<Request> reqs, out IEnumerable<SegmentationResponse> rsps);
    }
}
