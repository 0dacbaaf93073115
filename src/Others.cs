/*
 * Defines parameter sets for the MultiRoi, UAD, DetRotation and MultiRotatedRoi modules, plus the
 * box and polygon structs they hold. As in the other params structs, each IModuleParams struct has
 * an internal ModuleType constant, properties with readonly getters over private fields, and a
 * parameterless constructor that supplies non-null lists and starting values. MultiRoiParams and
 * MultiRotatedRoiParams each hold a list of box structs, so a list entry must be read, changed and
 * written back. UADParams holds CoefficientPolygon entries, each pairing a polygon with a float
 * coefficient that defaults to 1.
 */
using System;
using System.Collections.Generic;
using OpenCvSharp;
using RalsaNo.ViMo.Core;
using RalsaNo.ViMo.Core.Serialization;

namespace RalsaNo.ViMo
{

    /// <summary>
    /// A corner-based box. With its defaults, type Ratio, X and Y at 0 and width and height at 1,
    /// it describes the same rectangle as MultiRotatedRoiBox's defaults: a centre of 0 + 1/2 = 0.5
    /// on each axis.
    /// </summary>
    public struct MultiRoiBox
    {
        private MultiRoiType type;
        private float x;
        private float y;
        private float width;
        private float height;

        /// <summary>
        /// Runs for new MultiRoiBox(), but default(MultiRoiBox) leaves width and height at 0
        /// instead of 1.
        /// </summary>
        public MultiRoiBox() {
            type = MultiRoiType.Ratio;
            x = 0f;
            y = 0f;
            width = 1f;
            height = 1f;
        }

        /// <summary>
        /// ROI类型. 
        /// </summary>
        public MultiRoiType Type {
             readonly get => type;
             set => type = value;
        }

        /// <summary>
        /// 矩形左上角x坐标. 
        /// </summary>
        public float X {
             readonly get => x;
             set => x = value;
        }

        /// <summary>
        /// 矩形左上角y坐标. 
        /// </summary>
        public float Y {
             readonly get => y;
             set => y = value;
        }

        /// <summary>
        /// 矩形的宽. 
        /// </summary>
        public float Width {
             readonly get => width;
             set => width = value;
        }

        /// <summary>
        /// 矩形的高. 
        /// </summary>
        public float Height {
             readonly get => height;
             set => height = value;
        }
    }

    public struct MultiRoiParams : IModuleParams
    {
        /// <summary>
        /// An internal constant marking these parameters as the MultiRoi module.
        /// </summary>
        internal const ModuleType type = ModuleType.MultiRoi;

        /// <summary>
        /// Starts empty. Because MultiRoiBox is a struct, Boxes[i].X = v does not compile; copy the
        /// entry out, change it, and assign it back.
        /// </summary>
        private List<MultiRoiBox> boxes;

        /// <summary>
        /// roi信息列表. 
        /// </summary>
        public List<MultiRoiBox> Boxes {
             readonly get => boxes;
             set => boxes = value;
        }

        public MultiRoiParams() {
            boxes = new List<MultiRoiBox>();
        }
    }

    /// <summary>
    /// Pairs a polygon with a float coefficient. Nothing here enforces the 0 to 1 range that the
    /// UADParams comment gives.
    /// </summary>
    public struct CoefficientPolygon
    {
        private List<Point2f> polygon;
        private float coefficient;

        /// <summary>
        /// 多边形数据
        /// </summary>
        public List<Point2f> Polygon {
             readonly get => polygon;
             set => polygon = value;
        }

        /// <summary>
        /// 系数
        /// </summary>
        public float Coefficient {
             readonly get => coefficient;
             set => coefficient = value;
        }

        public CoefficientPolygon() {
            polygon = new List<Point2f>();
            // Starts at 1f, while default(CoefficientPolygon) would give 0 and a null polygon.
            coefficient = 1f;
        }
    }

    public struct UADParams : IModuleParams
    {
        /// <summary>
        /// An internal constant marking these parameters as the UAD module.
        /// </summary>
        internal const ModuleType type = ModuleType.UAD;

        private RoiParams roi;
        /// <summary>
        /// Starts at 0f; the per-pixel threshold below starts at 1f instead.
        /// </summary>
        private float abnormalThreshold;
        /// <summary>
        /// Starts at 64 in the constructor; no lower bound is checked here.
        /// </summary>
        private int abnormalTopK;
        /// <summary>
        /// Starts false; the name and the property's own comment describe the flag in opposite
        /// senses, so go by how the consuming code reads it.
        /// </summary>
        private bool bypassHeatmapResizeAndPadding;
        private MaskOperation maskOperation;
        /// <summary>
        /// Starts empty; entries are structs, so change one by copying it out and writing it back.
        /// </summary>
        private List<CoefficientPolygon> coefficientPolygons;
        private AreaBindType areaBindType;
        /// <summary>
        /// Starts true, while withAbnormalRegion starts false.
        /// </summary>
        private bool withHeatmap;
        private bool withAbnormalRegion;
        private float pixelAbnormalThreshold;
        /// <summary>
        /// Starts at 0; values are stored as given.
        /// </summary>
        private int areaThreshold;

        /// <summary>
        /// 推理ROI信息
        /// </summary>
        public RoiParams Roi {
             readonly get => roi;
             set => roi = value;
        }

        /// <summary>
        /// 图片的最终正常异常评分阈值, 大于该阈值，则被认为是异常. 
        /// </summary>
        public float AbnormalThreshold {
             readonly get => abnormalThreshold;
             set => abnormalThreshold = value;
        }

        /// <summary>
        /// 取热力图中前k大的像素，用于计算热力图的异常程度
        /// </summary>
        public int AbnormalTopK {
             readonly get => abnormalTopK;
             set => abnormalTopK = value;
        }

        /// <summary>
        /// 是否启用 resize 和 padding
        /// </summary>
        public bool BypassHeatmapResizeAndPadding {
             readonly get => bypassHeatmapResizeAndPadding;
             set => bypassHeatmapResizeAndPadding = value;
        }
        
        /// <summary>
        /// 掩码
        /// </summary>
        public MaskOperation MaskOperation {
             readonly get => maskOperation;
             set => maskOperation = value;
        }

        /// <summary>
        /// 系数多级区域, 系数在0-1的范围内
        /// </summary>
        public List<CoefficientPolygon> CoefficientPolygons {
             readonly get => coefficientPolygons;
             set => coefficientPolygons = value;
        }

        /// <summary>
        /// 区域绑定类型, 指定区域阈值作用的图像对象类型
        /// </summary>
        public AreaBindType AreaBindType {
             readonly get => areaBindType;
             set => areaBindType = value;
        }

        /// <summary>
        /// 是否绘制热力图
        /// </summary>
        public bool WithHeatmap {
             readonly get => withHeatmap;
             set => withHeatmap = value;
        }

        /// <summary>
        /// 是否返回异常区域
        /// </summary>
        public bool WithAbnormalRegion {
             readonly get => withAbnormalRegion;
             set => withAbnormalRegion = value;
        }

        /// <summary>
        /// 异常判定阈值
        /// </summary>
        public float PixelAbnormalThreshold {
             readonly get => pixelAbnormalThreshold;
             set => pixelAbnormalThreshold = value;
        }

        /// <summary>
        /// 区域面积阈值，连通域超过该阈值才会被保留
        /// </summary>
        public int AreaThreshold {
             readonly get => areaThreshold;
             set => areaThreshold = value;
        }

        /// <summary>
        /// Sets every field explicitly, including the non-zero defaults: top-k 64, pixel threshold
        /// 1 and heatmap on.
        /// </summary>
        public UADParams() {
            roi = new RoiParams();
            abnormalThreshold = 0f;
            abnormalTopK = 64;
            bypassHeatmapResizeAndPadding = false;
            maskOperation = MaskOperation.None;
            coefficientPolygons = new List<CoefficientPolygon>();
            areaBindType = AreaBindType.Origin;
            withHeatmap = true;
            withAbnormalRegion = false;
            pixelAbnormalThreshold = 1f;
            areaThreshold = 0;
        }
    }

    /// <summary>
    /// The same score-threshold, IoU and ROI fields as OcrParams, with no output order and an added
    /// class-agnostic NMS switch.
    /// </summary>
    public struct DetRotationParams : IModuleParams
    {
        internal const ModuleType type = ModuleType.DetRotation;

        /// <summary>
        /// Per-key float thresholds that start empty.
        /// </summary>
        private Dictionary<string, float> scoreThresholds;

        /// <summary>
        /// 阈值, 元组第一个元素预留. 
        /// </summary>
        public Dictionary<string, float> ScoreThresholds
        {
            readonly get => scoreThresholds;
            set => scoreThresholds = value;
        }

        /// <summary>
        /// Starts at 0; the property carries the explicit name iou_threshold through
        /// ValuePropertyName.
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

        private RoiParams roi;
        /// <summary>
        /// ROI信息
        /// </summary>
        public RoiParams Roi {
            readonly get => roi;
            set => roi = value;
        }

        /// <summary>
        /// Starts false, so by default NMS is not class-agnostic.
        /// </summary>
        private bool nmsClassAgnostic;

        /// <summary>
        /// 是否跨类别NMS参数, 勾选则为跨类别NMS, 不勾选则不进行跨类别NMS
        /// </summary>
        public bool NmsClassAgnostic {
             readonly get => nmsClassAgnostic;
             set => nmsClassAgnostic = value;
        }

        public DetRotationParams() {
            scoreThresholds = new Dictionary<string, float>();
            ioUThreshold = 0f;
            roi = new RoiParams();
            nmsClassAgnostic = false;
        }
    }

    /// <summary>
    /// A rotated ROI given by its center rather than a corner. It defaults to the whole image,
    /// centered in the image in Ratio units and not rotated.
    /// </summary>
    public struct MultiRotatedRoiBox
    {
        private MultiRoiType type;
        private float centerX;
        private float centerY;
        private float width;
        private float height;
        /// <summary>
        /// Stored as a raw float; no unit conversion or wrapping is done here.
        /// </summary>
        private float angle;

        /// <summary>
        /// default(MultiRotatedRoiBox) skips this constructor and leaves the centre at 0,0 and the
        /// size at 0.
        /// </summary>
        public MultiRotatedRoiBox() {
            type = MultiRoiType.Ratio;
            centerX = 0.5f;
            centerY = 0.5f;
            width = 1f;
            height = 1f;
            angle = 0f;
        }

        /// <summary>
        /// ROI类型. 
        /// </summary>
        public MultiRoiType Type {
             readonly get => type;
             set => type = value;
        }

        /// <summary>
        /// 矩形中心点横坐标
        /// </summary>
        [ValuePropertyName("center_x")]
        public float CenterX {
             readonly get => centerX;
             set => centerX = value;
        }

        /// <summary>
        /// 矩形中心点纵坐标
        /// </summary>
        [ValuePropertyName("center_y")]
        public float CenterY {
             readonly get => centerY;
             set => centerY = value;
        }

        /// <summary>
        /// 矩形的长. 
        /// </summary>
        public float Width {
             readonly get => width;
             set => width = value;
        }

        /// <summary>
        /// 矩形的高. 
        /// </summary>
        public float Height {
             readonly get => height;
             set => height = value;
        }

        /// <summary>
        /// 矩形逆时针旋转指定角度得到目标矩形区域
        /// </summary>
        public float Angle {
             readonly get => angle;
             set => angle = value;
        }
    }

    public struct MultiRotatedRoiParams : IModuleParams
    {
        /// <summary>
        /// An internal constant marking these parameters as the MultiRotatedRoi module.
        /// </summary>
        internal const ModuleType type = ModuleType.MultiRotatedRoi;

        /// <summary>
        /// Starts empty; entries are structs, so edit one by copying it out and assigning it back.
        /// </summary>
        private List<MultiRotatedRoiBox> boxes;

        /// <summary>
        /// roi信息列表. 
        /// </summary>
        public List<MultiRotatedRoiBox> Boxes {
             readonly get => boxes;
             set => boxes = value;
        }

        public MultiRotatedRoiParams() {
            boxes = new List<MultiRotatedRoiBox>();
        }
    }
}
