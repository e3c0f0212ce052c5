/*
 * DeleteMusic is a plain record of one song change with a numeric type code. ShowDeleteMusic is a
 * display model derived from BaseModel: its setters store the value and then raise
 * OnPropertyChanged with the property's own name, so bound views refresh. It supplies no validated
 * properties and no validation errors.
 */
using System;
using Common.com;
using System.Xml.Serialization;

namespace Cloud.ShowModels
{
    public class DeleteMusic
    {
        /// <summary>
        /// The type code follows the list in its comment, but nothing here rejects other values.
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// 歌曲编号
        /// </summary>
        public string no { get; set; }
        /// <summary>
        /// 歌曲名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 歌手
        /// </summary>
        public string actor { get; set; }
        /// <summary>
        /// 版本
        /// </summary>
        public string version { get; set; }
        /// <summary>
        /// 类型（1-新歌曲，2-替换歌曲，3-删除歌曲）
        /// </summary>
        public int type { get; set; }
    }

    public class ShowDeleteMusic : BaseModel
    {
        /// <summary>
        /// Id is the one property here that raises no change notification, so a view bound to it
        /// does not update if it changes after binding.
        /// </summary>
        protected int _id;
        /// <summary>
        /// 音乐ID
        /// </summary>
        public int Id
        {
            set { _id = value; }
            get { return _id; }
        }
        protected string _musicNo;
        /// <summary>
        /// 歌曲编号
        /// </summary>
        public string MusicNo
        {
            set { _musicNo = value; OnPropertyChanged("MusicNo"); }
            get { return _musicNo; }
        }

        /// <summary>
        /// State starts at 0 and Checked at false. Both accept any value, with no range check.
        /// </summary>
        protected int _state = 0;
        /// <summary>
        /// 状态
        /// </summary>
        public int State
        {
            set { _state = value; OnPropertyChanged("State"); }
            get { return _state; }
        }

        protected bool _checked = false;
        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool Checked
        {
            set { _checked = value; OnPropertyChanged("Checked"); }
            get { return _checked; }
        }

        protected string _actor;
        /// <summary>
        /// 歌手
        /// </summary>
        public string Actor
        {
            set { _actor = value; OnPropertyChanged("Actor"); }
            get { return _actor; }
        }
        protected string _name;
        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            set { _name = value; OnPropertyChanged("Name"); }
            get { return _name; }
        }
        protected string _version;
        /// <summary>
        /// 版本号
        /// </summary>
        public string Version
        {
            set { _version = value; OnPropertyChanged("Version"); }
            get { return _version; }
        }
        /// <summary>
        /// Returns an empty list of validated properties, and GetValidationError returns null for
        /// any name, so this model adds no validation rules of its own.
        /// </summary>
        protected override string[] ValidatedProperties()
        {
            return new string[0];
        }

        protected override string GetValidationError(string propertyName)
        {
            return null;
        }
    }
}
