/*
 * Defines the parameter sets for the Ocr, Segmentation and SequenceOcr modules, plus the
 * per-region filter that segmentation holds in a list. Each module struct implements IModuleParams
 * and carries an internal ModuleType constant that ties it to its module. Every struct is mutable:
 * private fields sit behind properties with readonly getters, and a parameterless constructor
 * fills each collection with an empty instance. Because these are structs, default(T) or a fresh
 * array skips those constructors and leaves the collections null. Copying a struct copies only
 * references, so both copies share the same dictionaries and lists.
 */
using System;
using System.Collections.Generic;
using OpenCvSharp;
using RalsaNo.ViMo.Core;
using RalsaNo.ViMo.Core.Serialization;

namespace RalsaNo.ViMo
{
    /// <summary>
    /// Parameters for the Ocr module: per-key score thresholds, an IoU threshold, an output order
    /// and an ROI, all filled in by the parameterless constructor.
    /// </summary>
    public struct OcrParams : IModuleParams
    {
        /// <summary>
        /// A const is implicitly static, so it adds no per-instance state; being internal, it is
        /// not something callers outside the assembly can read or set.
        /// </summary>
        internal const ModuleType type = ModuleType.Ocr;

        /// <summary>
        /// Keys are strings and values are floats. The constructor starts it empty, so no key has a
        /// threshold until a caller adds one.
        /// </summary>
        private Dictionary<string, float> scoreThresholds;

        /// <summary>
        /// 阈值, 元组第一个元素预留. 
        /// </summary>
        public Dictionary<string, float> ScoreThresholds
        {
            // A readonly getter can be called on a readonly instance, such as an in parameter or
            // readonly field, without a defensive copy. It returns the dictionary itself, so
            // callers can add or change entries even through a copy of the struct.
            readonly get => scoreThresholds;
            set => scoreThresholds = value;
        }

        /// <summary>
        /// Starts at 0. The property below is paired through ValuePropertyName with the explicit
        /// name iou_threshold, rather than relying on its C# name.
        /// </summary>
        private float ioUThreshold;

        /// <summary>
        /// 框交并比阈值, 交并比大于阈值则抑制掉面积较小的检测框. 
        /// </summary>
        [ValuePropertyName("iou_threshold")]
        public float IoUThreshold
        {
            readonly get => ioUThreshold;
            set => ioUThreshold = value;
        }

        /// <summary>
        /// Defaults to OutputOrder.Default; any other value is stored as given with no check here.
        /// </summary>
        private OutputOrder order;

        /// <summary>
        /// 按照检测框中点x坐标排序
        /// </summary>
        public OutputOrder Order
        {
             readonly get => order;
             set => order = value;
        }

        /// <summary>
        /// A struct-level RoiParams value built by its own constructor in OcrParams().
        /// </summary>
        private RoiParams roi;

        /// <summary>
        /// roi信息
        /// </summary>
        public RoiParams Roi
        {
            readonly get => roi;
            set => roi = value;
        }

        /// <summary>
        /// A parameterless struct constructor runs for new OcrParams() but not for
        /// default(OcrParams). Code that receives a default value must not assume ScoreThresholds
        /// or Roi has been set.
        /// </summary>
        public OcrParams()
        {
            scoreThresholds = new Dictionary<string, float>();
            ioUThreshold = 0f;
            order = OutputOrder.Default;
            roi = new RoiParams();
        }
    }

    /// <summary>
    /// 分割区域的参数
    /// </summary>
    public struct SegmentationRegionParams
    {
        /// <summary>
        /// Defaults to string.Empty rather than null, so reading Name on a constructed instance
        /// never yields null.
        /// </summary>
        private string name;
        /// <summary>
        /// Vertices as OpenCvSharp Point2f values; the list starts empty, and nothing here checks
        /// the vertex count or order.
        /// </summary>
        private List<Point2f> polygon;
        /// <summary>
        /// These ten threshold dictionaries share names and types with the ten in
        /// SegmentationParams, so each filter area carries its own set. Each is keyed by string,
        /// and values are stored as given; nothing here orders or validates the two items of a
        /// Tuple.
        /// </summary>
        private Dictionary<string, int> areaThresholds;
        private Dictionary<string, int> widthThresholds;
        private Dictionary<string, int> heightThresholds;
        private Dictionary<string, Tuple<float, float>> grayMeanThresholds;
        private Dictionary<string, Tuple<float, float>> grayVarianceThresholds;
        /// <summary>
        /// An int per key; no oddness or positivity check is made here.
        /// </summary>
        private Dictionary<string, int> grayVarianceDilateKernelSize;
        private Dictionary<string, Tuple<int, int>> grayRangeThresholds;
        private Dictionary<string, float> longSideThresholds;
        private Dictionary<string, float> shortSideThresholds;
        private Dictionary<string, float> meanScoreThresholds;

        /// <summary>
        /// Gives every collection a fresh, empty instance, so two values built this way never share
        /// a dictionary or list until one is copied or assigned.
        /// </summary>
        public SegmentationRegionParams()
        {
            name = string.Empty;
            polygon = new List<Point2f>();
            areaThresholds = new Dictionary<string, int>();
            widthThresholds = new Dictionary<string, int>();
            heightThresholds = new Dictionary<string, int>();
            grayMeanThresholds = new Dictionary<string, Tuple<float, float>>();
            grayVarianceThresholds = new Dictionary<string, Tuple<float, float>>();
            grayVarianceDilateKernelSize = new Dictionary<string, int>();
            grayRangeThresholds = new Dictionary<string, Tuple<int, int>>();
            longSideThresholds = new Dictionary<string, float>();
            shortSideThresholds = new Dictionary<string, float>();
            meanScoreThresholds = new Dictionary<string, float>();
        }

        /// <summary>
        /// 区域名
        /// </summary>
        public string Name {
             readonly get => name;
             set => name = value;
        }

        /// <summary>
        /// 四边形区域（多边形格式）
        /// </summary>
        public List<Point2f> Polygon {
             readonly get => polygon;
             set => polygon = value;
        }

        /// <summary>
        /// 区域内轮廓面积的阈值, 该值作为key, tuple的元素分别为分类器实例名和阈值, 一般情况下, tuple第二个值大于第一个值. 一般情况下面积较大的区域内只有1个最大的轮廓.
        /// </summary>
        public Dictionary<string, int> AreaThresholds
        {
             readonly get => areaThresholds;
             set => areaThresholds = value;
        }

        /// <summary>
        /// 区域内OR矩形宽的阈值, 该值作为key, tuple的元素分别为分类器实例名和阈值, 一般情况下, tuple第二个值大于第一个值. 一般情况下面积较大的区域内只有1个最大的轮廓.
        /// </summary>
        public Dictionary<string, int> WidthThresholds {
             readonly get => widthThresholds;
             set => widthThresholds = value;
        }

        /// <summary>
        /// 区域内OR矩形高的阈值, 该值作为key, tuple的元素分别为分类器实例名和阈值, 一般情况下, tuple第二个值大于第一个值. 一般情况下面积较大的区域内只有1个最大的轮廓.
        /// </summary>
        public Dictionary<string, int> HeightThresholds {
             readonly get => heightThresholds;
             set => heightThresholds = value;
        }

        /// <summary>
        /// 区域内灰度均值阈值, 区域内某个像素，如果其像素值落在该范围内，则该像素点最终会被用于统计灰度均值，若不落在该范围内，则该像素点会被舍弃
        /// </summary>
        public Dictionary<string, Tuple<float, float>> GrayMeanThresholds {
             readonly get => grayMeanThresholds;
             set => grayMeanThresholds = value;
        }

        /// <summary>
        /// 区域内灰度方差阈值
        /// </summary>
        public Dictionary<string, Tuple<float, float>> GrayVarianceThresholds {
             readonly get => grayVarianceThresholds;
             set => grayVarianceThresholds = value;
        }

        /// <summary>
        /// 区域内灰度方差膨胀核大小
        /// </summary>
        public Dictionary<string, int> GrayVarianceDilateKernelSize {
             readonly get => grayVarianceDilateKernelSize;
             set => grayVarianceDilateKernelSize = value;
        }

        /// <summary>
        /// 区域内像素范围阈值
        /// </summary>
        public Dictionary<string, Tuple<int, int>> GrayRangeThresholds {
             readonly get => grayRangeThresholds;
             set => grayRangeThresholds = value;
        }

        /// <summary>
        /// 区域内外接矩形长边的阈值
        /// </summary>
        public Dictionary<string, float> LongSideThresholds {
             readonly get => longSideThresholds;
             set => longSideThresholds = value;
        }

        /// <summary>
        /// 区域内外接矩形短边的阈值
        /// </summary>
        public Dictionary<string, float> ShortSideThresholds {
             readonly get => shortSideThresholds;
             set => shortSideThresholds = value;
        }

        /// <summary>
        /// 滤除区域内平均分数
        /// </summary>
        public Dictionary<string, float> MeanScoreThresholds {
             readonly get => meanScoreThresholds;
             set => meanScoreThresholds = value;
        }
    }

    /// <summary>
    /// 分割算法参数
    /// </summary>
    public struct SegmentationParams : IModuleParams
    {
        /// <summary>
        /// An internal constant identifying the module; like the other params structs, it is not a
        /// settable property.
        /// </summary>
        internal const ModuleType type = ModuleType.Segmentation;

        /// <summary>
        /// The ten threshold dictionaries here match the ten in SegmentationRegionParams in name
        /// and type; these sit at the top level, while each FilterAreas entry holds its own set.
        /// </summary>
        private Dictionary<string, int> areaThresholds;
        private Dictionary<string, int> widthThresholds;
        private Dictionary<string, int> heightThresholds;
        /// <summary>
        /// The inference ROI, created by RoiParams' own constructor.
        /// </summary>
        private RoiParams roi;
        /// <summary>
        /// Each inner list is one polygon of Point2f vertices; the outer list starts empty, meaning
        /// no areas are disabled.
        /// </summary>
        private List<List<Point2f>> disableAreas;
        /// <summary>
        /// SegmentationRegionParams is a struct, so FilterAreas[i] returns a copy. Assigning a
        /// property on it directly does not compile, so read the entry, change it and store it
        /// back. Changing a dictionary's contents through the copy does reach the stored entry,
        /// since both copies share that dictionary.
        /// </summary>
        private List<SegmentationRegionParams> filterAreas;
        private Dictionary<string, Tuple<float, float>> grayMeanThresholds;
        private Dictionary<string, Tuple<float, float>> grayVarianceThresholds;
        private Dictionary<string, int> grayVarianceDilateKernelSize;
        private Dictionary<string, Tuple<int, int>> grayRangeThresholds;
        private Dictionary<string, float> longSideThresholds;
        private Dictionary<string, float> shortSideThresholds;
        private Dictionary<string, float> meanScoreThresholds;
        /// <summary>
        /// Off by default.
        /// </summary>
        private bool withScoreMap;
        /// <summary>
        /// Starts as AreaBindType.Origin, and maskOperation starts as MaskOperation.None.
        /// </summary>
        private AreaBindType areaBindType;
        private MaskOperation maskOperation;
        /// <summary>
        /// Starts true, unlike withScoreMap and withRegionInfo, which start false.
        /// </summary>
        private bool withMask;
        private bool withRegionInfo;
        /// <summary>
        /// A flags value combined with |. To keep everything except the contours, clear them with
        /// RegionInfoFlag &amp; ~(SegRegionInfoFlag.OuterContour |
        /// SegRegionInfoFlag.InnerContours), which leaves the other five flags.
        /// </summary>
        private SegRegionInfoFlag regionInfoFlag;

        /// <summary>
        /// 区域内轮廓面积的阈值, 该值作为key, tuple的元素分别为分类器实例名和阈值, 一般情况下, tuple第二个值大于第一个值. 一般情况下面积较大的区域内只有1个最大的轮廓.
        /// </summary>
        public Dictionary<string, int> AreaThresholds
        {
             readonly get => areaThresholds;
             set => areaThresholds = value;
        }

        /// <summary>
        /// 区域内OR矩形宽的阈值, 该值作为key, tuple的元素分别为分类器实例名和阈值, 一般情况下, tuple第二个值大于第一个值. 一般情况下面积较大的区域内只有1个最大的轮廓.
        /// </summary>
        public Dictionary<string, int> WidthThresholds {
             readonly get => widthThresholds;
             set => widthThresholds = value;
        }

        /// <summary>
        /// 区域内OR矩形高的阈值, 该值作为key, tuple的元素分别为分类器实例名和阈值, 一般情况下, tuple第二个值大于第一个值. 一般情况下面积较大的区域内只有1个最大的轮廓.
        /// </summary>
        public Dictionary<string, int> HeightThresholds {
             readonly get => heightThresholds;
             set => heightThresholds = value;
        }

        /// <summary>
        /// 推理ROI信息
        /// </summary>
        public RoiParams Roi {
             readonly get => roi;
             set => roi = value;
        }

        /// <summary>
        /// 屏蔽区域信息
        /// </summary>
        public List<List<Point2f>> DisableAreas {
             readonly get => disableAreas;
             set => disableAreas = value;
        }

        /// <summary>
        /// 滤除的区域
        /// </summary>
        public List<SegmentationRegionParams> FilterAreas {
             readonly get => filterAreas;
             set => filterAreas = value;
        }

        /// <summary>
        /// 滤除区域内灰度均值阈值
        /// </summary>
        public Dictionary<string, Tuple<float, float>> GrayMeanThresholds {
             readonly get => grayMeanThresholds;
             set => grayMeanThresholds = value;
        }

        /// <summary>
        /// 滤除区域内灰度方差阈值
        /// </summary>
        public Dictionary<string, Tuple<float, float>> GrayVarianceThresholds {
             readonly get => grayVarianceThresholds;
             set => grayVarianceThresholds = value;
        }

        /// <summary>
        /// 区域内灰度方差膨胀核大小
        /// </summary>
        public Dictionary<string, int> GrayVarianceDilateKernelSize {
             readonly get => grayVarianceDilateKernelSize;
             set => grayVarianceDilateKernelSize = value;
        }

        /// <summary>
        /// 滤除区域内像素范围阈值
        /// </summary>
        public Dictionary<string, Tuple<int, int>> GrayRangeThresholds {
             readonly get => grayRangeThresholds;
             set => grayRangeThresholds = value;
        }

        /// <summary>
        /// 区域内外接矩形长边的阈值
        /// </summary>
        public Dictionary<string, float> LongSideThresholds {
             readonly get => longSideThresholds;
             set => longSideThresholds = value;
        }

        /// <summary>
        /// 区域内外接矩形短边的阈值
        /// </summary>
        public Dictionary<string, float> ShortSideThresholds {
             readonly get => shortSideThresholds;
             set => shortSideThresholds = value;
        }

        /// <summary>
        /// 滤除区域内平均分数
        /// </summary>
        public Dictionary<string, float> MeanScoreThresholds {
             readonly get => meanScoreThresholds;
             set => meanScoreThresholds = value;
        }

        /// <summary>
        /// 是否返回概率图
        /// </summary>
        public bool WithScoreMap {
             readonly get => withScoreMap;
             set => withScoreMap = value;
        }

        /// <summary>
        /// 区域绑定类型, 指定区域阈值作用的图像对象类型
        /// </summary>
        public AreaBindType AreaBindType {
             readonly get => areaBindType;
             set => areaBindType = value;
        }

        /// <summary>
        /// 掩码图生成操作, 掩码图操作应用于以AreaBindType区域绑定的对象图像
        /// </summary>
        public MaskOperation MaskOperation {
             readonly get => maskOperation;
             set => maskOperation = value;
        }

        /// <summary>
        /// 是否返回Mask图
        /// </summary>
        public bool WithMask {
            readonly get => withMask;
            set => withMask = value;
        }

        /// <summary>
        /// 是否返回区域信息
        /// </summary>
        public bool WithRegionInfo {
             readonly get => withRegionInfo;
             set => withRegionInfo = value;
        }

        /// <summary>
        /// 设置是否返回区域信息（其中轮廓数据可能较大），默认为所有信息都返回
        /// </summary>
        public SegRegionInfoFlag RegionInfoFlag {
             readonly get => regionInfoFlag;
             set => regionInfoFlag = value;
        }

        /// <summary>
        /// Fills every collection with an empty instance and sets the boolean and enum fields to
        /// their starting values.
        /// </summary>
        public SegmentationParams()
        {
            areaThresholds = new Dictionary<string, int>();
            widthThresholds = new Dictionary<string, int>();
            heightThresholds = new Dictionary<string, int>();
            roi = new RoiParams();
            disableAreas = new List<List<Point2f>>();
            filterAreas = new List<SegmentationRegionParams>();
            grayMeanThresholds = new Dictionary<string, Tuple<float, float>>();
            grayVarianceThresholds = new Dictionary<string, Tuple<float, float>>();
            grayVarianceDilateKernelSize = new Dictionary<string, int>();
            grayRangeThresholds = new Dictionary<string, Tuple<int, int>>();
            longSideThresholds = new Dictionary<string, float>();
            shortSideThresholds = new Dictionary<string, float>();
            meanScoreThresholds = new Dictionary<string, float>();
            withScoreMap = false;
            areaBindType = AreaBindType.Origin;
            maskOperation = MaskOperation.None;
            withMask = true;
            withRegionInfo = false;
            // The default sets all seven named flags, so region info, when requested, includes
            // area, both side lengths, both rectangles and both contour kinds.
            regionInfoFlag = SegRegionInfoFlag.Area | SegRegionInfoFlag.LongSide | SegRegionInfoFlag.ShortSide
                | SegRegionInfoFlag.BoundingRect | SegRegionInfoFlag.MinAreaRect
                | SegRegionInfoFlag.OuterContour | SegRegionInfoFlag.InnerContours;
        }
    }
    
    /// <summary>
    /// Parameters for the SequenceOcr module: one score threshold, an unclip ratio, a
    /// direction-classification switch and an ROI.
    /// </summary>
    public struct SequenceOcrParams : IModuleParams
    {
        internal const ModuleType type = ModuleType.SequenceOcr;

        /// <summary>
        /// A single float for all candidates, unlike the per-key dictionaries in OcrParams; it
        /// starts at 0.
        /// </summary>
        private float scoreThreshold;

        /// <summary>
        /// 统一的一个阈值, 丢弃低于该得分的备选词, 不建议手动填写. 
        /// </summary>
        public float ScoreThreshold
        {
            readonly get => scoreThreshold;
            set => scoreThreshold = value;
        }
        
        /// <summary>
        /// Starts at 0f, and no range is enforced here.
        /// </summary>
        private float unclipRatio;

        /// <summary>
        /// 框膨胀系数
        /// </summary>
        public float UnclipRatio
        {
            readonly get => unclipRatio;
            set => unclipRatio = value;
        }

        /// <summary>
        /// Starts false; the property only stores it, and it does not check the ROI format itself.
        /// </summary>
        private bool useDirectionCls;

        /// <summary>
        /// 文本框角度预测开关参数, 勾选后使用自带的文本框角度预测功能, ROI设置必须设置为旋转矩形格式
        /// </summary>
        public bool UseDirectionCls { readonly get => useDirectionCls;
             set => useDirectionCls = value;
        }

        private RoiParams roi;

        /// <summary>
        /// roi信息
        /// </summary>
        public RoiParams Roi {
             readonly get => roi;
             set => roi = value;
        }

        /// <summary>
        /// Sets both floats to 0, the switch to false, and builds a fresh RoiParams.
        /// </summary>
        public SequenceOcrParams()
        {
            scoreThreshold = 0f;
            unclipRatio = 0f;
            useDirectionCls = false;
            roi = new RoiParams();
        }
    }
}
