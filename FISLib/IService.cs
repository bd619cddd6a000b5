namespace FISLib
{
    /// <summary>
    /// 所有FIS服务的基础接口，需要释放的服务由其接口另行继承IDisposable
    /// </summary>
    public interface IService
    {
    }
}
