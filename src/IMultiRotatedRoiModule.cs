using System;
using System.Collections;
using System.Collections.Generic;
using CSIntPtr = System.IntPtr;

namespace RalsaNo.ViMo
{
    /// <summary>
    /// 多旋转矩形区域检测模块 接口
    /// </summary>
    public interface IMultiRotatedRoiModule : IModule, IDisposable
    {
        /// <summary>
        /// 多旋转矩形区域检测模块参数
        /// </summary>
        MultiRotatedRoiParams Params { get; set; }
        
        /// <summary>
        /// 模块推理
        /// </summary>
        /// <param name="req">请求数据</param>
        /// <param name="rsp">返回结果</param>
        void Run(in Request req, out MultiRotatedRoiResponse rsp);

        /// <summary>
        /// 模块推理
        /// </summary>
        /// <param name="reqs">请求数据</param>
        /// <param name="rsps">返回结果</param>
        void Run(in IEnumerable<Request> reqs, out IEnumerable<MultiRotatedRoiResponse> rsps);
    }
}
