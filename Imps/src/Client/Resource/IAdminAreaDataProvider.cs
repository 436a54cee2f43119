namespace Imps.Client.Resource
{
    /// <summary>
    /// 行政区划数据的提供者
    /// </summary>
    public interface IAdminAreaDataProvider
    {
    }
}
