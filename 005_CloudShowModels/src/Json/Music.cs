/*
 * Describes one song with its id, number, caption, up to four singer ids and names, spelling and
 * track fields, formats, counts, flags and version data. Most values sit in protected fields
 * wrapped by plain get/set properties, a few are auto-properties, and no accessor checks or
 * converts anything. Because the class is [Serializable], binary serialization stores the fields
 * themselves, so renaming a field changes the stored shape even when the property name stays.
 */
using System;

namespace Cloud.ShowModels.Json
{
    [Serializable]
    public class Music
    {
        /// <summary>
        /// Protected fields are reachable from subclasses, which can bypass the properties. They
        /// hold 0, null, false or DateTime.MinValue until set.
        /// </summary>
        protected int music_Id;
        protected int music_No;
        protected string music_Caption;
        /// <summary>
        /// Singer ids come in four slots, spelled as the first slot, then Tow, Three and Four. The
        /// singer name fields below use the same four slots.
        /// </summary>
        protected int music_SingerID;
        protected int music_SingerTowID;
        protected int music_SingerThreeID;
        protected int music_SingerFourID;
        protected string music_PinYin;
        protected string music_JianPin;
        protected int music_VideoType;
        protected string music_AudioFormat;
        protected string music_ZTrack;
        protected string music_YTrack;
        protected int music_Volume;
        protected string music_Stroke;
        protected int music_Bihua;
        protected string music_Zwf;
        protected int music_DownLoadCount;
        protected int music_Demand;
        protected bool music_IsNew;
        protected bool music_ISHD;
        protected string music_VideoFormat;
        protected int music_State;
        /// <summary>
        /// Version is a double here, while AnsyMusic keeps Music_LastVersion as a string.
        /// </summary>
        protected double music_LastVersion;
        protected DateTime music_LastVersionDate;
        protected bool music_isoften;
        /// <summary>
        /// music_replaceType and music_Size have no property, so only this class or a subclass
        /// reads them. Music_IsReplace below is a separate auto-property.
        /// </summary>
        protected int music_replaceType;
        protected double music_Size;
        protected int music_Star;
        protected string music_Humming;
        protected string music_SingerName;
        protected string music_SingerNameTow;
        protected string music_SingerNameThree;
        protected string music_SingerNameFour;

        /// <summary>
        /// The four file-name values are auto-properties with the same names as in AnsyMusic.
        /// </summary>
        public string Music_Normal1 { get; set; }
        public string Music_Normal2 { get; set; }
        public string Music_3d1 { get; set; }
        public string Music_3d2 { get; set; }

        public Music()
        { }

        public string Music_SingerName
        {
            get { return music_SingerName; }
            set { music_SingerName = value; }
        }

        /// <summary>
        /// The public name spells Two while its field spells Tow, and the id property
        /// Music_SingerTowID keeps Tow. Code matching names across them must not assume one
        /// spelling.
        /// </summary>
        public string Music_SingerNameTwo
        {
            get { return music_SingerNameTow; }
            set { music_SingerNameTow = value; }
        }

        public string Music_SingerNameThree
        {
            get { return music_SingerNameThree; }
            set { music_SingerNameThree = value; }
        }

        public string Music_SingerNameFour
        {
            get { return music_SingerNameFour; }
            set { music_SingerNameFour = value; }
        }

        public int Music_Id
        {
            get { return music_Id; }
            set { music_Id = value; }
        }
        public int Music_No
        {
            get { return music_No; }
            set { music_No = value; }
        }
        public string Music_Caption
        {
            get { return music_Caption; }
            set { music_Caption = value; }
        }
        public int Music_SingerID
        {
            get { return music_SingerID; }
            set { music_SingerID = value; }
        }
        public int Music_SingerTowID
        {
            get { return music_SingerTowID; }
            set { music_SingerTowID = value; }
        }
        public int Music_SingerThreeID
        {
            get { return music_SingerThreeID; }
            set { music_SingerThreeID = value; }
        }
        public int Music_SingerFourID
        {
            get { return music_SingerFourID; }
            set { music_SingerFourID = value; }
        }
        public string Music_PinYin
        {
            get { return music_PinYin; }
            set { music_PinYin = value; }
        }
        public string Music_JianPin
        {
            get { return music_JianPin; }
            set { music_JianPin = value; }
        }
        public int Music_VideoType
        {
            get { return music_VideoType; }
            set { music_VideoType = value; }
        }
        public string Music_AudioFormat
        {
            get { return music_AudioFormat; }
            set { music_AudioFormat = value; }
        }
        public string Music_ZTrack
        {
            get { return music_ZTrack; }
            set { music_ZTrack = value; }
        }
        public string Music_YTrack
        {
            get { return music_YTrack; }
            set { music_YTrack = value; }
        }
        public int Music_Volume
        {
            get { return music_Volume; }
            set { music_Volume = value; }
        }
        public string Music_Stroke
        {
            get { return music_Stroke; }
            set { music_Stroke = value; }
        }
        public int Music_Bihua
        {
            get { return music_Bihua; }
            set { music_Bihua = value; }
        }
        public string Music_Zwf
        {
            get { return music_Zwf; }
            set { music_Zwf = value; }
        }
        public int Music_DownLoadCount
        {
            get { return music_DownLoadCount; }
            set { music_DownLoadCount = value; }
        }
        public int Music_Demand
        {
            get { return music_Demand; }
            set { music_Demand = value; }
        }
        public bool Music_IsNew
        {
            get { return music_IsNew; }
            set { music_IsNew = value; }
        }
        public string Music_VideoFormat
        {
            get { return music_VideoFormat; }
            set { music_VideoFormat = value; }
        }
        /// <summary>
        /// State is an int here but a bool in AnsyMusic, so copying between them needs an explicit
        /// mapping.
        /// </summary>
        public int Music_State
        {
            get { return music_State; }
            set { music_State = value; }
        }
        public double Music_LastVersion
        {
            get { return music_LastVersion; }
            set { music_LastVersion = value; }
        }
        /// <summary>
        /// Left unset, it reads as DateTime.MinValue, not null.
        /// </summary>
        public DateTime Music_LastVersionDate
        {
            get { return music_LastVersionDate; }
            set { music_LastVersionDate = value; }
        }
        public bool Music_IsOften
        {
            get { return music_isoften; }
            set { music_isoften = value; }
        }

        public int Music_Star
        {
            get { return music_Star; }
            set { music_Star = value; }
        }

        public string Music_Humming
        {
            get { return music_Humming; }
            set { music_Humming = value; }
        }

        /// <summary>
        /// Music_LanguageType and Music_Language are independent auto-properties; nothing keeps the
        /// number and the text in step.
        /// </summary>
        public int Music_LanguageType { get; set; }

        public string Music_Language { get; set; }

        public string Music_ReplaceDesc
        {
            get;
            set;
        }

        public string Music_Lyric { get; set; }

        public bool Music_IsHD
        {
            get { return music_ISHD; }
            set { music_ISHD = value; }
        }
        public bool Music_IsReplace { get; set; }
        /// <summary>
        /// Music_UnixTime differs in case from AnsyMusic.Music_Unixtime, which matters to any
        /// case-sensitive name match.
        /// </summary>
        public long Music_UnixTime { get; set; }
    }
}
