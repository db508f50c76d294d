namespace CALVADOR.FrameWork.Query
{
    /// <summary>
    /// 查询服务基接口
    /// </summary>
    public interface IQuery
    {
    }
}
