/*
 * Smaller song record with number, caption, one singer string, style, class, language, star,
 * download count and new flag. Its properties are plain pass-throughs, several sharing names and
 * types with Music so those values copy across directly.
 */
using Cloud.ShowModels;
using System;


namespace Cloud.ShowModels.Json
{
    [Serializable]
    public class MusicClient
    {
        protected int music_No;
        protected string music_Caption;
        protected bool music_IsNew;
        protected DateTime music_LastVersionDate;
        protected int music_Star;

        public MusicClient()
        { }

        /// <summary>
        /// Holds all singers in one string, unlike Music's four separate name slots.
        /// </summary>
        public string Music_Singer { get; set; }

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

        /// <summary>
        /// 曲风
        /// </summary>
        public string Music_Type { get; set; }

        public bool Music_IsNew
        {
            get { return music_IsNew; }
            set { music_IsNew = value; }
        }
        public DateTime Music_LastVersionDate
        {
            get { return music_LastVersionDate; }
            set { music_LastVersionDate = value; }
        }

        public int Music_Star
        {
            get { return music_Star; }
            set { music_Star = value; }
        }

        public string Music_Language { get; set; }

        public string Music_ReplaceDesc
        {
            get;
            set;
        }

        /// <summary>
        /// 分类
        /// </summary>
        public string Music_Class { get; set; }

        public int Music_DownLoadCount { get; set; }

        /// <summary>
        /// The language number and the Music_Language text are set separately, and nothing keeps
        /// them in step.
        /// </summary>
        public int Music_LanguageType { get; set; }
    }
}
