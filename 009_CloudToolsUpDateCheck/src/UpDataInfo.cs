/*
 * Holds the details of an available update for data binding and decides how the update should be
 * fetched. The constructor reads the file version of CloudClient.exe next to the program as the
 * current version. Init then copies in the check results and compares the minimum version with the
 * current one to pick DownType and OpenType. Every property setter except ClientVersion raises
 * PropertyChanged, and the version setters also raise the name of their formatted display
 * property. The Checked delegate passes a filled-in instance to a callback.
 */
namespace Cloud.Tools.UpDateCheck
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.CompilerServices;


    public class UpDataInfo : INotifyPropertyChanged
    {
        public UpDataInfo()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudClient.exe");
            try
            {
                // If the file is missing this throws and is caught below, leaving CurrentVersion
                // null, so ShowCurrentVer shows an empty string.
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(path);
                this.CurrentVersion = versionInfo.FileVersion;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }
        }

        protected string VersionFormat(string v)
        {
            try
            {
                Version version = new Version(v);
                return ("V" + version.ToString());
            }
            catch (Exception)
            {
            }
            return "";
        }

        public string ShowCurrentVer
        {
            get
            {
                return this.VersionFormat(this.CurrentVersion);
            }
        }

        public string ShowNewVer
        {
            get
            {
                return this.VersionFormat(this.NewVersion);
            }
        }

        private string _newVersion = "0.0.0.0";
        public string NewVersion
        {
            get
            {
                return this._newVersion;
            }
            set
            {
                this._newVersion = value;
                this.OnPropertyChanged("NewVersion");
                // ShowNewVer is derived from NewVersion, so bound views need both names raised to
                // refresh.
                this.OnPropertyChanged("ShowNewVer");
            }
        }

        private string _newVersionInfo;
        public string NewVersionInfo
        {
            get
            {
                return this._newVersionInfo;
            }
            set
            {
                // Turns literal backslash-r-backslash-n text into real line breaks; value must not
                // be null.
                this._newVersionInfo = value.Replace(@"\r\n", "\r\n");
                this.OnPropertyChanged("NewVersionInfo");
            }
        }

        private CloudUpDateType _openType;
        public CloudUpDateType OpenType
        {
            get
            {
                return this._openType;
            }
            set
            {
                this._openType = value;
                this.OnPropertyChanged("OpenType");
            }
        }

        /// <summary>
        /// DOWNPACK is kept whenever Init cannot compare the versions.
        /// </summary>
        private CloudDownType _downType = CloudDownType.DOWNPACK;
        public CloudDownType DownType
        {
            get
            {
                return this._downType;
            }
            set
            {
                this._downType = value;
                this.OnPropertyChanged("DownType");
            }
        }

        private string _packUrl;
        public string PackUrl
        {
            get
            {
                return this._packUrl;
            }
            set
            {
                this._packUrl = value;
                this.OnPropertyChanged("PackUrl");
            }
        }

        private string _fileUrl;
        public string FileUrl
        {
            get
            {
                return this._fileUrl;
            }
            set
            {
                this._fileUrl = value;
                this.OnPropertyChanged("FileUrl");
            }
        }

        private string _minVersion;
        public string MinVersion
        {
            get
            {
                return this._minVersion;
            }
            set
            {
                this._minVersion = value;
                this.OnPropertyChanged("MinVersion");
            }
        }

        private string _currnetVersion;
        public string CurrentVersion
        {
            get
            {
                return this._currnetVersion;
            }
            set
            {
                this._currnetVersion = value;
                this.OnPropertyChanged("CurrentVersion");
                this.OnPropertyChanged("ShowCurrentVer");
            }
        }

        /// <summary>
        /// Plain auto-property: changing it raises no PropertyChanged.
        /// </summary>
        public string ClientVersion { get; set; }

        /// <summary>
        /// Assigns the properties in order, each firing its notifications, and then compares
        /// versions; it relies on CurrentVersion already being set by the constructor.
        /// </summary>
        public void Init(string newV, string newVinfo, CloudUpDateType ot, string pu, string fu, string mv, string clientver)
        {
            this.NewVersion = newV;
            this.NewVersionInfo = newVinfo;
            this.OpenType = ot;
            this.PackUrl = pu;
            this.FileUrl = fu;
            this.MinVersion = mv;
            this.ClientVersion = clientver;

            Version cv = new Version("0.0.0.0");
            Version tcv = new Version("0.0.0.0");
            try
            {
                // A null or malformed MinVersion or CurrentVersion throws here, and the empty
                // catch leaves DownType and OpenType as already assigned.
                tcv = new Version(this.MinVersion);
                cv = new Version(this.CurrentVersion);
                if (tcv.CompareTo(cv) <= 0)
                {
                    this.DownType = CloudDownType.DOWNFILE;
                    if (this.OpenType == CloudUpDateType.OPENDOWNDIR)
                    {
                        this.OpenType = CloudUpDateType.STARTSET;
                    }
                }
                else
                {
                    this.DownType = CloudDownType.DOWNPACK;
                    this.OpenType = CloudUpDateType.OPENDOWNDIR;
                }
            }
            catch
            {
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {

            // The null check lets the setters run when nothing is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }


    public enum CloudDownType
    {
        DOWNFILE = 0,
        DOWNPACK = 1
    }

    public enum CloudUpDateType
    {
        STARTCLIENT = 0,
        OPENDOWNDIR = 1,
        STARTSET = 2,
    }





    public delegate void Checked(UpDataInfo uinfo);
}
