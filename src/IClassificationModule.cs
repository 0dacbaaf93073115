using System;
using System.Collections;
using System.Collections.Generic;
using CSIntPtr = System.IntPtr;

namespace RalsaNo.ViMo
{
    /// <summary>
    /// 分类模块接口
    /// </summary>
    public interface IClassificationModule : IModule, IDisposable
    {
        /// <summary>
        /// 分类模块参数
        /// </summary>
        ClassificationParams Params { get; set; }

        /// <summary>
        /// 模块推理
        /// </summary>
        /// <param name="req">请求数据</param>
        /// <param name="rsp">返回结果</param>
        void Run(in Request req, out ClassificationResponse rsp);

        /// <summary>
        /// 模块推理
        /// </summary>
        /// <param name="reqs">请求数据</param>
        /// <param name="rsps">返回结果</param>
        void Run(in IEnumerable<Request> reqs, out IEnumerable<ClassificationResponse> rsps);
    }
}
