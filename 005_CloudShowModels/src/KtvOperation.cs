/*
 * Data carriers for importing karaoke media, all of which store values exactly as given, with no
 * validation or parsing. KaraokImportMedia holds one song row under import: its titles, language,
 * themes, up to four singers, track and format settings, and the status, colour, error text and
 * source line that describe how the import went. Its Media property points at a KaraokMedias,
 * whose MusicNo is derived on each read as the lower-cased file name of MediaFilePath. For
 * example, "media/AB12.MPG" yields "ab12.mpg", and reading it with no path set throws a
 * NullReferenceException. KaraokMediaField describes a field by name, type and length, and
 * KaraokActor holds one singer's details.
 */
using System;

namespace Cloud.ShowModels
{
    /// <summary>
    /// ktv导入媒体
    /// </summary>
    public class KaraokImportMedia
    {
        /// <summary>
        /// 导入媒体状态
        /// </summary>
        public string MusicInfo { set; get; }
        /// <summary>
        /// Backing field for Music_Name. Like most backing fields in this class it starts null, so
        /// an unset name reads back as null rather than an empty string.
        /// </summary>
        private string _music_Name;
        /// <summary>
        /// 名字
        /// </summary>
        public string Music_Name
        {
            set
            {
                _music_Name = value;
            }
            get
            {
                return _music_Name;
            }
        }
        /// <summary>
        /// Music_Language and Music_LanguageType further down are independent values. Setting one
        /// never changes the other, so code that needs both must fill each one.
        /// </summary>
        private string _music_language;
        /// <summary>
        /// 语言
        /// </summary>
        public string Music_Language
        {
            set
            {
                _music_language = value;
            }
            get
            {
                return _music_language;
            }
        }

        /// <summary>
        /// Themes have two fixed slots. A song with only one theme leaves Music_Theme2 null, and
        /// there is no slot for a third theme.
        /// </summary>
        private string _music_Theme1;
        /// <summary>
        /// 主题1
        /// </summary>
        public string Music_Theme1
        {
            set
            {
                _music_Theme1 = value;
            }
            get
            {
                return _music_Theme1;
            }
        }

        private string _music_Theme2;
        /// <summary>
        /// 主题2
        /// </summary>
        public string Music_Theme2
        {
            set
            {
                _music_Theme2 = value;
            }
            get
            {
                return _music_Theme2;
            }
        }

        /// <summary>
        /// First of four singer slots. Slot 1 uses explicit backing fields while slots 2 to 4 use
        /// auto-properties, but all of them behave the same way. Each slot is a group of name,
        /// type, abbreviated pinyin, full pinyin and sid that share a number. Nothing keeps a group
        /// together, so callers must keep the numbers aligned.
        /// </summary>
        private string _sName1;
        /// <summary>
        /// 歌手1
        /// </summary>
        public string SName1
        {
            set
            {
                _sName1 = value;
            }
            get
            {
                return _sName1;
            }
        }

        /// <summary>
        /// Singer type is kept as free text. It is not parsed or checked against any list of types.
        /// </summary>
        private string _sType1;
        /// <summary>
        /// 歌手类型1
        /// </summary>
        public string SType1
        {
            set
            {
                _sType1 = value;
            }
            get
            {
                return _sType1;
            }
        }

        /// <summary>
        /// SJp1 and SPy1 are supplied by the caller. Nothing in this class derives either pinyin
        /// form from SName1, so changing the name does not update them.
        /// </summary>
        private string _sJp1;
        /// <summary>
        /// 歌手简拼1
        /// </summary>
        public string SJp1
        {
            set
            {
                _sJp1 = value;
            }
            get
            {
                return _sJp1;
            }
        }

        private string _sPy1;
        /// <summary>
        /// 歌手拼音1
        /// </summary>
        public string SPy1
        {
            set
            {
                _sPy1 = value;
            }
            get
            {
                return _sPy1;
            }
        }
        /// <summary>
        /// 歌手姓名
        /// </summary>
        public string SName2 { set; get; }
        /// <summary>
        /// 歌手类型2
        /// </summary>
        public string SType2 { set; get; }
        /// <summary>
        /// 歌手简拼2
        /// </summary>
        public string SJp2 { set; get; }
        /// <summary>
        /// 歌手拼音2
        /// </summary>
        public string SPy2 { set; get; }

        /// <summary>
        /// 歌手姓名
        /// </summary>
        public string SName3 { set; get; }
        /// <summary>
        /// 歌手类型3
        /// </summary>
        public string SType3 { set; get; }
        /// <summary>
        /// 歌手简拼3
        /// </summary>
        public string SJp3 { set; get; }
        /// <summary>
        /// 歌手拼音3
        /// </summary>
        public string SPy3 { set; get; }
        /// <summary>
        /// 歌手姓名
        /// </summary>
        public string SName4 { set; get; }
        /// <summary>
        /// 歌手类型4
        /// </summary>
        public string SType4 { set; get; }
        /// <summary>
        /// 歌手简拼4
        /// </summary>
        public string SJp4 { set; get; }
        /// <summary>
        /// 歌手拼音4
        /// </summary>
        public string SPy4 { set; get; }

        /// <summary>
        /// 歌手ID
        /// </summary>
        public string sid1 { set; get; }
        /// <summary>
        /// 歌手ID
        /// </summary>
        public string sid2 { set; get; }
        /// <summary>
        /// 歌手ID
        /// </summary>
        public string sid3 { set; get; }
        /// <summary>
        /// 歌手ID
        /// </summary>
        public string sid4 { set; get; }


        /// <summary>
        /// Format is a free-form string, and no extension or codec value is checked.
        /// </summary>
        private string _music_Format;
        /// <summary>
        /// 格式
        /// </summary>
        public string Music_Format
        {
            set
            {
                _music_Format = value;
            }
            get
            {
                return _music_Format;
            }
        }

        /// <summary>
        /// This field has no access modifier, which C# treats as private, the same as the other
        /// backing fields.
        /// </summary>
        string _music_ZTrack;
        /// <summary>
        /// 正声
        /// </summary>
        public string Music_ZTrack
        {
            set
            {
                _music_ZTrack = value;
            }
            get
            {
                return _music_ZTrack;
            }
        }

        /// <summary>
        /// Music_ZTrack and Music_YTrack hold the two track settings as strings. Any numeric
        /// meaning is left to the code that reads them.
        /// </summary>
        private string _music_YTrack;
        /// <summary>
        /// 原声
        /// </summary>
        public string Music_YTrack
        {
            set
            {
                _music_YTrack = value;
            }
            get
            {
                return _music_YTrack;
            }
        }

        /// <summary>
        /// Music_No is stored independently of Media.MusicNo. Nothing here compares or copies one
        /// to the other, so this class does not detect a mismatch between them.
        /// </summary>
        private string _music_No;
        /// <summary>
        /// 编号
        /// </summary>
        public string Music_No
        {
            set
            {
                _music_No = value;
            }
            get
            {
                return _music_No;
            }
        }

        private string _music_VideoType;
        /// <summary>
        /// 视频类型
        /// </summary>
        public string Music_VideoType
        {
            set
            {
                _music_VideoType = value;
            }
            get
            {
                return _music_VideoType;
            }
        }

        /// <summary>
        /// Volume is held as text, so "80" and "abc" are accepted alike, with no range check or
        /// conversion.
        /// </summary>
        private string _music_VolumeVal;
        /// <summary>
        /// 音量
        /// </summary>
        public string Music_VolumeVal
        {
            set
            {
                _music_VolumeVal = value;
            }
            get
            {
                return _music_VolumeVal;
            }
        }

        private string _music_AudioType;
        /// <summary>
        /// 音频类型
        /// </summary>
        public string Music_AudioType
        {
            set
            {
                _music_AudioType = value;
            }
            get
            {
                return _music_AudioType;
            }
        }

        private string _music_JianPin;
        /// <summary>
        /// 简拼
        /// </summary>
        public string Music_JianPin
        {
            set
            {
                _music_JianPin = value;
            }
            get
            {
                return _music_JianPin;
            }
        }

        private string _music_LanguageType;
        /// <summary>
        /// 语言类型
        /// </summary>
        public string Music_LanguageType
        {
            set
            {
                _music_LanguageType = value;
            }
            get
            {
                return _music_LanguageType;
            }
        }

        /// <summary>
        /// Music_BiHua and Music_Stroke have the same description in their comments, yet they are
        /// separate fields. Each keeps its own value, and neither setter updates the other.
        /// </summary>
        private string _music_BiHua;
        /// <summary>
        /// 笔划
        /// </summary>
        public string Music_BiHua
        {
            set
            {
                _music_BiHua = value;
            }
            get
            {
                return _music_BiHua;
            }
        }

        private string _music_Stroke;
        /// <summary>
        /// 笔画
        /// </summary>
        public string Music_Stroke
        {
            set
            {
                _music_Stroke = value;
            }
            get
            {
                return _music_Stroke;
            }
        }

        /// <summary>
        /// The new-song flag is a string, whereas Music_IsReplace and Music_IsOften below are
        /// bools. No fixed spelling for true or false is enforced here, so readers must compare the
        /// text they expect.
        /// </summary>
        private string _music_IsNew;
        /// <summary>
        /// 是否新歌曲
        /// </summary>
        public string Music_IsNew
        {
            set
            {
                _music_IsNew = value;
            }
            get
            {
                return _music_IsNew;
            }
        }
        /// <summary>
        /// 歌曲文件名
        /// </summary>
        public string Music_Zwf { set; get; }
        /// <summary>
        /// 是否高清
        /// </summary>
        public string Music_IsHD { set; get; }

        /// <summary>
        /// Full pinyin of the title, paired with Music_JianPin. Both are set by the caller rather
        /// than derived from Music_Name.
        /// </summary>
        private string _music_PinYin;
        /// <summary>
        /// 拼音
        /// </summary>
        public string Music_PinYin
        {
            set
            {
                _music_PinYin = value;
            }
            get
            {
                return _music_PinYin;
            }
        }

        /// <summary>
        /// The replacement description is free text kept alongside Music_IsReplace. Nothing here
        /// requires it to be set when that flag is true.
        /// </summary>
        private string _music_ReplaceDesc;
        /// <summary>
        /// 替换说明
        /// </summary>
        public string Music_ReplaceDesc
        {
            set
            {
                _music_ReplaceDesc = value;
            }
            get
            {
                return _music_ReplaceDesc;
            }
        }

        /// <summary>
        /// Unlike the other backing fields, this one starts as an empty string, so Music_Humming
        /// reads "" rather than null until it is set. Assigning null afterwards still stores null,
        /// because the setter does not guard against it.
        /// </summary>
        private string _music_Humming = "";
        public string Music_Humming
        {
            set
            {
                _music_Humming = value;
            }
            get
            {
                return _music_Humming;
            }
        }
        /// <summary>
        /// The version is kept as a string. An ordinal comparison of two versions therefore
        /// compares text, so "10" sorts before "9".
        /// </summary>
        private string _music_Version;
        /// <summary>
        /// 版本号
        /// </summary>
        public string Music_Version
        {
            set { _music_Version = value; }
            get { return _music_Version; }
        }
        /// <summary>
        /// 大小
        /// </summary>
        public string Music_Size { set; get; }

        /// <summary>
        /// 所属源
        /// </summary>
        public int Music_Depot { set; get; }

        /// <summary>
        /// 是否替换
        /// </summary>
        public bool Music_IsReplace { set; get; }

        /// <summary>
        /// 歌词
        /// </summary>
        public string Music_Lyric { set; get; }

        /// <summary>
        /// 是否为常唱
        /// </summary>
        public bool Music_IsOften { set; get; }

        /// <summary>
        /// 当前导入的颜色
        /// </summary>
        public string Color { set; get; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrMsg { set; get; }
        
        /// <summary>
        /// 在XML层数据
        /// </summary>
        public string Line { set; get; }
        
        /// <summary>
        /// 媒体文件
        /// </summary>
        public KaraokMedias Media { set; get; }
    }
    /// <summary>
    /// Ktv媒体
    /// </summary>
    public class KaraokMedias
    {
        /// <summary>
        /// 媒体名
        /// </summary>
        public String MediaNo { set; get; }
        /// <summary>
        /// 媒体ID
        /// </summary>
        public string MediaId { set; get; }
        /// <summary>
        /// 媒体文件路径
        /// </summary>
        public string MediaFilePath { set; get; }
        /// <summary>
        /// 媒体组ID
        /// </summary>
        public string GroupId { set; get; }
        /// <summary>
        /// KTV媒体归类ID
        /// </summary>
        public string ManageID { set; get; }
        /// <summary>
        /// 文件名
        /// </summary>
        public string Lyric { set; get; }
        /// <summary>
        /// 媒体编号
        /// </summary>
        public string MusicNo { get { return System.IO.Path.GetFileName(MediaFilePath).ToLower(); } }
    }
    /// <summary>
    /// Ktv媒体字段
    /// </summary>
    public class KaraokMediaField
    {
        /// <summary>
        /// 字段名
        /// </summary>
        public String Name { set; get; }
        /// <summary>
        /// 字段类型
        /// </summary>
        public Type FieldType { set; get; }
        /// <summary>
        /// 字段长度
        /// </summary>
        public int Length { set; get; }
    }
    /// <summary>
    /// 歌星信息
    /// </summary>
    public class KaraokActor
    {
        /// <summary>
        /// 歌星编号
        /// </summary>
        public string Actor_no { set; get; }

        /// <summary>
        /// 歌星名字
        /// </summary>
        public string Actor_name { set; get; }

        /// <summary>
        /// 歌星类型
        /// </summary>
        public string Actor_typename { set; get; }

        /// <summary>
        /// 歌星照片
        /// </summary>
        public string Actor_photo { set; get; }

        /// <summary>
        /// 歌星简拼
        /// </summary>
        public string Actor_jianpin { set; get; }

        /// <summary>
        /// 歌星拼音
        /// </summary>
        public string Actor_pinyin { set; get; }
    }
}
