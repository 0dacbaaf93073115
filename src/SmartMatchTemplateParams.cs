/*
 * Holds settings for a template match as a plain class with auto-properties and initializers,
 * unlike the IModuleParams structs elsewhere. Copies share one instance, and each new instance
 * gets its own RoiParams.
 */
using OpenCvSharp;

namespace RalsaNo.ViMo
{
    public class SmartMatchTemplateParams
    {
        public GrayMode GrayMode { get; set; }
        public uint PyrLevel { get; set; }
        public double AngleStart { get; set; }
        /// <summary>
        /// With AngleStart left at 0, an extent of 360 spans a full turn.
        /// </summary>
        public double AngleExtent { get; set; } = 360;
        /// <summary>
        /// All six scale bounds start at 1.0, so each minimum equals its maximum and no scale range
        /// is open until a caller widens one.
        /// </summary>
        public double ScaleMin { get; set; } = 1.0;
        public double ScaleMax { get; set; } = 1.0;
        public double ScaleRowMin { get; set; } = 1.0;
        public double ScaleRowMax { get; set; } = 1.0;
        public double ScaleColMin { get; set; } = 1.0;
        public double ScaleColMax { get; set; } = 1.0;
        public double ScoreThreshold { get; set; } = 0.5;
        /// <summary>
        /// FindNum, PyrLevel and MaxDeformation start at 0 because they have no initializer.
        /// </summary>
        public uint FindNum { get; set; }
        public double OverlapThreshold { get; set; } = 0.5;
        public bool IsFindBorder { get; set; } = true;
        public uint OutputLevel { get; set; } = 1;
        public bool IsAnisotropic { get; set; }
        public uint MaxDeformation { get; set; }
        public uint TimeoutPeriod { get; set; } = 99999;
        public SubPixelMode SubPixelMode { get; set; }
        /// <summary>
        /// The initializer runs per instance, so two SmartMatchTemplateParams objects never share
        /// an Roi value.
        /// </summary>
        public RoiParams Roi { get; set; } = new RoiParams();
    }
}
