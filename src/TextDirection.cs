/*
 * Two reading directions, with Forward as the zero default.
 */
namespace RalsaNo.ViMo
{
    public enum TextDirection
    {
        Forward = 0, // 从左到右，从上到下
        Backward,    // 从右到左，从下到上
    }
}
