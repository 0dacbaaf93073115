namespace RalsaNo.ViMo
{
    /// <summary>
    /// 模块参数标记接口
    /// </summary>
    public interface IModuleParams
    {
    }
}
