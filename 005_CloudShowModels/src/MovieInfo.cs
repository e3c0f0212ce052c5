/*
 * A serializable movie master record. Most values sit in private fields behind get/set properties
 * with no logic, and the rest are auto-properties. Related rows attach as lists of posters,
 * actors, directors and files, which stay null until a caller assigns them. Several values overlap
 * with no link in code: Title and movie_Title, About and movie_about, State and Movie_State, and
 * the Actor and Director text beside the actor and director lists. Each member of a pair must be
 * filled separately, because setting one never updates the other.
 */
using System;
using System.Collections.Generic;
using Cloud.ShowModels;
using System.Xml.Serialization;

namespace Cloud.ShowModels
{
    /// <summary>
    /// 影片总控表
    /// </summary>
    [Serializable]
    public class MovieInfo
    {
        /// <summary>
        /// The publisher code is stored as given. It is separate from MovieNo and MovieCode, and
        /// none of the three is derived from another.
        /// </summary>
        private string _publisherCode;
        public string PublisherCode
        {
            get
            {
                return _publisherCode;
            }
            set
            {
                _publisherCode = value;
            }
        }

        private string _movieNo;
        public string MovieNo 
        { 
            get
            {
                return _movieNo;
            }
            set
            {
                _movieNo = value;
            }
        }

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

        private string _title;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }

        /// <summary>
        /// Price is a decimal, so amounts keep exact base-10 digits. For example, 12.30 does not
        /// pick up binary rounding error the way a double could.
        /// </summary>
        private decimal _price;
        public decimal Price
        {
            get
            {
                return _price;
            }
            set
            {
                _price = value;
            }
        }

        /// <summary>
        /// Watchtime and Length are ints with no unit fixed by this class. SLength holds a separate
        /// text form that is not computed from Length, so the two can drift apart.
        /// </summary>
        private int _watchtime;
        public int Watchtime
        {
            get
            {
                return _watchtime;
            }
            set
            {
                _watchtime = value;
            }
        }

        private string _type;
        public string Type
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
        /// Pre_Date and OffshelfDate are strings rather than DateTime, so no date format is
        /// enforced or parsed here.
        /// </summary>
        private string _pre_date;
        public string Pre_Date
        {
            get
            {
                return _pre_date;
            }
            set
            {
                _pre_date = value;
            }
        }

        private string _zone;
        public string Zone
        {
            get
            {
                return _zone;
            }
            set
            {
                _zone = value;
            }
        }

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

        private string _about;
        public string About
        {
            get
            {
                return _about;
            }
            set
            {
                _about = value;
            }
        }

        /// <summary>
        /// Morder is an ordering value, and nothing here keeps it unique across movies.
        /// </summary>
        private int _morder;
        public int Morder
        {
            get
            {
                return _morder;
            }
            set
            {
                _morder = value;
            }
        }

        private int _state;
        public int State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }

        public string PicUrl
        {
            get;
            set;
        }

        public string SLength
        {
            get;
            set;
        }

        public string Director
        {
            get;
            set;
        }

        public string Actor
        {
            get;
            set;
        }

        /// <summary>
        /// IsChecked, IsSinger and Operation are plain auto-properties without change notification,
        /// so a bound view does not see later changes to them.
        /// </summary>
        public bool IsChecked
        {
            get;
            set;
        }

        public bool IsSinger
        {
            get;
            set;
        }

        public string Operation
        {
            get;
            set;
        }


        private string _offshelfDate;
        /// <summary>
        /// 下架时间
        /// </summary>
        public string OffshelfDate
        {
            get
            {
                return _offshelfDate;
            }
            set
            {
                _offshelfDate = value;
            }
        }

        /// <summary>
        /// 海报
        /// </summary>
        public List<Movie_pic> Movie_picList { set; get; }

        /// <summary>
        /// 演员
        /// </summary>
        public List<Movie_actor> Movie_actorList { set; get; }

        /// <summary>
        /// 导演
        /// </summary>
        public List<Movie_director> Movie_directorList { set; get; }

        /// <summary>
        /// 视频
        /// </summary>
        public List<Movie_file> Movie_fileList { set; get; }

        /// <summary>
        /// 影片状态
        /// </summary>
        public int Movie_State { get; set; }

        /// <summary>
        /// 影片名称
        /// </summary>
        public string movie_Title { set; get; }

        /// <summary>
        /// 影片简介
        /// </summary>
        public string movie_about { set; get; }

        /// <summary>
        /// MovieCode is one more independent identifier. Nothing here ties it to ID, MovieNo or
        /// PublisherCode.
        /// </summary>
        private string _movieCode;
        /// <summary>
        /// 影片编码
        /// </summary>
        public string MovieCode {
            get {
                return _movieCode;
            }
            set 
            {
                _movieCode = value;
            }
        
        }
    }
}
