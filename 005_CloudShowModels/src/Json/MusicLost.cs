/*
 * Records a song reported as missing: name, singer, language, theme, other notes, creation date,
 * state, source store, info type and a handling note. Protected fields are exposed through plain
 * get/set properties, and three auto-properties hold the store and handling data.
 */
using System;

namespace Cloud.ShowModels.Json
{
    [Serializable]
    public class MusicLost
    {
        protected int iD;
        protected string music_Name;
        protected string music_Singer;
        protected string music_Language;
        protected string music_Theme;
        protected string other;
        protected DateTime createDate;
        /// <summary>
        /// createUser, lastAlterUser and lastAlterDate have no property, so only this class or a
        /// subclass can set them. Binary serialization under [Serializable] still stores them.
        /// </summary>
        protected int createUser;
        protected int music_State;
        protected int lastAlterUser;
        protected DateTime lastAlterDate;

        public MusicLost()
        { }

        public int ID
        {
            get { return iD; }
            set { iD = value; }
        }

        public string Music_Name
        {
            get { return music_Name; }
            set { music_Name = value; }
        }

        public string Music_Singer
        {
            get { return music_Singer; }
            set { music_Singer = value; }
        }

        public string Music_Language
        {
            get { return music_Language; }
            set { music_Language = value; }
        }

        public string Music_Theme
        {
            get { return music_Theme; }
            set { music_Theme = value; }
        }

        public string Other
        {
            get { return other; }
            set { other = value; }
        }

        /// <summary>
        /// If unset, CreateDate reads as DateTime.MinValue.
        /// </summary>
        public DateTime CreateDate
        {
            get { return createDate; }
            set { createDate = value; }
        }

        public int Music_State
        {
            get { return music_State; }
            set { music_State = value; }
        }

        /// <summary>
        /// 来源编号
        /// </summary>
        public int StoreId { get; set; }

        /// <summary>
        /// 信息类型
        /// </summary>
        public int InfoType { get; set; }

        /// <summary>
        /// 处理说明
        /// </summary>
        public string HandleInfo { get; set; }
    }
}
