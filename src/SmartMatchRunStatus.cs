/*
 * Outcome of a smart-match run, with zero meaning success.
 */
namespace RalsaNo.ViMo
{
    /// <summary>
    /// 智能匹配运行状态
    /// </summary>
    public enum SmartMatchRunStatus
    {
        Success = 0,
        Failed = 1,
        TimeOut = 2,
    }
}
