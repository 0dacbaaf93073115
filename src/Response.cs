/*
 * Result types returned per module kind: the base Response carries the ModuleType and the Roi and
 * RotatedRoi the result refers to, and each subclass adds its own payload, such as labels, boxes,
 * text blocks, segmentation regions, anomaly maps, matches or character checks. Item types are
 * small structs or classes whose collections default to empty lists. Mat members carry
 * MatDeepCopy, and some collections carry ValuePropertyName for the serialized key.
 */
using OpenCvSharp;
using RalsaNo.ViMo.Core.Serialization;
using System;
using System.Collections.Generic;

namespace RalsaNo.ViMo
{
    /// <summary>
    /// The base class holds only the fields common to every result, and callers read the payload by
    /// casting to the subclass that matches Type.
    /// </summary>
    public class Response
    {
        public ModuleType Type { get; set; }
        public Rect Roi { get; set; }
        public RotatedRect RotatedRoi { get; set; }

    };

    //分类结果
    public struct ClassLabel
    {
        /// <summary>
        /// With this explicit parameterless constructor, new ClassLabel() runs the property
        /// initializers, but default(ClassLabel) or an uninitialised array slot skips them and
        /// leaves Label null.
        /// </summary>
        public ClassLabel() { }
        /// <summary>
        /// A readonly get can be called on a readonly instance without C# first making a defensive
        /// copy of the struct.
        /// </summary>
        public int Id { readonly get; set; } = 0;
        public string Label { readonly get; set; } = string.Empty;
        public float Score { readonly get; set; } = 0.0f;
    };

    public class ClassificationResponse : Response
    {
        /// <summary>
        /// The property is typed IEnumerable, so a caller may assign any sequence, and a lazy one
        /// is evaluated again on each enumeration.
        /// </summary>
        public IEnumerable<ClassLabel> Labels { get; set; } = new List<ClassLabel>();
    };

    //检测框结果
    public struct DetBox
    {
        public DetBox() { }
        public int Id { readonly get; set; } = 0;
        public string Label { readonly get; set; } = string.Empty;
        public float Score { readonly get; set; } = 0.0f;
        /// <summary>
        /// The code fixes no point count, so the box is read as a polygon of however many corners
        /// are stored.
        /// </summary>
        public IEnumerable<Point2f> BoundingBox { readonly get; set; } = new List<Point2f>();
    };

    public class DetectionResponse : Response
    {
        public IEnumerable<DetBox> Boxes { get; set; } = new List<DetBox>();

    };

    //旋转矩形检测框结果
    public struct RotatedDetBox
    {
        public RotatedDetBox() { }
        public int Id { readonly get; set; } = 0;
        public string Label { readonly get; set; } = string.Empty;
        public float Score { readonly get; set; } = 0.0f;
        /// <summary>
        /// Angle is stored on its own next to Polys, and both start at zero or empty.
        /// </summary>
        public float Angle { readonly get; set; } = 0.0f;
        public IEnumerable<Point2f> Polys { readonly get; set; } = new List<Point2f>();
    };
    // 生成旋转矩形检测框
    public class DetRotationResponse : Response
    {
        public IEnumerable<RotatedDetBox> Boxes { get; set; } = new List<RotatedDetBox>();
    };

    //文本检测-识别返回结果

    public struct TextBlock
    {
        public TextBlock() { }
        public int Id { readonly get; set; } = 0;
        public string Label { readonly get; set; } = string.Empty;          //  HELLO
        public string Comment { readonly get; set; } = string.Empty;       //   hand
        public float Score { readonly get; set; } = 0.0f;                        //   0.87
        public IEnumerable<Point2f> Polygon { readonly get; set; } = new List<Point2f> { };
        /// <summary>
        /// A block built with new TextBlock() starts as Forward, but default(TextBlock) holds the
        /// enum's zero value instead.
        /// </summary>
        public TextDirection Direction { readonly get; set; } = TextDirection.Forward;
    };

    public class OcrResponse : Response
    {
        public IEnumerable<TextBlock> Blocks { get; set; } = new List<TextBlock>();
    };

    //分割结果
    public class SegRegionInfo
    {
        public int Id { get; set; } = 0;

        public string Label { get; set; } = string.Empty;
        public int Area { get; set; } = 0;

        public float LongSide { get; set; } = 0;
        public float ShortSide { get; set; } = 0;

        public Rect BoundingRect { get; set; }
        public RotatedRect MinAreaRect { get; set; }
        public IEnumerable<Point2f> OuterContour { get; set; } = new List<Point2f>();
        /// <summary>
        /// A List&lt;List&lt;Point2f&gt;&gt; can be stored here because IEnumerable&lt;T&gt; is
        /// covariant, so it is read as IEnumerable&lt;IEnumerable&lt;Point2f&gt;&gt;.
        /// </summary>
        public IEnumerable<IEnumerable<Point2f>> InnerContours { get; set; } = new List<List<Point2f>>();

        //增加功能
        public float GrayMean { get; set; } = 0;
        /// <summary>
        /// GrayVariance and GrayRange start at zero until the producer fills them in.
        /// </summary>
        public float GrayVariance { get; set; } = 0;
        public int GrayRange { get; set; } = 0;

        //神经元网络输出结果
        public float MeanScore { get; set; } = 0;
    };

    public class SegmentationResponse : Response
    {
        [MatDeepCopy]
        public Mat Mask { get; set; } = new();
        //ModelLabelMap，模型label ID和模型label的映射表
        public IDictionary<string, int> LabelMap { get; set; } = new Dictionary<string, int>();
        [MatDeepCopy]
        public Mat ScoreMap { get; set; } = new();
        /// <summary>
        /// Each SegRegionInfo describes one region, and its Label is a name that LabelMap can turn
        /// into an ID.
        /// </summary>
        public IEnumerable<SegRegionInfo> RegionInfos { get; set; } = new List<SegRegionInfo>();

    };

    //多ROI返回结果
    public class MultiRoiResponse : Response
    {
        public IEnumerable<Rect> Rois { get; set; } = new List<Rect>();
    };

    public class MultiRotatedRoiResponse : Response
    {
        public IEnumerable<RotatedRect> Rois { get; set; } = new List<RotatedRect>();
    };
    //UAD返回结果

    public class AbnormalRegion
    {
        /// <summary>
        /// Same geometry fields as SegRegionInfo, with no label, gray statistics or score.
        /// </summary>
        public Rect BoundingRect { get; set; }
        public RotatedRect MinAreaRect { get; set; }
        public int Area { get; set; } = 0;
        public IEnumerable<Point2f> OuterContour { get; set; } = new List<Point2f>();
        public IEnumerable<IEnumerable<Point2f>> InnerContours { get; set; } = new List<List<Point2f>>();
    };

    public class UADResponse : Response
    {
        /// <summary>
        /// No initializer, so the score is 0 until it is set.
        /// </summary>
        public float AnomalyScore { get; set; }
        public string Label { get; set; } = string.Empty;
        [MatDeepCopy]
        public Mat Heatmap { get; set; } = new();
        public IEnumerable<AbnormalRegion> AbnormalRegions { get; set; } = new List<AbnormalRegion>();
    };


    //匹配结果
    public struct MatchResult
    {
        public MatchResult() { }
        public int Id { readonly get; set; } = 0;

        public float Score { readonly get; set; } = 0.0f;
        public float ScaleX { readonly get; set; } = 0.0f;
        public float ScaleY { readonly get; set; } = 0.0f;
        public string Label { readonly get; set; } = string.Empty;
        public IEnumerable<Point2f> MatchedFeatures { readonly get; set; } = new List<Point2f>();

        /// <summary>
        /// Unlike the other fields, RotatedRect has no initializer and is all-zero in a new
        /// MatchResult.
        /// </summary>
        public RotatedRect RotatedRect { readonly get; set; }
    };

    public class SmartMatchResponse : Response
    {
        public IEnumerable<MatchResult> Results { get; set; } = new List<MatchResult>();
        //顾名思义，运行状态是否成功。
        public IDictionary<string /*template id*/, SmartMatchRunStatus /*status*/> RunStatus { get; set; } = new Dictionary<string, SmartMatchRunStatus>();
    };

    //字符识别结果
    public class CharacterInfo
    {
        public string Label { get; set; } = string.Empty;
        public float Score { get; set; } = 0;
        //Polygon区分是否切旋
        public IEnumerable<Point2f> Polygon { get; set; } = new List<Point2f>();
    };

    //SOCV返回结果
    public class SOCVInfo
    {
        public int Id { get; set; } = 0;
        public Rect BoundingRect { get; set; }
        public RotatedRect MinAreaRect { get; set; }
        public CharacterInfo CharacterInfo { get; set; } = new();
        /// <summary>
        /// Maps each verification label name to its score for this character.
        /// </summary>
        public IDictionary<string, float> VerificationLabelScores { get; set; } = new Dictionary<string, float>();
    };

    public class SOCVResponse : Response
    {
        /// <summary>
        /// The attribute supplies socv_infos as the serialized key for this collection.
        /// </summary>
        [ValuePropertyName("socv_infos")]
        public IEnumerable<SOCVInfo> SOCVInfos { get; set; } = new List<SOCVInfo>();
    };

    //USOCV返回结果
    public class USOCVInfo
    {
        public int Id { get; set; } = 0;        //    ID
        public float AnomalyScore { get; set; } = 0;
        public Rect BoundingRect { get; set; }
        public RotatedRect MinAreaRect { get; set; }
        public CharacterInfo CharacterInfo { get; set; } = new();
        public string VerificationLabel { get; set; } = string.Empty;
        [MatDeepCopy]
        public Mat Heatmap { get; set; } = new();
    };

    public class USOCVResponse : Response
    {
        /// <summary>
        /// Gives usocv_infos as the serialized key, matching the SOCV naming.
        /// </summary>
        [ValuePropertyName("usocv_infos")]
        public IEnumerable<USOCVInfo> USOCVInfos { get; set; } = new List<USOCVInfo>();
    };

    //ModuleInfo
    public struct ModuleInfo
    {
        public ModuleInfo() { }
        public string Id { readonly get; set; } = string.Empty;
        /// <summary>
        /// ModuleType.None marks an info record that no module has filled in.
        /// </summary>
        public ModuleType Type { readonly get; set; } = ModuleType.None;
        public IEnumerable<string> Features { readonly get; set; } = new List<string>();
        public string ModelVersion { readonly get; set; } = string.Empty;
        /// <summary>
        /// DefaultShifting and DefaultPadding start as a zero Point and a zero Size.
        /// </summary>
        public Point DefaultShifting { readonly get; set; } = new();
        public Size DefaultPadding { readonly get; set; } = new();
        public string Name { readonly get; set; } = string.Empty;
    };
}
