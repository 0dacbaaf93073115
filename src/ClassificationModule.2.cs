/*
 * Holds the settings for a classification module: per-label score thresholds plus a RoiParams that
 * describes the region of interest. RoiParams is a class, so copying a ClassificationParams struct
 * makes both copies share one RoiParams and one threshold dictionary.
 */
using System;
using System.Collections.Generic;

using OpenCvSharp;

using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;


namespace RalsaNo.ViMo
{
    public class RoiParams
    {
        /// <summary>
        /// With these defaults the region is in Ratio mode, with a move ratio of (0, 0) and a size
        /// ratio of (1, 1); the pixel Move and Size start at zero.
        /// </summary>
        public RoiType Type { get; set; } = RoiType.Ratio;
        public Point Move { get; set; } = new Point(0, 0);
        public Size Size { get; set; } = new Size(0, 0);
        public Point2f MoveRatio { get; set; } = new Point2f(0, 0);
        public Point2f SizeRatio { get; set; } = new Point2f(1, 1);
        public float Angle { get; set; }
        public RotateType RotateType { get; set; } = RotateType.Auto;
    }

    public struct ClassificationParams :IModuleParams
    {
        /// <summary>
        /// A const is static, so this tag is not stored in each struct value.
        /// </summary>
        internal const ModuleType type = ModuleType.Classification;
        private Dictionary<string, float> _scoreThresholds;
        private RoiParams _roi;

        /// <summary>
        /// Only an explicit new ClassificationParams() runs this; default(ClassificationParams) and
        /// array elements leave both fields null.
        /// </summary>
        public ClassificationParams()
        {
            _scoreThresholds = new Dictionary<string, float>();
            _roi = new RoiParams();
        }
        public Dictionary<string, float> ScoreThresholds { 
            get { return _scoreThresholds; } 
            set { _scoreThresholds = value; }
        }
        
        public RoiParams Roi {
            get { return _roi; } 
            set { _roi = value; }
        }
    };
}
