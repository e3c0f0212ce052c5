/*
 * Models one uploaded song with its review state. The setters store name, singer, path, uploader,
 * date, size and state and raise a change with their own names, except Upload_Theme and
 * Upload_Language, which store silently. CurrentState, UploadDate and Size are read-only text
 * built from the state code, the upload date and the size. Upload_State is the one setter that
 * also announces a derived value.
 */
using System;
using Cloud.Foundations;
using System.Windows;
using Common.com;


namespace Cloud.ShowModels
{
    public class ShowUploadMusic : BaseModel
    {
        /// <summary>
        /// The fields are protected, so a subclass writing them directly skips every notification
        /// the properties raise.
        /// </summary>
        protected int upload_Id;
        protected string upload_Name;
        protected string upload_Singer;
        protected string upload_Path;
        protected int upload_Uid;
        protected DateTime upload_Date;
        protected long upload_Size;
        protected int upload_State;
        protected string upload_User;
        protected bool isChecked;
        protected int no;
        protected string current_State;
        protected string upload_Record;
        protected string upload_Theme;
        protected string upload_Language;
        public int No
        {
            get
            {
                return no;
            }
            set
            {
                no = value;
                base.OnPropertyChanged("No");
            }
        }

        public int Upload_Id
        {
            get
            {
                return upload_Id;
            }
            set
            {
                upload_Id = value;
                base.OnPropertyChanged("Upload_Id");
            }
        }

        public string Upload_Name
        {
            get
            {
                return upload_Name;
            }
            set
            {
                upload_Name = value;
                base.OnPropertyChanged("Upload_Name");
            }
        }

        public string Upload_Singer
        {
            get
            {
                return upload_Singer;
            }
            set
            {
                upload_Singer = value;
                base.OnPropertyChanged("Upload_Singer");
            }
        }

        public string Upload_Path
        {
            get
            {
                return upload_Path;
            }
            set
            {
                upload_Path = value;
                base.OnPropertyChanged("Upload_Path");
            }
        }

        public int Upload_Uid
        {
            get
            {
                return upload_Uid;
            }
            set
            {
                upload_Uid = value;
                base.OnPropertyChanged("Upload_Uid");
            }
        }

        public DateTime Upload_Date
        {
            get
            {
                return upload_Date;
            }
            set
            {
                upload_Date = value;
                base.OnPropertyChanged("Upload_Date");
            }
        }

        public long Upload_Size
        {
            get
            {
                return upload_Size;
            }
            set
            {
                upload_Size = value;
                base.OnPropertyChanged("Upload_Size");
            }
        }

        public int Upload_State
        {
            get
            {
                return upload_State;
            }
            set
            {
                upload_State = value;
                base.OnPropertyChanged("Upload_State");
                // CurrentState has no field of its own, so raising it here is what makes a bound
                // label re-read the mapped text; for example, setting 2 raises both names and the
                // label becomes the under-review text.
                base.OnPropertyChanged("CurrentState");
            }
        }
        /// <summary>
        /// Maps the state on every read: 0 is not reviewed, 1 reviewed, 2 under review, and
        /// anything else an empty string.
        /// </summary>
        public string CurrentState
        {
            get
            {
                string state = "";
                switch (Upload_State)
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
        public string Upload_User
        {
            get
            {
                return upload_User;
            }
            set
            {
                upload_User = value;
                base.OnPropertyChanged("Upload_User");
            }
        }

        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
                base.OnPropertyChanged("IsChecked");
            }
        }

        public string Upload_Record
        {
            get
            {
                return upload_Record;
            }
            set
            {
                upload_Record = value;
                base.OnPropertyChanged("Upload_Record");
            }
        }

        /// <summary>
        /// Upload_Theme and Upload_Language store without notification, so bound views are not told
        /// of changes.
        /// </summary>
        public string Upload_Theme
        {
            get
            {
                return upload_Theme;
            }
            set
            {
                upload_Theme = value;
            }
       
        }


        public string Upload_Language
        {

            get
            {
                return upload_Language;
            }
            set
            {
                upload_Language = value;
            }
        }

        /// <summary>
        /// Formats upload_Date with a 24-hour clock down to the second; changing Upload_Date
        /// announces only Upload_Date, not UploadDate.
        /// </summary>
        public string UploadDate
        {
            get
            {
                return upload_Date.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        /// <summary>
        /// Passes the raw long upload_Size to ByteFormat.ToString and returns its text; like
        /// UploadDate, it is not announced when Upload_Size changes.
        /// </summary>
        public string Size
        {
            get
            {
               return ByteFormat.ToString( upload_Size);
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
