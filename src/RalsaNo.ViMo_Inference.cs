/*
 * Declares two data types that are passed across the native interface. LoggerConfig is the minimum
 * log level plus a log file path, and Utils.LoggerConfig reads and writes it. RegionMaskInfo is
 * the element type of the lists that Utils builds from a Response. Each one carries a label, an
 * axis-aligned rectangle, a rotated rectangle and a mask Mat.
 */
using System.Security;
using OpenCvSharp;

using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;
using RalsaNo.ViMo.Core.Serialization;

namespace RalsaNo.ViMo
{
    /// <summary>
    ///   日志配置
    /// </summary>
    public struct LoggerConfig
    {
        /// <summary>
        ///   需要记录的最低日志级别
        /// </summary>
        public LogLevel Level { get; set; }

        /// <summary>
        ///   文件名
        /// </summary>
        public string FilePath { get; set; }
    }

    /// <summary>
    ///   区域通用模型所需的区域及其mask，用于区分ROI推理的来源
    /// </summary>
    public struct RegionMaskInfo
    {
        private string _label;
        private Rect _roi;
        private RotatedRect _rotatedRoi;
        private Mat _roiMask;

        /// <summary>
        /// default(RegionMaskInfo) skips this constructor and leaves Label and RoiMask null. Rect
        /// and RotatedRect are structs, so they start zero-filled either way.
        /// </summary>
        public RegionMaskInfo()
        {
            _label = string.Empty;
            _roi = new Rect();
            _rotatedRoi = new RotatedRect();
            // Mat is a reference type, so copying a RegionMaskInfo shares the same mask object
            // between copies.
            _roiMask = new Mat();
        }

        /// <summary>
        ///   区域的标签
        /// </summary>
        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        /// <summary>
        ///   区域的矩形框
        /// </summary>
        public Rect Roi
        {
            get { return _roi; }
            set { _roi = value; }
        }

        /// <summary>
        ///   区域的旋转矩形框
        /// </summary>
        public RotatedRect RotatedRoi
        {
            get { return _rotatedRoi; }
            set { _rotatedRoi = value; }
        }

        /// <summary>
        ///   区域的mask
        /// </summary>
        [MatDeepCopy]
        public Mat RoiMask
        {
            get { return _roiMask; }
            set { _roiMask = value; }
        }
    }
}
