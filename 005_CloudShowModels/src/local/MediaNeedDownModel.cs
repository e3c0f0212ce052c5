/*
 * Holds two serializable download models. MediaDownStatus reports a status, percent, file, group
 * and song id in public fields starting at 0. MediaNeedDownModel names a resource, its download
 * time and the client ip.
 */
using System;

namespace Cloud.ShowModels.local
{
    [Serializable]
    public class MediaDownStatus
    {
        public int status = 0;
        public int percent = 0;
        public string mediafile;
        public int groupid = 0;
        public int nsongid = 0;
    }

    [Serializable]
    public class MediaNeedDownModel
    {
        /// <summary>
        /// 资源编号 即媒体编号
        /// </summary>
        public string UniqueNo { get; set; }

        /// <summary>
        /// 下载时间
        /// </summary>
        public long DownTime { get; set; }

        /// <summary>
        /// 客户端下载所提交的ip
        /// </summary>
        public string clientip { get; set; }
    }
}
