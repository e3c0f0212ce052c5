/*
 * Serializable movie data shapes. Movie_file is one file row for a movie, holding its remote URL,
 * local save path, type code and length. Movie_FileInfo and Movie_PicInfo pair two paths each, and
 * Moviedetail flattens a movie's details into public fields that reuse the director and actor row
 * types. Further small types record poster and main-film download flags and a store id paired with
 * a movie id. Nothing here validates or converts values, and nothing links one type to another
 * beyond the shared list types.
 */
using System;
using System.Collections.Generic;
using Cloud.ShowModels;
using System.Xml.Serialization;


namespace Cloud.ShowModels
{
    /// <summary>
    /// 影片文件表
    /// </summary>
    [Serializable]
    public class Movie_file
    {
        private int _id;
        public int ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        private int _movie_id;
        public int Movie_ID
        {
            get
            {
                return _movie_id;
            }
            set
            {
                _movie_id = value;
            }
        }

        /// <summary>
        /// Type is an int code, and nothing here limits its values.
        /// </summary>
        private int _type;
        public int Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        /// <summary>
        /// URL is the remote location, and Ktvsavepath further down is the local save path. Both
        /// are stored as given, with no check that either exists or is well formed.
        /// </summary>
        private string _url;
        public string URL
        {
            get {
                return _url;
            }
            set {
                _url = value;
            }
        }

        /// <summary>
        /// Length is an int with no unit fixed by this class.
        /// </summary>
        private int _length;
        public int Length
        {
            get
            {
                return _length;
            }
            set
            {
                _length = value;
            }
        }

        private string _ktvsavepath;
        public string Ktvsavepath
        {
            get
            {
                return _ktvsavepath;
            }
            set
            {
                _ktvsavepath = value;
            }
        }

        /// <summary>
        /// Movie_Name is stored on each file row, separately from MovieInfo.Title, so the two can
        /// differ.
        /// </summary>
        private string _moviename;
        public string Movie_Name
        {
            get
            {
                return _moviename;
            }
            set
            {
                _moviename = value;
            }
        }
    }

    //影片相关文件
    [Serializable]
    public class Movie_FileInfo
    {
        /// <summary>
        /// 片花
        /// </summary>
        public string pianhua;

        /// <summary>
        /// 正片
        /// </summary>
        public string zhengpian;
    }

    /// <summary>
    /// Movie_PicInfo and Movie_FileInfo expose public fields rather than properties. Data binding
    /// that reads only properties will not see them.
    /// </summary>
    [Serializable]
    public class Movie_PicInfo
    {
        /// <summary>
        /// 首页广告滚动海报
        /// </summary>
        public string shouye;

        /// <summary>
        /// 影片详情海报
        /// </summary>
        public string xiangxi;
    }

    /// <summary>
    /// Moviedetail repeats movie values in flat public fields. The price is a string here, whereas
    /// MovieInfo uses a decimal, and the director and actor lists reuse Movie_director and
    /// Movie_actor. Nothing converts between this class and MovieInfo.
    /// </summary>
    [Serializable]
    public class Moviedetail
    {
        /// <summary>
        /// MovieID
        /// </summary>
        public int MovieID;

        /// <summary>
        /// 影片价目
        /// </summary>
        public string MoviePrice;

        /// <summary>
        /// 影片观看时长
        /// </summary>
        public int MovieTimeDuration;

        /// <summary>
        /// 单次影片观看时长
        /// </summary>
        public int MovieRepeatTime;

        /// <summary>
        /// 影片时间
        /// </summary>
        public int MoviePreFileLength;

        /// <summary>
        /// 影片全长
        /// </summary>
        public int MovieFileLength;

        /// <summary>
        /// 影片年代
        /// </summary>
        public string MovieTime;

        /// <summary>
        /// 影片名称
        /// </summary>
        public string MovieName;

        /// <summary>
        /// 导演
        /// </summary>
        public List<Movie_director> MovieDirectorName;

        /// <summary>
        /// 影片类型
        /// </summary>
        public string MovieType;

        /// <summary>
        /// 主演
        /// </summary>
        public List<Movie_actor> MovieActor;

        /// <summary>
        /// 地区 作用到地区库地区id
        /// </summary>
        public string MovieRegion;

        /// <summary>
        /// 简介
        /// </summary>
        public string MovieReview;

        /// <summary>
        /// 排序
        /// </summary>
        public int MovieOrder;

       
    }
}
namespace Cloud.ShowModels
{
    /// <summary>
    /// 影片下载状态
    /// </summary>
    [Serializable]
    public class Movie_Down
    { 

        /// <summary>
        /// 海报状态
        /// </summary>
        public bool Down_Phstate { get; set; }

        /// <summary>
        /// 正片状态
        /// </summary>
        public bool Down_Zpstae { get; set; }
    }
}
namespace Cloud.ShowModels
{
    /// <summary>
    /// 影片影子管理
    /// </summary>
    public class Movie_json
    {
        /// <summary>
        /// 影片的id
        /// </summary>
        public int storeId { get; set; }

        /// <summary>
        /// 影片ID
        /// </summary>
        public int movieid { get; set; }
    }
}
