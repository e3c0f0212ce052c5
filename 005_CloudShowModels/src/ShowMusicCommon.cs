/*
 * Keeps one shared set of music statistics, all held as display strings, that UI bindings can
 * observe through the base model's change notification. The instance is created on the first read
 * of Instance and reused afterwards. The counters start at "0" and the two date fields at the
 * construction time. Setters notify on every assignment, even when the value is unchanged, except
 * LastDownDate, which sends no notice.
 */
using System;
using Common.com;

namespace Cloud.ShowModels
{
    public class ShowMusicCommon : BaseModel
    {
        private static ShowMusicCommon _instance;

        public static ShowMusicCommon Instance
        {
            get
            {
                // Creates the instance lazily on first access; later reads return the same object,
                // so all callers share one set of counters.
                if (_instance == null)
                {
                    _instance = new ShowMusicCommon();
                }
                return _instance;
            }
        }

        public String LastDate
        {
            get { return _lastDate; }
            set { _lastDate = value; OnPropertyChanged("LastDate"); }
        }

        public String TotalMusic
        {
            get { return _totalMusic; }
            set { _totalMusic = value; OnPropertyChanged("TotalMusic"); }
        }

        public String PtotalMusic
        {
            get { return _ptotalmusic; }
            set { _ptotalmusic = value; OnPropertyChanged("PtotalMusic"); }
        }

        public String LostMusic
        {
            get { return _lostMusic; }
            set { _lostMusic = value; OnPropertyChanged("LostMusic"); }
        }

        public String CloudMusic
        {
            get { return _cloudMusic; }
            set { _cloudMusic = value; OnPropertyChanged("CloudMusic"); }
        }

        public String LocalMusic
        {
            get { return _localMusic; }
            set { _localMusic = value; OnPropertyChanged("LocalMusic"); }
        }

        public String ReplaceMusic
        {
            get { return _replaceMusic; }
            set { _replaceMusic = value; OnPropertyChanged("ReplaceMusic"); }
        }

        public String TotalDown
        {
            get { return _totalDown; }
            set { _totalDown = value; OnPropertyChanged("TotalDown"); }
        }

        public String TotalAdd
        {
            get { return _totalAdd; }
            set { _totalAdd = value; OnPropertyChanged("TotalAdd"); }
        }

        public String LastDownDate
        {
            get { return _lastDownDate; }
            // No change notice is raised here, so a binding to LastDownDate will not refresh when
            // it is set.
            set { _lastDownDate = value; }
        }
        protected override string[] ValidatedProperties()
        {
            // An empty list here and a null error for every name leave the base validation nothing
            // to check for this model.
            return new string[0];
        }

        protected override string GetValidationError(string propertyName)
        {
            return null;
        }

        /// <summary>
        /// DateTime.ToString uses the current culture, so the format of the initial text depends on
        /// the machine's settings.
        /// </summary>
        private String _lastDate = DateTime.Now.ToString();
        private String _totalMusic = "0";
        private String _lostMusic = "0";
        private String _replaceMusic = "0";
        private String _totalDown = "0";
        private String _totalAdd = "0";
        private String _lastDownDate = DateTime.Now.ToString();
        
        private String _ptotalmusic = "0";
        private String _cloudMusic = "0";
        private String _localMusic = "0";

    }
}
