/*
 * Parameters for the SmartMatch module: an ROI plus template parameters keyed by a string ID.
 */
using System.Collections.Generic;

namespace RalsaNo.ViMo
{
    //模块参数
    public class SmartMatchParams : IModuleParams
    {
        internal const ModuleType type = ModuleType.SmartMatch;
        public RoiParams Roi { get; set; } = new();
        public Dictionary<string, SmartMatchTemplateParams> TemplateParams { get; set; } = new();
    };
}
