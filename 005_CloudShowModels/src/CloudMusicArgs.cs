/*
 * Holds one song's catalog and import record: identifiers, name and pinyin search keys, up to four
 * singers with their pinyin, type and nationality fields, video and audio-track details, file
 * locations, size, and the progress of importing it. Most properties only store a value. Color,
 * State and MD5 raise change notifications through the base class's OnPropertyChanged. Import
 * status and row colour are linked: setting State announces State, ImportState and Color, and
 * reading ImportState picks the label and, for most codes, writes Color. Complete, ExceptionArgs
 * and Depot are small carriers for a finished job, a row-tied error and a library entry.
 */
using System;
using Common.com;
using System.Windows.Media;

namespace Cloud.ShowModels
{
    /// <summary>
    /// Only Color, State and MD5 call OnPropertyChanged; every other setter in this class raises no
    /// notification of its own, so a change to those values is not announced from here.
    /// </summary>
    public class MusicArgs : Common.com.BaseModel
    {
        public int Music_Id { get; set; }//歌曲id
        private string _filePath;//文件路径 
        public string FilePath //文件路径 
        {
            get { return _filePath; }
            // FilePath and Line3D assign straight to their fields with no comparison; the outcome
            // matches the guarded setters below, since none of them notify.
            set
            {
                _filePath = value;
            }
        }
        private bool _music_IsOften;//是否常点
        public bool Music_IsOften
        {
            get { return _music_IsOften; }
            set
            {
                // The inequality check only skips rewriting an equal value, and nothing is raised
                // either way; the same pattern repeats in the guarded setters that follow.
                if (_music_IsOften != value)
                {
                    _music_IsOften = value;
                }
            }
        }
        private string _linestr;//3D行样式
        public string Line3D//3D行样式
        {
            get { return _linestr; }
            set
            {
                _linestr = value;
            }
        }
        public string LineNormal { get; set; }//标清行样式
        public string LineNational { get; set; }//民族
        private int _rowIndex;//列表索引
        public int RowIndex
        {
            get { return _rowIndex; }
            set
            {
                if (_rowIndex != value)
                {
                    _rowIndex = value;
                }
            }
        }
        private string _musicName;//歌曲名称
        public string MusicName
        {
            get { return _musicName; }
            set
            {
                if (_musicName != value)
                {
                    _musicName = value;
                }
            }
        }
        private string _language;//语言
        public string Language
        {
            get { return _language; }
            set
            {
                if (_language != value)
                {
                    _language = value;
                }
            }
        }
        public string Language1{get;set;}

        private string _languageType;//语言类别
        public string LanguageType
        {
            get { return _languageType; }
            set
            {
                if (_languageType != value)
                {
                    _languageType = value;
                }
            }
        }
        private string _type1;//类别1
        public string Normal1
        {
            get { return _type1; }
            set
            {
                if (value != _type1)
                {
                    _type1 = value;
                }
            }
        }
        private string _type2;//类别2
        public string Normal2
        {
            get { return _type2; }
            set
            {
                if (value != _type2)
                {
                    _type2 = value;
                }
            }
        }
        public string M3D1 { get; set; }
        public string M3D2 { get; set; }
        private string _singer1;//歌星1
        public string Singer1
        {
            get { return _singer1; }
            set
            {
                if (_singer1 != value)
                {
                    _singer1 = value;
                }
            }
        }
        private string _singer2;//歌星2
        public string Singer2
        {
            get { return _singer2; }
            set
            {
                if (_singer2 != value)
                {
                    _singer2 = value;
                }
            }
        }
        private string _singer3;//歌星3
        public string Singer3
        {
            get { return _singer3; }
            set
            {
                if (_singer3 != value)
                {
                    _singer3 = value;
                }
            }
        }
        private string _singer4;//歌星4
        public string Singer4
        {
            get { return _singer4; }
            set
            {
                if (_singer4 != value)
                {
                    _singer4 = value;
                }
            }
        }
        //歌星拼音
        public string Spy1 { get; set; }
        //歌星姓拼音
        public string Sjp1 { get; set; }
        //歌星头拼音
        public string Shead1 { get; set; }
        //歌星种类
        public string Stype1 { get; set; }
        //歌星拼音
        public string Spy2 { get; set; }
        //歌星姓拼音
        public string Sjp2 { get; set; }
        //歌星头拼音
        public string Shead2 { get; set; }
        //歌星种类
        public string Stype2 { get; set; }
        //歌星拼音
        public string Spy3 { get; set; }
        //歌星姓拼音
        public string Sjp3 { get; set; }
        //歌星头拼音
        public string Shead3 { get; set; }
        //歌星种类
        public string Stype3 { get; set; }
        //歌星拼音
        public string Spy4 { get; set; }
        //歌星姓拼音
        public string Sjp4 { get; set; }
        //歌星头拼音
        public string Shead4 { get; set; }
        //歌星种类
        public string Stype4 { get; set; }
        //民族
        public string Snational1 { get; set; }
        public string Snational2 { get; set; }
        public string Snational3 { get; set; }
        public string Snational4 { get; set; }


        private string _videoformat;//视频格式
        public string VideoFormat
        {
            get { return _videoformat; }
            set
            {
                if (_videoformat != value)
                {
                    _videoformat = value;
                }
            }
        }
        private string _zuoshengdao;//左声道
        public string ZuoShengDao
        {
            get { return _zuoshengdao; }
            set
            {
                if (_zuoshengdao != value)
                {
                    _zuoshengdao = value;
                }
            }
        }
        private string _youshengdao;//右声道
        public string YouShengDao
        {
            get { return _youshengdao; }
            set
            {
                if (_youshengdao != value)
                {
                    _youshengdao = value;
                }
            }
        }
        private string _musciNo;//歌曲编码
        public string MusicNo
        {
            get { return _musciNo; }
            set
            {
                if (_musciNo != value)
                {
                    _musciNo = value;
                }
            }
        }
        private string _videoType;//视频分辨率
        public string VideoType
        {
            get { return _videoType; }
            set
            {
                if (_videoType != value)
                {
                    _videoType = value;
                }
            }
        }
        private string _voiceVal;//音量
        public string VoiceVal
        {
            get { return _voiceVal; }
            set
            {
                if (_voiceVal != value)
                {
                    _voiceVal = value;
                }
            }
        }
        private string _voiceType;//音轨
        public string VoiceType
        {
            get { return _voiceType; }
            set
            {
                if (_voiceType != value)
                {
                    _voiceType = value;
                }
            }
        }
        private string _musicJp;//歌名拼音
        public string MusicJP
        {
            get { return _musicJp; }
            set
            {
                if (_musicJp != value)
                {
                    _musicJp = value;
                }
            }
        }
        private string _musicQp;//歌名全拼
        public string MusicQP
        {
            get { return _musicQp; }
            set
            {
                if (_musicQp != value)
                {
                    _musicQp = value;
                }
            }
        }
        private string _musicBh;//歌曲笔画
        public string MusicBh
        {
            get { return _musicBh; }
            set
            {
                if (_musicBh != value)
                {
                    _musicBh = value;
                }
            }
        }
        private string _musicBh1;//歌星笔画
        public string MusicBh1
        {
            get { return _musicBh1; }
            set
            {
                if (_musicBh1 != value)
                {
                    _musicBh1 = value;
                }
            }
        }
        /// <summary>
        /// Kept as a string, like IsHD below, so the flag is compared as text rather than as a
        /// bool, unlike Music_IsOften above.
        /// </summary>
        private string _isNew;//是否新歌
        public string IsNew
        {
            get { return _isNew; }
            set
            {
                if (_isNew != value)
                {
                    _isNew = value;
                }
            }
        }
        private string _isHd;//是否高清
        public string IsHD
        {
            get { return _isHd; }
            set
            {
                if (_isHd != value)
                {
                    _isHd = value;
                }
            }
        }
        private string _zhongWf;//繁简体
        public string ZhongWF
        {
            get { return _zhongWf; }
            set
            {
                if (_zhongWf != value)
                {
                    _zhongWf = value;
                }
            }
        }
        /// <summary>
        /// Holds a colour name or hex string such as "#ececec", "Red" or "Blue", which the
        /// ImportState getter writes according to State.
        /// </summary>
        private string _yanSe;//显示行背景颜色
        public string Color
        {
            get { return _yanSe; }
            set
            {
                if (_yanSe != value)
                {
                    _yanSe = value;
                }
                // The notification sits outside the inequality check, so it fires on every set,
                // same value included; because ImportState's getter writes Color on most reads,
                // each such read also raises a Color notification.
                OnPropertyChanged("Color");
            }
        }
        private string _errmsg;//错误信息
        public string ErrMsg
        {
            get { return _errmsg; }
            set
            {
                if (_errmsg != value)
                {
                    _errmsg = value;
                }
            }
        }
        /// <summary>
        /// Import progress code, 0 to 9 in the mapping used by ImportState; other values are stored
        /// but map to an empty label.
        /// </summary>
        private int _state;//导入状态
        public int State
        {
            get { return _state; }
            set
            {
                if (_state != value)
                {
                    _state = value;
                }
                // All three names are announced on every set, even when State did not change:
                // ImportState is computed from State, and Color is rewritten when ImportState is
                // read, so the notifications let a reader fetch all three again.
                this.OnPropertyChanged("State");
                this.OnPropertyChanged("ImportState");
                this.OnPropertyChanged("Color");
            }
        }
        /// <summary>
        /// Builds the label on each read from State and, as a side effect, assigns Color for codes
        /// 0 and 3 to 9; codes 1 and 2 leave Color at whatever it held, and a code outside 0 to 9
        /// returns an empty string and leaves Color untouched. Example: State = 6 gives "无需重复添加"
        /// and Color "Blue"; moving to State = 2 afterwards gives "成功" but keeps "Blue".
        /// </summary>
        public string ImportState//导入状态(0准备,1开始,2成功,3歌星类别不存在,4语言类别不存在,5歌曲类别不存在,6无需重复添加,7添加失败,8保存路径不存在,9提交到CDN节点失败)
        {
            get
            {
                string state = "";
                switch (this.State)
                {
                    // Code 0 sets the light grey "#ececec", so sending State back to 0 and then
                    // reading ImportState clears an earlier red or blue.
                    case 0:
                        state = "准备";
                        // Color changes only when ImportState is read, so after State is set the
                        // row colour stays as it was until some code reads ImportState.
                        this.Color = "#ececec";
                        break;
                    case 1:
                        state = "开始";
                        break;
                    case 2:
                        state = "成功";
                        break;
                    case 3:
                        state = "歌星类别不存在";
                        this.Color = "Red";
                        break;
                    case 4:
                        state = "语言类别不存在";
                        this.Color = "Red";
                        break;
                    case 5:
                        this.Color = "Red";
                        state = "歌曲类别不存在";
                        break;
                    // Code 6 is the only one that turns the row blue; codes 3, 4, 5, 7, 8 and 9
                    // all turn it red.
                    case 6:
                        this.Color = "Blue";
                        state = "无需重复添加";
                        break;
                    case 7:
                        this.Color = "Red";
                        state = "添加失败";
                        break;
                    case 8:
                        this.Color = "Red";
                        state = "3T服务器保存路径不存在";
                        break;
                    case 9:
                        this.Color = "Red";
                        state = "提交到CDN节点失败";
                        break;
                }
                return state;
            }
        }
        private int _cuser;
        public int CUser
        {
            get { return _cuser; }
            set { _cuser = value; }
        }
        private float version;

        public float Version
        {
            get { return version; }
            set { version = value; }
        }
        public int MusicDepot { get; set; }//曲库
        public bool Music_IsReplace { get; set; }//是否更新替换
        public string ReplaceDesc { get; set; }//替换描述
        private string _md5;//MD5
        /// <summary>
        /// Unlike the guarded setters above, this one assigns without comparing and notifies on
        /// every set.
        /// </summary>
        public string MD5
        {
            get
            {
                return _md5;
            }
            set
            {
                _md5 = value;
                OnPropertyChanged("MD5");
            }
        }
        public int LibraryType { get; set; }//曲库类型
        public int ParseComlete { get; set; }//是否解析成功
        public string DownPath { get; set; }//3T下载路径
        /// <summary>
        /// Starts from Singer1 as it is and appends Singer2 to Singer4 with a comma only when each
        /// is non-empty, so gaps are dropped. Example: Singer1 "A", Singer2 null, Singer3 "C",
        /// Singer4 "" gives "A,C". Singer1 is not checked: if it is null and Singer2 is "B" the
        /// result is ",B", because C# concatenation treats null as empty, and if all four are null
        /// or empty the result is Singer1 itself.
        /// </summary>
        public string Singers//法文歌曲单独导入时，会出现歌星为1、2、3、4格式
        {
            get
            {
                string singers = this.Singer1;
                if (!string.IsNullOrEmpty(this.Singer2))
                {
                    singers += "," + this.Singer2;
                }
                if (!string.IsNullOrEmpty(this.Singer3))
                {
                    singers += "," + this.Singer3;
                }
                if (!string.IsNullOrEmpty(this.Singer4))
                {
                    singers += "," + this.Singer4;
                }
                return singers;

            }
        }


        private float lastVersion;
        /// <summary>
        /// 上次导入的版本
        /// </summary>
        public float LastVersion
        {
            get { return lastVersion; }
            set { lastVersion = value; }
        }



        private int _musicReplaceType;
        /// <summary>
        /// 歌曲更新还是替换
        /// 1更新  2替换
        /// </summary>
        public int MusicReplaceType
        {
            get { return _musicReplaceType; }
            set { _musicReplaceType = value; }
        }
        private string _musicpath;
        /// <summary>
        /// 歌曲ftp路径
        /// </summary>
        public string MusicPath
        {
            get { return _musicpath; }
            set { _musicpath = value; }
        }

        /// <summary>
        /// Stored as long, so sizes above int.MaxValue (2,147,483,647) still fit.
        /// </summary>
        private long _musicsize;
        /// <summary>
        /// 歌曲文件大小
        /// </summary>
        public long MusicSize
        {
            get { return _musicsize; }
            set { _musicsize = value; }
        }

        private int _musicstart;
        /// <summary>
        /// 前奏时间
        /// </summary>
        public int MusicStart
        {
            get { return _musicstart; }
            set { _musicstart = value; }
        }

        private string _musichumming;
        /// <summary>
        /// 哼唱
        /// </summary>
        public string MusicHumming
        {
            get { return _musichumming; }
            set { _musichumming = value; }
        }

        /// <summary>
        /// 歌词
        /// </summary>
        public string Lyric { get; set; }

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
    /// EventArgs subclass whose only constructor takes all three values; the properties stay
    /// publicly settable afterwards.
    /// </summary>
    public class Complete : EventArgs
    {
        public string Version { get; set; }
        public string SavePath { get; set; }
        public int Type { get; set; }
        public Complete(string version, string savePath, int type)
        {
            this.Version = version;
            this.SavePath = savePath;
            this.Type = type;
        }
    }
    /// <summary>
    /// Uses public fields rather than properties and has no constructor, so an unassigned instance
    /// carries RowIndex 0 and a null Message.
    /// </summary>
    public class ExceptionArgs : EventArgs
    {
        public int RowIndex;
        public string Message;
    }
    /// <summary>
    /// Plain carrier with no base class, so unlike MusicArgs it raises no change notifications.
    /// </summary>
    public class Depot
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int TypeId { get; set; }
    }
}
