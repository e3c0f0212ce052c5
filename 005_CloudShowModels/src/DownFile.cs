using System;
using Cloud.ShowModels;

namespace Cloud.ShowModels
{
    /// <summary>
    /// 下载文件
    /// </summary>
    public class DownFile
    {
        /// <summary>
        /// 歌曲编号
        /// </summary>
        public string musicno { get; set; }
        /// <summary>
        /// 下载名称
        /// </summary>
        public string caption { get; set; }
        /// <summary>
        /// 歌手名称
        /// </summary>
        public string singer { get; set; }
        /// <summary>
        /// 语言
        /// </summary>
        public string language { get; set; }
        /// <summary>
        /// 歌曲主题
        /// </summary>
        public string theme { get; set; }
        /// <summary>
        /// 歌曲版本号
        /// </summary>
        public string version { get; set; }
        /// <summary>
        /// 歌曲的ID
        /// </summary>
        public int musicid { get; set; }
        /// <summary>
        /// 歌曲的版本日期
        /// </summary>
        public DateTime versiondate { get; set; }
        /// <summary>
        /// 下载地址
        /// </summary>
        public string downpath { get; set; }
        /// <summary>
        /// 下载URL地址
        /// </summary>
        public string url { get; set; }
        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime addtime { get; set; }
        /// <summary>
        /// 下载时间
        /// </summary>
        public DateTime downtime { get; set; }
        /// <summary>
        /// 文件大小
        /// </summary>
        public long filesize { get; set; }
        /// <summary>
        /// 是否为热歌
        /// </summary>
        public string hot { get; set; }
        /// <summary>
        /// 是否替换
        /// </summary>
        public bool isreplace { get; set; }
        /// <summary>
        /// recsize is a long, like filesize and musicsize, so it holds values beyond the int range.
        /// It reads 0 until it is assigned.
        /// </summary>
        public long recsize { get; set; }
        /// <summary>
        /// tstatus is a plain int with no range check. Like every int here it defaults to 0, and
        /// versiondate, addtime and downtime default to DateTime.MinValue when never set. A real 0
        /// or MinValue therefore looks the same as an unset field.
        /// </summary>
        public int tstatus { get; set; }
        /// <summary>
        /// 歌曲类型
        /// </summary>
        public int musictype { get; set; }
        /// <summary>
        /// '歌曲的大小'
        /// </summary>
        public long musicsize { get; set; }
        /// <summary>
        /// '歌曲md5'
        /// </summary>
        public string md5 { get; set; }
        /// <summary>
        /// 文件类型
        /// </summary>
        public string filetype { get; set; }
        /// <summary>
        /// 唯一表ID
        /// </summary>
        public Guid id { get; set; }
        /// <summary>
        /// 视频类型
        /// </summary>
        public int movietype { get; set; }

        /// <summary>
        ///0.音乐1.海报.2.视频
        ///片花3.apk4.音频 
        ///
        /// </summary>
        public int music_optype { get; set; }
    }
}
