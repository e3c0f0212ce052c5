/*
 * Holds song data for display and binding. ShowMusic carries one song's catalogue, singer,
 * category, media and display-state values. Most of its setters store the value and then call
 * base.OnPropertyChanged with the property's own name, so bound views re-read it. Several getters
 * turn stored codes into display text rather than returning what was set: video type, HD flag, the
 * new-song label and the cold-song label. What is read back can therefore differ from what was
 * written. PriorityMusic adds one notifying Operation value; MusicInfoState, Media_meta,
 * MediaMetaInfo, MusicInfo and Cloud_LocalDelMusicModel only store values.
 */
using System;
using Cloud.ShowModels;
using Cloud.Foundations;
using System.Windows;
using Cloud.ShowModels.local;
using Common.com;


namespace Cloud.ShowModels
{
    public class ShowMusic : BaseModel
    {
        /// <summary>
        /// _isChecked and _isChecked_cen back two independent selection flags, IsChecked and
        /// IsChecked_Cen; setting one never touches the other.
        /// </summary>
        private bool _isChecked;
        private bool _isChecked_cen;
        /// <summary>
        /// _musicId is an int key and _musicNo a separate string number; neither is derived from
        /// the other anywhere in this class.
        /// </summary>
        private int _musicId;
        private string _musicNo;
        private string _musicCaption;
        private string _musicSinger;
        private string _language;
        private string _musicType;
        /// <summary>
        /// Holds the raw code written through Music_VideoType; the getter never returns it as
        /// stored, only a mapped label.
        /// </summary>
        private string _videoType;

        private string _videoFile = "";
        private int _downloadCount;
        private string _version;
        private string _versionDate;
        private int _no;

        private string _operation;
        private int _musicrepalcecount;
        private int _newmusiccount;
        private string _musicdesc;

        private string _color;

        private string _musicStar;

        /// <summary>
        /// The four singer-name fields start as empty strings rather than null, so Music_SingerName
        /// through Music_SingerNameFour read as "" until assigned.
        /// </summary>
        private string _musicSingerName = "";
        private string _musicSingerNameTow = "";
        private string _musicSingerNameThree = "";
        private string _musicSingerNameFour = "";

        /// <summary>
        /// The four singer ID fields default to 0 and are set independently of the singer-name
        /// fields; no code here keeps an ID and a name consistent.
        /// </summary>
        private int _musicSingerID;
        private int _musicSingerTowID;
        private int _musicSingerThreeID;
        private int _musicSingerFourID;


        private int _musicTypeID;
        private int _musicType2ID;


        /// <summary>
        /// Backs Music_LanguageID, whose setter, unlike Music_TypeID's, raises no notification, so
        /// a bound view sees a new value only when it re-reads the property.
        /// </summary>
        private int music_LanguageID;

        private string _musicAudioFormat;

        private int _musicVideoType;

        private string _musicJianPin;

        private string _musicPinYin;

        /// <summary>
        /// Reads and writes _music_Auth, which is declared further down the class; like the four
        /// singer-name properties below, it stores without raising a change notification.
        /// </summary>
        public int Music_Auth
        {
            get
            {
                return _music_Auth;

            }
            set
            {
                _music_Auth = value;
            }

        }
        public string Music_SingerName
        {
            get
            {
                return _musicSingerName;
            }
            set
            {
                _musicSingerName = value;
            }
        }

        public string Music_SingerNameTwo
        {
            get
            {
                return _musicSingerNameTow;
            }
            set
            {
                _musicSingerNameTow = value;
            }
        }
        public string Music_SingerNameThree
        {
            get
            {
                return _musicSingerNameThree;
            }
            set
            {
                _musicSingerNameThree = value;
            }
        }
        public string Music_SingerNameFour
        {
            get
            {
                return _musicSingerNameFour;
            }
            set
            {
                _musicSingerNameFour = value;
            }
        }

        /// <summary>
        /// _isNew feeds both the bool Music_IsNew and the derived text Music_isnew.
        /// </summary>
        private bool _isNew;

        private DateTime _OverdueDate;

        /// <summary>
        /// A DateTime struct field, so until assigned it reads as DateTime.MinValue rather than
        /// null.
        /// </summary>
        public DateTime Music_OverdueDate
        {
            get
            {
                return this._OverdueDate;
            }
            set
            {
                this._OverdueDate = value;
                base.OnPropertyChanged("Music_OverdueDate");
            }
        }

        public bool Music_IsNew
        {
            get
            {
                return this._isNew;
            }
            set
            {
                // Both names are raised because Music_isnew keeps no state of its own. Without the
                // second call, a view showing the label would keep the old text. For example,
                // setting true announces Music_IsNew and Music_isnew, and the label then reads the
                // new-song text.
                this._isNew = value;
                base.OnPropertyChanged("Music_IsNew");
                base.OnPropertyChanged("Music_isnew");
            }
        }

        /// <summary>
        /// Derived text from _isNew: true gives the new-song label and false gives the not-new
        /// label.
        /// </summary>
        public string Music_isnew
        {
            get
            {
                if (this._isNew)
                {
                    return "新歌";
                }
                else
                {
                    return "非新歌";
                }
            }
            // The setter body is empty, so assignments have no effect; the text changes only
            // through Music_IsNew.
            set
            { }
        }

        /// <summary>
        /// Music_JianPin and Music_PinYin are stored as given; this class runs no format check on
        /// them, unlike the checks in ShowSinger.
        /// </summary>
        public string Music_JianPin
        {
            get
            {
                return _musicJianPin;
            }
            set
            {
                _musicJianPin = value;
                base.OnPropertyChanged("Music_JianPin");
            }
        }

        public string Music_PinYin
        {
            get
            {
                return _musicPinYin;
            }
            set
            {
                _musicPinYin = value;
                base.OnPropertyChanged("Music_PinYin");
            }
        }

        /// <summary>
        /// An int kept apart from the string code behind Music_VideoType; setting one leaves the
        /// other unchanged.
        /// </summary>
        public int MusicVideoType
        {
            get
            {
                return _musicVideoType;
            }
            set
            {
                _musicVideoType = value;
                base.OnPropertyChanged("MusicVideoType");
            }
        }
        public string Music_AudioFormat
        {
            get
            {
                return _musicAudioFormat;
            }
            set
            {
                _musicAudioFormat = value;
                base.OnPropertyChanged("Music_AudioFormat");
            }
        }

        public int Music_LanguageID
        {
            get
            {
                return music_LanguageID;
            }
            set
            {
                music_LanguageID = value;
            }
        }

        /// <summary>
        /// Music_TypeID and Music_Type2ID are two independent category IDs; the text in Music_Type
        /// is stored separately and is never looked up from them.
        /// </summary>
        public int Music_TypeID
        {
            get
            {
                return _musicTypeID;
            }
            set
            {
                _musicTypeID = value;
                base.OnPropertyChanged("Music_TypeID");
            }
        }

        public int Music_Type2ID
        {
            get
            {
                return _musicType2ID;
            }
            set
            {
                _musicType2ID = value;
                base.OnPropertyChanged("Music_Type2ID");
            }
        }

        public int Music_SingerID
        {
            get
            {
                return _musicSingerID;
            }
            set
            {
                _musicSingerID = value;
                base.OnPropertyChanged("Music_SingerID");
            }
        }

        public int Music_SingerTowID
        {
            get
            {
                return _musicSingerTowID;
            }
            set
            {
                _musicSingerTowID = value;
                base.OnPropertyChanged("Music_SingerTowID");
            }
        }

        public int Music_SingerThreeID
        {
            get
            {
                return _musicSingerThreeID;
            }
            set
            {
                _musicSingerThreeID = value;
                base.OnPropertyChanged("Music_SingerThreeID");
            }
        }

        public int Music_SingerFourID
        {
            get
            {
                return _musicSingerFourID;
            }
            set
            {
                _musicSingerFourID = value;
                base.OnPropertyChanged("Music_SingerFourID");
            }
        }

        public string MusicStar
        {
            get
            {
                return _musicStar;
            }
            set
            {
                _musicStar = value;
                base.OnPropertyChanged("MusicStar");
            }

        }
        /// <summary>
        /// Returns the instance itself, so a binding path can reach the whole ShowMusic through one
        /// property. It has no setter.
        /// </summary>
        public ShowMusic Music
        {
            get
            {
                return this;
            }
        }
        public string MusicDesc
        {
            get
            {
                return _musicdesc;
            }
            set
            {
                _musicdesc = value;
                base.OnPropertyChanged("MusicDesc");
            }
        }
        /// <summary>
        /// NewMusicCount and MusicReplaceCount are stored counts; nothing here recomputes them from
        /// other properties.
        /// </summary>
        public int NewMusicCount
        {
            get
            {
                return _newmusiccount;
            }
            set
            {
                _newmusiccount = value;
                base.OnPropertyChanged("NewMusicCount");
            }
        }
        public int MusicReplaceCount
        {
            get
            {
                return _musicrepalcecount;
            }
            set
            {
                _musicrepalcecount = value;
                base.OnPropertyChanged("MusicReplaceCount");
            }

        }
        public string Operation
        {
            get
            {
                return _operation;
            }
            set
            {
                _operation = value;
                base.OnPropertyChanged("Operation");
            }
        }

        /// <summary>
        /// A plain auto-property beside Operation; it raises no notification and is never copied
        /// from Operation inside this class.
        /// </summary>
        public string OldOperation { get; set; }


        /// <summary>
        /// No is stored as given and is separate from both Music_Id and Music_No.
        /// </summary>
        public int No
        {
            get
            {
                return _no;
            }
            set
            {
                _no = value;
                base.OnPropertyChanged("No");
            }
        }
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                base.OnPropertyChanged("IsChecked");
            }
        }

        public bool IsChecked_Cen
        {
            get
            {
                return _isChecked_cen;
            }
            set
            {
                _isChecked_cen = value;
                base.OnPropertyChanged("IsChecked_Cen");
            }
        }
        public int Music_Id
        {
            get
            {
                return _musicId;
            }
            set
            {
                _musicId = value;
                base.OnPropertyChanged("Music_Id");
            }
        }

        public string Music_No
        {
            get
            {
                return _musicNo;
            }
            set
            {
                _musicNo = value;
                base.OnPropertyChanged("Music_No");
            }
        }


        public string Music_Caption
        {
            get
            {
                return _musicCaption;
            }
            set
            {
                _musicCaption = value;
                base.OnPropertyChanged("Music_Caption");
            }
        }

        public string Music_Singer
        {
            get
            {
                return _musicSinger;
            }
            set
            {
                _musicSinger = value;
                base.OnPropertyChanged("Music_Singer");
            }
        }

        public string Music_Language
        {
            get
            {
                return _language;
            }
            set
            {
                _language = value;
                base.OnPropertyChanged("Music_Language");
            }
        }
        public string Music_Type
        {
            get
            {
                return _musicType;
            }
            set
            {
                _musicType = value;
                base.OnPropertyChanged("Music_Type");
            }
        }

        /// <summary>
        /// The getter maps the stored code to a label. "0" gives MV, "1" gives the concert label
        /// 演唱会, "2" gives 流水影, and any other value, including null, gives an empty string. Writing
        /// "1" therefore reads back as the label, not "1".
        /// </summary>
        public string Music_VideoType
        {
            get
            {
                string strVedieotype = "";


                switch (this._videoType)
                {

                    case "0":
                        strVedieotype = "MV";
                        break;
                    case "1":
                        strVedieotype = "演唱会";
                        break;
                    case "2":
                        strVedieotype = "流水影";
                        break;
                    // Unknown codes fall through, and the empty initial string is returned.
                    default: break;
                }
                return strVedieotype;
            }
            set
            {
                this._videoType = value;
                base.OnPropertyChanged("Music_VideoType");
            }
        }

        /// <summary>
        /// Keeps the raw code; Music_IsHd shows it as a label and Music_ishd_int as a number.
        /// </summary>
        private string _music_IsHd;
        public string Music_IsHd
        {
            get
            {
                // Only the exact string "1" counts as HD; null, "0", " 1" or any other text give
                // the standard-definition label.
                return (this._music_IsHd == "1") ? "高清" : "普清";
            }
            // Stores without notification, so neither Music_IsHd nor Music_ishd_int is announced
            // when the code changes.
            set { this._music_IsHd = value; }
        }
        public int Music_ishd_int
        {
            get
            {
                // Converts the raw stored code, not the display label, through
                // ValidHelper.TryToInt with -1 as its second argument. It has no setter.
                return ValidHelper.TryToInt(this._music_IsHd, -1);
            }
        }

        public int Music_DownLoadCount
        {
            get
            {
                return _downloadCount;
            }
            set
            {
                _downloadCount = value;
                base.OnPropertyChanged("Music_DownLoadCount");
            }
        }
        /// <summary>
        /// Both the version and its date are plain strings; the date text is never parsed or
        /// checked.
        /// </summary>
        public string Music_LastVersion
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
                base.OnPropertyChanged("Music_LastVersion");
            }
        }

        public string Music_LastVersionDate
        {
            get
            {
                return _versionDate;
            }
            set
            {
                _versionDate = value;
                base.OnPropertyChanged("Music_LastVersionDate");
            }
        }


        /// <summary>
        /// Stored as any string; nothing here checks that it names a colour.
        /// </summary>
        public string NumColor
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
                base.OnPropertyChanged("NumColor");
            }
        }

        private string _hot;
        public string Hot
        {
            get
            {
                return _hot;
            }
            set
            {
                _hot = value;
                base.OnPropertyChanged("Hot");
            }
        }

        private string _showtime;
        public string ShowTime
        {
            get
            {
                return _showtime;
            }
            set
            {
                _showtime = value;
                base.OnPropertyChanged("ShowTime");
            }
        }

        private string _musicStatus;
        public string MusicStatus
        {
            get
            {
                return _musicStatus;
            }
            set
            {
                _musicStatus = value;
                base.OnPropertyChanged("MusicStatus");
            }
        }


        private string _musicvideoformat;
        public string Music_VideoFormat
        {
            get
            {
                return _musicvideoformat;
            }
            set
            {
                _musicvideoformat = value;
                base.OnPropertyChanged("Music_VideoFormat");
            }
        }
        private string _musicZtrack;
        public string Music_ZTrack
        {
            get
            {
                return _musicZtrack;
            }
            set
            {
                _musicZtrack = value;
                base.OnPropertyChanged("Music_ZTrack");
            }
        }
        private string _musicYtrack;
        public string Music_YTrack
        {
            get
            {
                return _musicYtrack;
            }
            set
            {
                _musicYtrack = value;
                base.OnPropertyChanged("Music_YTrack");
            }
        }

        private int _musicVolume;
        public int Music_Volume
        {
            get
            {
                return _musicVolume;
            }
            set
            {
                _musicVolume = value;
                base.OnPropertyChanged("Music_Volume");
            }
        }

        private string _musicZwf;

        public string Music_Zwf
        {
            get
            {
                return _musicZwf;
            }
            set
            {
                _musicZwf = value;
                base.OnPropertyChanged("Music_Zwf");
            }
        }
        /// <summary>
        /// Music_Bihua is an int and Music_Stroke a string; the two are stored separately and never
        /// converted into each other.
        /// </summary>
        private int _musicBihua;
        public int Music_Bihua
        {
            get
            {
                return _musicBihua;
            }
            set
            {
                _musicBihua = value;
                base.OnPropertyChanged("Music_Bihua");
            }
        }
        private string _musicStroke;
        public string Music_Stroke
        {
            get
            {
                return _musicStroke;
            }
            set
            {
                _musicStroke = value;
                base.OnPropertyChanged("Music_Stroke");
            }
        }

        /// <summary>
        /// These auto-properties store values without any change notification, so changes made
        /// after binding are not announced.
        /// </summary>
        public bool Music_IsReplace { get; set; }
        public bool IsSinger { get; set; }
        public long Music_Size { get; set; }
        public string Music_Md5Code { get; set; }

        /// <summary>
        /// Backs Music_Auth near the top of the class.
        /// </summary>
        private int _music_Auth;

        private string _import;
        public string ServerImport
        {
            get { return this._import; }
            set
            {
                this._import = value;
                base.OnPropertyChanged("ServerImport");
            }
        }
        private string _cloudnumber;
        /// <summary>
        /// The getter ignores _cloudnumber and derives its text from Music_IsOften alone: true
        /// gives an empty string and false gives the cold-song label. The setter still stores into
        /// _cloudnumber and raises ColdNumber, but what is read back depends only on Music_IsOften.
        /// </summary>
        public string ColdNumber
        {
            get
            {
                if (this.Music_IsOften)
                {
                    return "";
                }
                else
                {
                    return "冷门歌曲";
                }
            }
            set
            {
                this._cloudnumber = value;
                base.OnPropertyChanged("ColdNumber");
            }

        }

        /// <summary>
        /// An auto-property, so changing it announces nothing for ColdNumber; the label is re-read
        /// only on a ColdNumber notification or a rebind.
        /// </summary>
        public bool Music_IsOften { get; set; }

        public int Music_Unixtime { get; set; }

        public bool Music_IsOftenNew { get; set; }
        public int Music_Count { get; set; }

        public int ClientBury { get; set; }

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
    /// Carries a song id as a string plus an Operation value that announces its changes.
    /// </summary>
    public class PriorityMusic : BaseModel
    {
        public string Music_id { get; set; }

        /// <summary>
        /// The backing field is public, so code that writes it directly bypasses the Operation
        /// notification; write through the property when a view is bound.
        /// </summary>
        public string _operation;
        public string Operation
        {
            get
            {
                return this._operation;
            }
            set
            {
                this._operation = value;
                base.OnPropertyChanged("Operation");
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
    /// Plain counters and a timestamp with no notification; each int starts at 0 and lasttime at
    /// DateTime.MinValue until assigned.
    /// </summary>
    public class MusicInfoState
    {
        public int replace { get; set; }
        public int newtotal { get; set; }
        public int cloudtotal { get; set; }
        public int localtotal { get; set; }

        public int total { get; set; }

        public int recordtotal { get; set; }

        public DateTime lasttime { get; set; }
    }


    /// <summary>
    /// [Serializable] lets runtime serializers that honour the attribute, such as BinaryFormatter,
    /// write the auto-property backing fields of this type.
    /// </summary>
    [Serializable]
    public class Media_meta
    {
        public int media_serialno { get; set; }
        public string media_info { get; set; }
        public int media_islocal { get; set; }
    }

    /// <summary>
    /// Serializable like Media_meta; all four values are strings, so any numeric meaning has to be
    /// parsed by callers.
    /// </summary>
    [Serializable]
    public class MediaMetaInfo
    {
        public string media_no { get; set; }
        public string media_audiotype { get; set; }
        public string media_videotype { get; set; }
        public string media_videorate { get; set; }
    }





    /// <summary>
    /// no is a string while mid and groupid are ints; Ischangedriver defaults to false.
    /// </summary>
    public class MusicInfo
    {
        public int mid { get; set; }
        public string no { get; set; }
        public int groupid { get; set; }
        public string name { get; set; }
        public string actor { get; set; }
        public int isreplace { get; set; }

        public string savepath { get; set; }
        public bool Ischangedriver { get; set; }
    }

    /// <summary>
    /// music_no is an int here, while ShowMusic.Music_No is a string, so moving a number between
    /// them needs a conversion.
    /// </summary>
    public class Cloud_LocalDelMusicModel
    {
        public int id { get; set; }
        public int music_no { get; set; }
        public string filesave { get; set; }
        public int groupid { get; set; }
        public int mtype { get; set; }
    }
}
