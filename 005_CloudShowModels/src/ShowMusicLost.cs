/*
 * Models one lost-music record for display. The setters store title, singer, language, theme, note
 * text, creator, reviewer, dates and a state code, then call base.OnPropertyChanged with their own
 * names. CurrentState and Date are read-only text derived from Music_State and the creation date.
 * IsLoading is the only setter that compares first and skips a repeated value.
 */
using System;
using System.Windows;
using Common.com;

namespace Cloud.ShowModels
{
    public class ShowMusicLost : BaseModel
    {

        /// <summary>
        /// The fields are protected, so a subclass can write them directly, which skips the
        /// notifications the properties raise.
        /// </summary>
        protected int no;
        protected int id;
        protected string music_Name;
        protected string music_Singer;
        protected string music_Language;
        protected string music_Theme;
        protected string other;
        protected DateTime createDate;
        protected int createUser;
        protected int music_State;
        protected int lastAlterUser;
        protected DateTime lastAlterDate;
        protected string userName;
        protected string currentState;
        protected bool isChecked;
        protected string _handleInfo;
        /// <summary>
        /// address is private, unlike the other fields, so subclasses reach it only through
        /// Address.
        /// </summary>
        private string address;

        /// <summary>
        /// Starts as Collapsed, so a new record reports "not loading" until set.
        /// </summary>
        private Visibility _isLoading = Visibility.Collapsed;

        public Visibility IsLoading
        {
            get { return this._isLoading; }
            set
            {
                // Returning early on an equal value avoids raising IsLoading when nothing changed;
                // for example, setting Collapsed on a fresh object raises nothing.
                if (this._isLoading == value) return;
                this._isLoading = value;
                base.OnPropertyChanged("IsLoading");
            }
        }
        public bool IsChecked
        {
            get { return this.isChecked; }
            set
            {
                this.isChecked = value;
                base.OnPropertyChanged("IsChecked");
            }
        }
        public int No
        {
            get { return this.no; }
            set
            {
                this.no = value;
                base.OnPropertyChanged("No");
            }
        }

        public int ID
        {
            get { return this.id; }
            set
            {
                this.id = value;
                base.OnPropertyChanged("ID");
            }
        }

        public string Music_Name
        {
            get
            {
                return this.music_Name;
            }
            set
            {
                this.music_Name = value;
                base.OnPropertyChanged("Music_Name");
            }
        }

        public string Music_Singer
        {
            get
            {
                return this.music_Singer;
            }
            set
            {
                this.music_Singer = value;
                base.OnPropertyChanged("Music_Singer");
            }
        }

        public string Music_Language
        {
            get
            {
                return this.music_Language;
            }
            set
            {
                this.music_Language = value;
                base.OnPropertyChanged("Music_Language");
            }
        }

        public string Music_Theme
        {
            get
            {
                return this.music_Theme;
            }
            set
            {
                this.music_Theme = value;
                base.OnPropertyChanged("Music_Theme");
            }
        }

        public string Other
        {
            get
            {
                return this.other;
            }
            set
            {
                this.other = value;
                base.OnPropertyChanged("Other");
            }
        }
        public DateTime CreateDate
        {
            get
            {
                return this.createDate;
            }
            set
            {
                this.createDate = value;
                base.OnPropertyChanged("CreateDate");
            }
        }

        /// <summary>
        /// CreateUser and LastAlterUser are int IDs, kept apart from the UserName string; nothing
        /// here links them.
        /// </summary>
        public int CreateUser
        {
            get
            {
                return this.createUser;
            }
            set
            {
                this.createUser = value;
                base.OnPropertyChanged("CreateUser");
            }
        }

        public int Music_State
        {
            get
            {
                return this.music_State;
            }
            // The setter announces Music_State alone; CurrentState is not named here.
            set
            {
                this.music_State = value;
                base.OnPropertyChanged("Music_State");
            }
        }


        public int LastAlterUser
        {
            get
            {
                return this.lastAlterUser;
            }
            set
            {
                this.lastAlterUser = value;
                base.OnPropertyChanged("LastAlterUser");
            }
        }
        public DateTime LastAlterDate
        {
            get
            {
                return this.lastAlterDate;
            }
            set
            {
                this.lastAlterDate = value;
                base.OnPropertyChanged("LastAlterDate");
            }
        }

        public string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                this.userName = value;
                base.OnPropertyChanged("UserName");
            }
        }

        public string Address
        {
            get
            {
                return this.address;
            }
            set
            {
                this.address = value;
                base.OnPropertyChanged("Address");
            }
        }

        /// <summary>
        /// Maps Music_State on every read: 0 gives the not-reviewed label, 1 the reviewed label and
        /// 2 the under-review label. Any other number, such as 3 or -1, gives an empty string. It
        /// never reads the currentState field.
        /// </summary>
        public string CurrentState
        {
            get
            {
                string state = "";
                switch (Music_State)
                {
                    case 0:
                        state = "未审核";
                        break;
                    case 1:
                        state = "已审核";
                        break;
                    case 2:
                        state = "审核中";
                        break;

                }
                return state;
            }
        }

        /// <summary>
        /// Formats createDate as a four-digit year, two-digit month and two-digit day joined by
        /// hyphens, dropping the time. An unset value formats DateTime.MinValue, and changing
        /// CreateDate does not announce Date.
        /// </summary>
        public string Date
        {
            get
            {
                return this.createDate.ToString("yyyy-MM-dd");
            }
        }

        public string HandleInfo
        {
            get
            {
                return this._handleInfo;
            }
            set
            {
                this._handleInfo = value;
                base.OnPropertyChanged("HandleInfo");
            }
        }


        protected override string[] ValidatedProperties()
        {
            throw new NotImplementedException();
        }

        protected override string GetValidationError(string propertyName)
        {
            throw new NotImplementedException();
        }

    }
}
