/*
 * Models one singer for editing and checks three of its fields. ValidatedProperties names
 * Singer_Name, Singer_PinYin and Singer_JianPin, and GetValidationError routes each name to its
 * own checker. Each checker returns an empty string when the value passes, or a message otherwise.
 * Every setter stores the value and raises a change with the property's name, except
 * Singer_TypeName. Each check reads the current property value, so it reflects whatever was last
 * set.
 */
using Common.com;
using System.Text.RegularExpressions;
using Cloud.Foundations;

namespace Cloud.ShowModels
{
    public class ShowSinger : BaseModel
    {
        private int _no;
        private int _singerId;
        private int _singerTypeId;
        private string _singerName;
        private string _singPinYin;
        private string _singerJianPin;
        private string _singerHead;
        private string _singerCreateDate;
        private int _singerDelFlag;
        private string _operation;
        /// <summary>
        /// A separate bool kept beside the Operation text; neither is derived from the other.
        /// </summary>
        private bool _operationflag;


        public int No
        {
            get { return _no; }
            set
            {
                _no = value;
                base.OnPropertyChanged("No");
            }
        }

        public int Singer_Id
        {
            get { return _singerId; }
            set
            {
                _singerId = value;
                base.OnPropertyChanged("Singer_Id");
            }
        }
        public int Singer_TypeId
        {
            get { return _singerTypeId; }
            set
            {
                _singerTypeId = value;
                base.OnPropertyChanged("Singer_TypeId");
            }
        }
        /// <summary>
        /// An auto-property with no notification; it is never derived from Singer_TypeId.
        /// </summary>
        public string  Singer_TypeName{get;set;}
        public int Singer_DelFlag
        {
            get { return _singerDelFlag; }
            set
            {
                _singerDelFlag = value;
                base.OnPropertyChanged("Singer_DelFlag");
            }

        }
        public string Singer_Name
        {

            get { return _singerName; }
            set
            {
                _singerName = value;
                base.OnPropertyChanged("Singer_Name");
            }
        }

        public string Singer_JianPin
        {
            get
            {
                return _singerJianPin;
            }
            set
            {
                _singerJianPin = value;
                base.OnPropertyChanged("Singer_JianPin");
            }
        }
        public string Singer_PinYin
        {
            get
            {
                return _singPinYin;
            }
            set
            {
                _singPinYin = value;
                base.OnPropertyChanged("Singer_PinYin");

            }
        }

        public string Singer_Head
        {
            get { return _singerHead; }
            set
            {
                _singerHead = value;
                base.OnPropertyChanged("Singer_Head");
            }
        }

        public string Singer_CreateDate
        {
            get { return _singerCreateDate; }
            set
            {
                _singerCreateDate = value;
                base.OnPropertyChanged("Singer_CreateDate");
            }
        }

        public string Operation
        {
            get
            {
                return _operation;
            }
            set
            {
                _operation = value;
                base.OnPropertyChanged("Operation");
            }
        }

        public bool OperationFlag
        {
            get{
                return _operationflag;
            }
            set
            {
                _operationflag = value;
                base.OnPropertyChanged("OperationFlag");
            }
        }

       
        protected override string[] ValidatedProperties()
        {
            // Each name listed here must match a case in GetValidationError, or it yields no
            // error.
            return new string[]{"Singer_Name","Singer_PinYin","Singer_JianPin"};
        }


        protected override string GetValidationError(string propertyName)
        {
            string error = string.Empty;
            switch (propertyName)
            {
                case "Singer_Name":
                    error = ValidatedSingerName();
                    break;
                case "Singer_PinYin":
                    error = ValidatedPinYin();
                    break;
                case "Singer_JianPin":
                    error = ValidatedJianPin();
                    break;
            
            }
            return error;
        }




         /// <summary>
         /// Null or empty fails first. Otherwise the whole value must be one or more uppercase
         /// ASCII letters A–Z: "ABC" passes, while "Abc", "AB C" and "AB1" fail.
         /// </summary>
         private string ValidatedJianPin()
         {
             string error = string.Empty;
            if(string.IsNullOrEmpty(Singer_JianPin))
            {
                error = "歌星简拼不能为空";
            }
            else
            {
                Regex reg = new Regex("^[A-Z]+$");
                if (!reg.Match(Singer_JianPin).Success )
                {
                     error = "只能输入大写字母一次或多次";
            
                }
            }
            return error;
         }

        /// <summary>
        /// Null or empty fails first. Otherwise the value must be letter groups joined by single
        /// underscores: "cheng_long" and "Cheng" pass, while "cheng__long", "_cheng", "cheng_" and
        /// anything with digits or spaces fail.
        /// </summary>
        private string ValidatedPinYin()
        {
            string error = string.Empty;
            if (string.IsNullOrEmpty(Singer_PinYin))
            {
                error = "歌星全拼不能为空";
            }
            else
            {
                Regex reg = new Regex("^[A-Za-z]+(_[A-Za-z]+)*$");
                if (!reg.Match(Singer_PinYin).Success )
                {
                    error = "歌星全拼格式不正确 Cheng_Long或cheng_long";
                }

               
            }
            return error;

                
        }

       
        private string ValidatedSingerName()
        {
            string error = string.Empty;
            if (string.IsNullOrEmpty(Singer_Name))
            {
                error = "歌星姓名不能为空";
            }
            else
            {
                // Accepts either 2 to 7 characters from the U+4E00–U+9FA5 ideograph range, or a
                // Latin name. A Latin name starts with an uppercase letter, and each later part
                // begins with an uppercase letter, optionally after one period or whitespace. "Ab
                // Cd", "A.B" and "AbCd" pass; "ab", "Ab cd", a single ideograph and mixed scripts
                // fail.
                Regex reg = new Regex(@"^(?:([\u4e00-\u9fa5]{2,7})|([A-Z]{1}([a-zA-Z])*((\.|\s)?[A-Z]{1}[a-zA-Z]*)*))$");
                if (!reg.Match(Singer_Name).Success)
                {

                    error = "只能输入中文名、英文名(首字母大写)";
                }
            }
            return error;
            
        }

        

       
    }
}
