/*
 * Parameters for the USOCV module, built like the SOCV ones but with anomaly-based verification
 * settings per key and a default set.
 */
using System.Collections.Generic;
using RalsaNo.ViMo.Core.Serialization;

namespace RalsaNo.ViMo
{
    #region Module params
    //Module parameters
    public class USVerificationParams
    {
        public AreaBindType AreaBindType { get; set; }
        /// <summary>
        /// Starts true, while AbnormalThreshold has no initializer and is 0.
        /// </summary>
        public bool BypassHeatmapResizeAndPadding { get; set; } = true;
        /// <summary>
        /// AbnormalTopK starts at 64 when not set.
        /// </summary>
        public int AbnormalTopK { get; set; } = 64;
        public float AbnormalThreshold { get; set; }
        public List<CoefficientPolygon> CoefficientPolygons { get; set; } = new();
    };
 
    public class USOCVParams : IModuleParams
    {
        /// <summary>
        /// Marks these parameters as belonging to ModuleType.USOCV.
        /// </summary>
        internal const ModuleType type = ModuleType.USOCV;
        public RoiParams Roi { get; set; } = new();
        public CharacterRecognitionParams CharacterRecognitionParams { get; set; } = new();
        [ValuePropertyName("usverification_params")]
        public Dictionary<string, USVerificationParams> USVerificationParams { get; set; } = new();
        [ValuePropertyName("default_usverification_params")]
        public USVerificationParams DefaultUSVerificationParams { get; set; } = new();
    };
    #endregion
}
