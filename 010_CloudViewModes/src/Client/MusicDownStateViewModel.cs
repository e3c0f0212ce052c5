using Cloud.Foundations;

namespace Cloud.ViewModes.Client
{
    /// <summary>
    /// 主窗口状态栏的下载总速度: 引擎推来的速度与客户端自己的速度之和
    /// </summary>
    public class MusicDownStateViewModel : ViewModelBase
    {
        private static MusicDownStateViewModel _instance;
        public static MusicDownStateViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MusicDownStateViewModel();
                }
                return _instance;
            }
        }

        private double _engineRate;
        private double _clientRate;

        /// <summary>
        /// 窗口关闭后不再更新
        /// </summary>
        public bool IsExit { get; set; }

        private double _downLoadTotalRate;
        public double DownLoadTotalRate
        {
            get { return _downLoadTotalRate; }
            set { _downLoadTotalRate = value; OnPropertyChanged("DownLoadTotalRate"); }
        }

        /// <summary>
        /// 更新速度; isclient: true 为客户端自己的下载速度, false 为引擎推来的
        /// </summary>
        public void UpData(double rate, bool isclient)
        {
            if (IsExit)
            {
                return;
            }
            if (isclient)
            {
                _clientRate = rate;
            }
            else
            {
                _engineRate = rate;
            }
            DownLoadTotalRate = _engineRate + _clientRate;
        }
    }
}
