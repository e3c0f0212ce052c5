/*
 * Holds main-window state and starts a background thread from the constructor. While
 * MusicStateList.Ins.isWork stays true, the thread fetches control data from
 * MessageAccess.getcontrol about once an hour. It copies the often count and the joined tip
 * messages into properties, then raises TipMsgsUpdated.
 */
using System;
using Cloud.Foundations;
using System.ComponentModel;
using System.Windows;
namespace  Cloud.ViewModes.Client
{
    public class MainWindowViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Public handle to the worker thread, which starts as soon as the view model is
        /// constructed.
        /// </summary>
        public System.Threading.Thread _t;
        public MainWindowViewModel()
        {
            _isPriorityMusic = Visibility.Collapsed;
            _t = new System.Threading.Thread(new System.Threading.ThreadStart(worker));
            _t.Start();
        }
        private Visibility _isPriorityMusic;

        /// <summary>
        /// The first pass fetches at once because isfirst is true. After that, count rises by one
        /// for each one-second sleep, and the fetch runs when it reaches 3600, about an hour later.
        /// isWork is checked on every pass, so a stop request takes effect within about a second.
        /// </summary>
        private void worker()
        {
            DataAccess.MessageAccess ss = new DataAccess.MessageAccess();
            while (MusicStateList.Ins.isWork)
            {
                if (!this.isfirst && this.count < 3600)
                {
                    this.count++;
                    System.Threading.Thread.Sleep(1000);
                }
                else
                {
                    try
                    {
                        this.count = 0;
                        this.isfirst = false;

                        ShowModels.Json.ControlInfo ci = ss.getcontrol();
                        if (ci != null)
                        {
                            this.OftenCount = ci.oftencount;
                            // Tips are joined with four spaces each and the trailing spaces are
                            // trimmed. Example: ["a","b"] becomes "a    b    " and then "a    b".
                            string a = "";
                            foreach (string s in ci.tips)
                            {
                                a = a + s + "    ";
                            }
                            this.TipMsgs = a.TrimEnd(new char[] { ' ' });
                            // Raised on the worker thread, so handlers run on that thread rather
                            // than the UI thread.
                            if (this.TipMsgsUpdated != null)
                            {
                                this.TipMsgsUpdated(this, new EventArgs());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // count was already reset before the fetch, so after a failure the next
                        // attempt comes about an hour later.
                        Common.com.ClassLoger.Error("Cloud.ViewModes.MainWindowViewModel/worker", ex);
                    }
                }

            }
        }

        public Visibility IsPriorityMusic
        {
            get { return _isPriorityMusic; }
            set
            {
                _isPriorityMusic = value;
                OnPropertyChanged("IsPriorityMusic");
            }
        }

        public string Error
        {
            get { return null; }
        }

        public string this[string columnName]
        {
            get { return null; }
        }

        /// <summary>
        /// Created on first access, and that first access also starts the worker thread.
        /// </summary>
        public static MainWindowViewModel _instance = null;
        public static MainWindowViewModel Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new MainWindowViewModel();
                return _instance;
            }
        }

        bool isfirst = true;
        int count = 0;

        public int OftenCount { get; set; }

        public event EventHandler TipMsgsUpdated;

        private string _tipmsg;

        public string TipMsgs
        {
            get { return _tipmsg; }
            set
            {
                _tipmsg = value;
                OnPropertyChanged("TipMsgs");
            }
        }
    }
}
