/*
 * A bindable disk-space row. Setting SpaceSize raises change notices for itself and for the two
 * values computed from it: SpaceInfo, formatted by ByteFormat.ToString, and ShowColor. Bound views
 * therefore refresh all three together.
 */
using Common.com;
using Cloud.Foundations;

namespace Cloud.ShowModels
{
    public class ShowRemind:BaseModel
    {
        private string serverIp;
        public string ServerIp 
        {
            get
            {
                return serverIp;
            }
            set
            {
                serverIp = value;
                OnPropertyChanged("ServerIp");
            }
        }
        private string driveInfo;
        public string DriveInfo 
        {
            get
            {
                return driveInfo;
            }
            set
            {
                driveInfo = value;
                OnPropertyChanged("DriveInfo");
            }
        }
        private long spaceSize;
        public long SpaceSize 
        {
            get
            {
                return spaceSize;
            }
            set
            {
                spaceSize = value;
                OnPropertyChanged("SpaceSize");
                OnPropertyChanged("SpaceInfo");
                OnPropertyChanged("ShowColor");
            }
        }
        public string SpaceInfo 
        {
            get
            {
                return ByteFormat.ToString(SpaceSize);
            }
        }

        public string ShowColor
        {
            get
            {
                // The threshold is 1024*1024*1024 = 1,073,741,824, computed as an int and widened
                // for the long comparison. A SpaceSize of 1,000,000,000 shows Red, and exactly
                // 1,073,741,824 shows Black because the test is strictly less-than.
                if(SpaceSize < 1024*1024*1024)
                    return "Red";
                return "Black";
            }
        }
        /// <summary>
        /// Returns no validated properties, and GetValidationError returns null for any name, so no
        /// validation rules apply.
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
