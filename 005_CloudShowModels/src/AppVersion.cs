using Cloud.ShowModels;

namespace Cloud.ShowModels
{
    /// <summary>
    /// 系统升级
    /// </summary>
    public class AppVersion
    {
        /// <summary>
        /// '系统升级的ID'
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// '系统升级版本'
        /// </summary>
        public string version { get; set; }
        /// <summary>
        /// '系统上个升级版本'
        /// </summary>
        public string uplastversion { get; set; }
        /// <summary>
        /// '系统升级详细'
        /// </summary>
        public string versioninfo { get; set; }
        /// <summary>
        /// '系统升级日期'
        /// </summary>
        public string appdate { get; set; }
        /// <summary>
        /// '是否可以升级'
        /// </summary>
        public int state { get; set; }
        /// <summary>
        /// '升级包的下载地址'
        /// </summary>
        public string packurl { get; set; }
        /// <summary>
        /// '广播升级客户端的版本号'
        /// </summary>
        public string clientver { get; set; }
        /// <summary>
        /// '是否自动升级'
        /// </summary>
        public bool isauto { get; set; }
    }
}
