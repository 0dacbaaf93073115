/*
 * Parameters for the SOCV module: the ROI, character recognition settings, and per-key
 * verification score thresholds with a separate default set.
 */
using System.Collections.Generic;
using RalsaNo.ViMo.Core.Serialization;

namespace RalsaNo.ViMo
{
    #region Module params
    public class CharacterRecognitionParams
    {
        /// <summary>
        /// Serialized under iou_threshold, and 0 when unset.
        /// </summary>
        [ValuePropertyName("iou_threshold")]
        public float IoUThreshold { get; set; }
        public OutputOrder Order { get; set; }
        public Dictionary<string, float> ScoreThresholds { get; set; } = new();
    };

    public class SVerificationParams
    {
        public Dictionary<string, float> ScoreThresholds { get; set; } = new();
    };

    //模块参数
    public class SOCVParams : IModuleParams
    {
        /// <summary>
        /// Ties this parameter class to ModuleType.SOCV, and being internal it stays inside this
        /// assembly.
        /// </summary>
        internal const ModuleType type = ModuleType.SOCV;
        public RoiParams Roi { get; set; } = new();
        public CharacterRecognitionParams CharacterRecognitionParams { get; set; } = new();
        [ValuePropertyName("sverification_params")]
        public Dictionary<string, SVerificationParams> SVerificationParams { get; set; } = new();
        [ValuePropertyName("default_sverification_params")]
        public SVerificationParams DefaultSVerificationParams { get; set; } = new();
    };
    #endregion
}
