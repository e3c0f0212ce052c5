namespace Cloud.UpdateSong.Properties
{
    /// <summary>
    /// 资源 Cloud.UpdateSong.Properties.Resources (DownLoadHelper 以其程序集建 ResourceManager 读 song)
    /// </summary>
    internal class Resources
    {
    }
}
