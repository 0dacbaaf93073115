/*
 * Selects how a mask is applied; None is the zero default.
 */
namespace RalsaNo.ViMo
{
    /// <summary>
    /// 掩膜作用方式
    /// </summary>
    public enum MaskOperation
    {
        None = 0,
        Normal,
        Inverted,
    }
}
