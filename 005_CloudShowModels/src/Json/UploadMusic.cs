/*
 * Serializable record of one uploaded song: id, name, singer, storage path, uploader id, date,
 * size, state, a record string, theme and language. Every value is a protected field behind a
 * get/set property with no checks, so subclasses may also write the fields directly.
 */
using System;

namespace Cloud.ShowModels.Json
{
    [Serializable]
    public class UploadMusic
    {
        protected int upload_Id;
        protected string upload_Name;
        protected string upload_Singer;
        protected string upload_Path;
        protected int upload_Uid;
        protected DateTime upload_Date;
        protected long upload_Size;
        protected int upload_State;
        protected string upload_Record;
        protected string upload_Theme;
        protected string upload_Language;

        public UploadMusic()
        { }

        public int Upload_Id
        {
            get { return upload_Id; }
            set { upload_Id = value; }
        }
        public string Upload_Name
        {
            get { return upload_Name; }
            set { upload_Name = value; }
        }
        public string Upload_Singer
        {
            get { return upload_Singer; }
            set { upload_Singer = value; }
        }
        public string Upload_Path
        {
            get { return upload_Path; }
            set { upload_Path = value; }
        }
        public int Upload_Uid
        {
            get { return upload_Uid; }
            set { upload_Uid = value; }
        }
        /// <summary>
        /// Reads as DateTime.MinValue until assigned.
        /// </summary>
        public DateTime Upload_Date
        {
            get { return upload_Date; }
            set { upload_Date = value; }
        }
        /// <summary>
        /// Size is a long, so files past the Int32 limit of about 2 GB still fit.
        /// </summary>
        public long Upload_Size
        {
            get { return upload_Size; }
            set { upload_Size = value; }
        }
        /// <summary>
        /// Upload_State is a plain int, and no values are defined here.
        /// </summary>
        public int Upload_State
        {
            get { return upload_State; }
            set { upload_State = value; }
        }
        public string Upload_Record
        {
            get { return upload_Record; }
            set { upload_Record = value; }
        }
        public string Upload_Theme
        {
            get { return upload_Theme; }
            set { upload_Theme = value; }
        }
        public string Upload_Language
        {
            get { return upload_Language; }
            set { upload_Language = value; }
        }
    }
}
