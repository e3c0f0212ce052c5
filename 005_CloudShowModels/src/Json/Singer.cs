/*
 * Serializable singer record holding an id, head image, name and a second name, pinyin and jianpin
 * spellings, type name, creation date, a deletion flag, and a hot marker with the date it was set.
 * Each value is a protected field behind a plain property, except Singer_Name2, which is an
 * auto-property.
 */
using System;

namespace Cloud.ShowModels.Json
{
    [Serializable]
    public class Singer
    {
        protected int singer_Id;
        protected string singer_Head;
        protected string singer_Name;
        protected string singer_PinYin;
        protected string singer_JianPin;
        protected string singer_TypeName;
        protected DateTime singer_CreateDate;
        protected int singer_DelFlag;
        protected bool isHot;
        protected DateTime hotSetDate;

        public Singer()
        { }

        public int Singer_Id
        {
            get { return singer_Id; }
            set { singer_Id = value; }
        }
        public string Singer_Head
        {
            get { return singer_Head; }
            set { singer_Head = value; }
        }
        public string Singer_Name
        {
            get { return singer_Name; }
            set { singer_Name = value; }
        }

        /// <summary>
        /// 歌手名称繁体
        /// </summary>
        public string Singer_Name2 { get; set; }

        public string Singer_PinYin
        {
            get { return singer_PinYin; }
            set { singer_PinYin = value; }
        }

        public string Singer_JianPin
        {
            get { return singer_JianPin; }
            set { singer_JianPin = value; }
        }
        public string Singer_TypeName
        {
            get { return singer_TypeName; }
            set { singer_TypeName = value; }
        }
        public DateTime Singer_CreateDate
        {
            get { return singer_CreateDate; }
            set { singer_CreateDate = value; }
        }
        /// <summary>
        /// Singer_DelFlag is an int, and nothing here gives its values a meaning or restricts them.
        /// </summary>
        public int Singer_DelFlag
        {
            get { return singer_DelFlag; }
            set { singer_DelFlag = value; }
        }

        /// <summary>
        /// IsHot and HotSetDate are set separately, so nothing updates the date when the flag
        /// changes.
        /// </summary>
        public bool IsHot
        {
            get { return isHot; }
            set { isHot = value; }
        }

        public DateTime HotSetDate
        {
            get { return hotSetDate; }
            set { hotSetDate = value; }
        }
    }
}
