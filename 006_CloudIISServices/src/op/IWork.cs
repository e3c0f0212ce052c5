namespace Cloud.IISServices.op
{
    /// <summary>
    /// 线程服务接口: 服务宿主启动时调用 start(), 停止时调用 stop() (同 004 的 IWork)
    /// </summary>
    public interface IWork
    {
        void start();

        void stop();
    }
}
