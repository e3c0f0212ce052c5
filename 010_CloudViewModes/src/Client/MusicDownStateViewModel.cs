using Cloud.Foundations;

namespace Cloud.ViewModes.Client
{
    /// <summary>
    /// 主窗口状态栏的下载总速度: 引擎 (21453 donwCurrentStatus) 推来的速度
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
        /// 更新速度 (调用方只有引擎推来的速度, isclient 为 false)
        /// </summary>
        public void UpData(double rate, bool isclient)
        {
            if (IsExit)
            {
                return;
            }
            DownLoadTotalRate = rate;
        }
    }
}
