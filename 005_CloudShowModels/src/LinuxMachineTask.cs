using System;
using System.Xml.Serialization;

namespace Cloud.ShowModels
{
        /// <summary>
    ///Linux机顶盒任务
    /// </summary>
    [Serializable]
    public class musictask
    {
        /// <summary>
        /// 任务ID
        /// </summary>
        public int taskid { get; set; }

        /// <summary>
        /// 任务名称
        /// </summary>
        public string taskname { get; set; }

        /// <summary>
        /// 下载地址
        /// </summary>
        public string taskurl { get; set; }

        /// <summary>
        /// 任务编号
        /// </summary>
        public string taskno { get; set; }

        /// <summary>
        /// 下载到的路径
        /// </summary>
        public string taskpath { get; set; }

        /// <summary>
        /// Linux机顶盒路径
        /// </summary>
        public string linuxpath { get; set; }


        /// <summary>
        /// 任务下发时间
        /// </summary>
        public DateTime tasktime { get; set; }

        /// <summary>
        /// 任务类型，1.下载任务、2.删除任务
        /// </summary>
        public int tasktype { get; set; }

        /// <summary>
        /// 任务文件类型 1.mp3 3.apk
        /// </summary>
        public int taskfiletype { get; set; }

        /// <summary>
        /// 下载文件名称
        /// </summary>
        public int servertype { get; set; }

        /// <summary>
        /// 输出文件MD5值
        /// </summary>
        public string filemd5 { get; set; }

        /// <summary>
        /// 歌曲影子类型
        /// </summary>
        public string Shadowtype { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor. Keeping it explicit preserves it
        /// if other constructors are added later.
        /// </summary>
        public musictask()
        {

        }

    }

     /// <summary>
    ///Linux机顶盒任务列表
    /// </summary>
    [Serializable]
    public class tasklistmodel
    {
        /// <summary>
        /// The taskfiletype comments here and in musictask list different codes for the same
        /// numbers. A value copied between the two classes cannot be assumed to mean the same file
        /// type.
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 任务ID
        /// </summary>
        public int taskid { get; set; }

        /// <summary>
        /// 任务保存路径
        /// </summary>
        public string tasksavepath { get; set; }

        /// <summary>
        /// 任务文件服务器
        /// </summary>
        public int fileserver { get; set; }

        /// <summary>
        /// 任务文件类型 1.kmg.2.mp3.3.hmg...详情见类型表
        /// </summary>
        public int taskfiletype { get; set; }

        /// <summary>
        /// 任务状态 1.已发 2已下载
        /// </summary>
        public int taskstate { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public  DateTime createtime { get; set; }
    }

    /// <summary>
    /// 歌曲影子转换表Linux机顶盒版
    /// </summary>
    [Serializable]
    public class Cloud_MusicShadowModel
    {
        /// <summary>
        /// Shadow_no is an int, so a song number with leading zeros loses them, for example "00123"
        /// becomes 123. music_type is kept as a string.
        /// </summary>
        public int id { get; set; }
         /// <summary>
        /// 歌曲文件名
        /// </summary>
        public int Shadow_no { get; set; }

        /// <summary>
        /// 影子路径
        /// </summary>
        public string savepath { get; set; }

        /// <summary>
        /// 影子类型
        /// </summary>
        public string music_type { get; set; }
    }

    /// <summary>
    /// music_no is an int as well, so leading zeros in a song number are dropped here too.
    /// </summary>
    [Serializable]
    public class MLSShadowModel
    {
        /// <summary>
        /// 歌曲影子类型
        /// </summary>
        public int music_no { get; set; }        

        /// <summary>
        /// 影子转化表主url_MLS
        /// </summary> 
        public string ShadowUrl { get; set; }      

        /// <summary>
        /// URL的md5
        /// </summary>
        public string UrlMD5 { get; set; }       

      

    }
}
