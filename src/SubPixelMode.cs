/*
 * Selects a sub-pixel mode, with SubPixelNone as the zero default.
 */
namespace RalsaNo.ViMo
{
    /// <summary>
    /// 亚像素模式
    /// </summary>
    public enum SubPixelMode
    {
        SubPixelNone = 0,
        SubPixelInter,
        SubPixelGauss,
    }
}
