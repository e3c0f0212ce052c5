/*
 * A bindable view model for one material file. Each setter stores its value and then raises
 * OnPropertyChanged through BaseModel. Setters that feed a computed property also raise that
 * property's name, so bound views recompute it. ShowDate is formatted from CreateDate, and
 * VirtualPath always returns an empty string. The validation hooks report no properties and no
 * errors.
 */
using System;
using Common.com;

namespace Cloud.ShowModels
{
    public class ShowMaterial : BaseModel
    {
        /// <summary>
        /// _id backs the Id property, which appears below the _fileName declaration.
        /// </summary>
        private int _id;
        private int _no;
        /// <summary>
        /// 编号
        /// </summary>
        public int No
        {
            set
            {
                _no = value;
                OnPropertyChanged("No");
            }
            get { return _no; }
        }

        private string _fileName;
        /// <summary>
        /// ID号
        /// </summary>
        public int Id
        {
            set
            {
                _id = value;
                OnPropertyChanged("Id");
            }
            get { return _id; }
        }

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName
        {
            set
            {
                _fileName = value;
                OnPropertyChanged("FileName");
            }
            get { return _fileName; }
        }

        private string _name;
        /// <summary>
        /// 显示名
        /// </summary>
        public string Name
        {
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
            get { return _name; }
        }

        private string _savePath;
        /// <summary>
        /// 本机路径
        /// </summary>
        public string SavePath
        {
            set
            {
                _savePath = value;
                OnPropertyChanged("SavePath");
            }
            get { return _savePath; }
        }

        private string _sourcePath;
        /// <summary>
        /// 源路径
        /// </summary>
        public string SourcePath
        {
            set
            {
                _sourcePath = value;
                OnPropertyChanged("SourcePath");
                // VirtualPath is raised together with SourcePath so views re-read it whenever the
                // source changes, although its getter returns an empty string whatever the source
                // is.
                OnPropertyChanged("VirtualPath");
            }
            get { return _sourcePath; }
        }

        /// <summary>
        /// 虚拟路径
        /// </summary>
        public string VirtualPath
        {
            get { return ""; }
        }

        private string _version;
        /// <summary>
        /// 版本号
        /// </summary>
        public string Version
        {
            set
            {
                _version = value;
                OnPropertyChanged("Version");
            }
            get { return _version; }
        }

        private int _type;
        /// <summary>
        /// 类型
        /// </summary>
        public int FileType
        {
            set
            {
                _type = value;
                OnPropertyChanged("FileType");
            }
            get { return _type; }
        }

        private DateTime _createDate;
        /// <summary>
        /// 添加日期
        /// </summary>
        public DateTime CreateDate
        {
            set
            {
                _createDate = value;
                OnPropertyChanged("CreateDate");
                // ShowDate is raised here because it is computed from CreateDate. Without this, a
                // bound date label would keep showing the old text.
                OnPropertyChanged("ShowDate");
            }
            get { return _createDate; }
        }

        /// <summary>
        /// 显示日期
        /// </summary>
        public string ShowDate
        {
            // Uses a 24-hour hour, so a time of 2:05:09 in the afternoon shows as 14:05:09. An
            // unset CreateDate shows DateTime.MinValue in the same format.
            get { return CreateDate.ToString("yyyy-MM-dd HH:mm:ss"); }
        }
        private int _state;
        /// <summary>
        /// 状态
        /// </summary>
        public int State
        {
            set
            {
                _state = value;
                OnPropertyChanged("State");
            }
            get { return _state; }
        }
        /// <summary>
        /// Backs Operation. OldOperation below is a separate auto-property without change
        /// notification, and nothing here copies Operation into it.
        /// </summary>
        private string _opeartion;
        /// <summary>
        /// 操作
        /// </summary>
        public string Operation
        {
            set
            {
                _opeartion = value;
                OnPropertyChanged("Operation");
            }
            get { return _opeartion; }
        }
        /// <summary>
        /// 原操作
        /// </summary>
        public string OldOperation { set; get; }
        

        /// <summary>
        /// Returns no validated properties, and GetValidationError returns null for any name, so
        /// this model adds no validation rules.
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
