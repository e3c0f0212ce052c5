/*
 * Models song downloads in three forms. ShowMusicDownload is a record of one downloaded song
 * (number, caption, version, dates, download type, replace flag, link and store id) kept in
 * protected fields behind plain accessors. UpMusicDownLoad is a flat [Serializable] record of a
 * download's URL, size, timing, queue and client fields. ShowMovieCommon keeps three movie
 * counters as strings behind a shared instance created on first use, and notifies on each change.
 * ShowMusicTheme and ShowMusicLanguage are id, value and number entries.
 */
using System;
using Common.com;
using Cloud.ShowModels;
using System.Windows;

namespace Cloud.ShowModels
{
    /// <summary>
    /// 下载歌曲类
    /// </summary>
    public class ShowMusicDownload : BaseModel
    {
        /// <summary>
        /// Fields are protected, so a subclass can read or change them directly without passing
        /// through the properties.
        /// </summary>
        protected int iD;
        protected string music_No;
        protected int downLoadUserId;
        protected string music_Caption;
        protected string music_Version;
        protected DateTime music_Date;
        protected int music_DownLoadType;//下载类型,0专送,1定时,2手工(用于拷贝过来时统计本地歌曲数据)
        protected bool music_IsReplace;
        protected DateTime musicDownTime;
        /// <summary>
        /// ID设置及访问
        /// </summary>
        public int ID
        {
            set { this.iD = value; }
            get { return this.iD; }
        }
        /// <summary>
        ///Music_No设置及访问
        /// </summary>
        public string Music_No
        {
            set { music_No = value; }
            get { return music_No; }
        }

        public int DownLoadUserId
        {
            set { downLoadUserId = value; }
            get { return downLoadUserId; }
        }

        /// <summary>
        ///Music_Caption设置及访问
        /// </summary>
        public string Music_Caption
        {
            set { this.music_Caption = value; }
            get { return this.music_Caption; }
        }
        /// <summary>
        ///Music_Version设置及访问
        /// </summary>
        public string Music_Version
        {
            set { this.music_Version = value; }
            get { return this.music_Version; }
        }
        /// <summary>
        ///Music_Date设置及访问
        /// </summary>
        public DateTime Music_Date
        {
            set { this.music_Date = value; }
            get { return this.music_Date; }
        }
        /// <summary>
        ///Music_DownLoadType设置及访问
        /// </summary>
        public int Music_DownLoadType
        {
            set { this.music_DownLoadType = value; }
            get { return this.music_DownLoadType; }
        }
        /// <summary>
        ///Music_IsReplace设置及访问
        /// </summary>
        public bool Music_IsReplace
        {
            set { this.music_IsReplace = value; }
            get { return this.music_IsReplace; }
        }
        /// <summary>
        /// Exposed as MusicAddDate but stored in musicDownTime; both names refer to the same
        /// DateTime.
        /// </summary>
        public DateTime MusicAddDate
        {
            set { this.musicDownTime = value; }
            get { return this.musicDownTime; }
        }
        public string Music_Link { get; set; }

        public int DownLoadStoreId { get; set; }

        protected override string[] ValidatedProperties()
        {
            throw new NotImplementedException();
        }

        protected override string GetValidationError(string propertyName)
        {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// Has no base class and only auto-properties, unlike ShowMusicDownload, so it raises no
    /// notifications; sizes and times are long.
    /// </summary>
    [Serializable]
    public class UpMusicDownLoad
    {
        public string song_url { get; set; }
        public int down_type { get; set; }
        public int hour { get; set; }
        public string song_resolution { get; set; }
        public string song_name { get; set; }
        public long time { get; set; }
        public string song_no { get; set; }
        public string day { get; set; }
        public long song_size { get; set; }
        public long end_time { get; set; }
        public long start_time { get; set; }
        public string client_id { get; set; }
        public int appid { get; set; }
        public int down_trigger { get; set; }
        public int song_type { get; set; }
        public string uniqueno { get; set; }
        public string extension { get; set; }

        public int isp2p { get; set; }
        public long task_btime { get; set; }
        public int queuenum { get; set; }
        public string roomip { get; set; }
        public string downfileaddtime { get; set; }

    }

     public class ShowMovieCommon : BaseModel
    {
        private static ShowMovieCommon _int;
        public static ShowMovieCommon Int
        {
            // The instance is created on the first read of Int and reused afterwards; the
            // constructor stays public, so other instances can still be made with new and will not
            // share these counters.
            get { if (_int == null) { _int = new ShowMovieCommon(); }; return _int; }
        }

        /// <summary>
        /// 总共多少影片
        /// </summary>
        private string _totalMovie = "0";
        /// <summary>
        /// 总共多少影片
        /// </summary>
        public string TotalMovie
        {
            get { return _totalMovie; }
            set
            {
                // Counts are held as strings starting at "0", so arithmetic needs parsing; each
                // setter notifies on every assignment, same value included.
                _totalMovie = value;
                OnPropertyChanged("TotalMovie");
            }
        }

        /// <summary>
        /// 下载后生成弹性卡的影片数
        /// </summary>
        private string _localMovie = "0";
        /// <summary>
        /// 下载后生成弹性卡的影片数
        /// </summary>
        public string LocalMovie
        {
            get { return _localMovie; }
            set
            {
                _localMovie = value;
                OnPropertyChanged("LocalMovie");
            }
        }

        /// <summary>
        /// 影片文件丢失数
        /// </summary>
        private string _lostMovie = "0";
        /// <summary>
        /// 影片文件丢失数
        /// </summary>
        public string LostMovie
        {
            get { return _lostMovie; }
            set
            {
                _lostMovie = value;
                OnPropertyChanged("LostMovie");
            }
        }
        protected override string GetValidationError(string propertyName)
        {
            throw new NotImplementedException();
        }

        protected override string[] ValidatedProperties()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// 歌手类型
    /// </summary>
    public class ShowMusicTheme
    {
        /// <summary>
        /// 曲种ID
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 曲种名称
        /// </summary>
        public string Value { get; set; }
        public int No { get; set; }
        /// <summary>
        /// A public field rather than a property, so anything that reflects only over properties
        /// will not see it.
        /// </summary>
        public string ThemeType;
    }

    /// <summary>
    /// 语种
    /// </summary>
    public class ShowMusicLanguage
    {
        /// <summary>
        /// 语种ID
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 语种名称
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Same shape as ShowMusicTheme but without ThemeType.
        /// </summary>
        public int No { get; set; }
    }
}
