/*
 * Holds the settings for a detection module: per-label score thresholds, an IoU threshold, a
 * RoiParams region and a class-agnostic NMS flag. Copies of this struct share one dictionary and
 * one RoiParams object, because both are reference types.
 */
using System.Collections.Generic;

using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;

namespace RalsaNo.ViMo
{
    public struct DetectionParams : IModuleParams
    {
        internal const ModuleType type = ModuleType.Detection;
        private Dictionary<string, float> _scoreThresholds;
        private float _ioUThreshold;
        private RoiParams _roi;
        private bool _nmsClassAgnostic;

        /// <summary>
        /// Only new DetectionParams() sets these defaults, with IoU 0 and class-agnostic NMS on;
        /// default(DetectionParams) leaves both references null and the flag false.
        /// </summary>
        public DetectionParams()
        {
            _scoreThresholds = new Dictionary<string, float>();
            _ioUThreshold = 0;
            _roi = new RoiParams();
            _nmsClassAgnostic = true;
        }

        public Dictionary<string, float> ScoreThresholds
        {
            get { return _scoreThresholds; }
            set { _scoreThresholds = value; }
        }

        /// <summary>
        /// The attribute gives this property the name iou_threshold in the Core serializer, in
        /// place of its C# name.
        /// </summary>
        [Core.Serialization.ValuePropertyName("iou_threshold")]
        public float IoUThreshold
        {
            get { return _ioUThreshold; }
            set { _ioUThreshold = value; }
        }

        public RoiParams Roi
        {
            get { return _roi; }
            set { _roi = value; }
        }

        public bool NmsClassAgnostic
        {
            get { return _nmsClassAgnostic; }
            set { _nmsClassAgnostic = value; }
        }
    };
}
