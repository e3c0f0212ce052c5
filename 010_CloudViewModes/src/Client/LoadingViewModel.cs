using Cloud.Foundations;

namespace Cloud.ViewModes.Client
{
    /// <summary>
    /// 启动窗口 (001 Loading) 的进度: 启动线程每一步写 Currnet (1..100), 窗口的进度条绑定它
    /// </summary>
    public class LoadingViewModel : ViewModelBase
    {
        private static LoadingViewModel _instance;
        public static LoadingViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LoadingViewModel();
                }
                return _instance;
            }
        }

        private int _currnet;
        public int Currnet
        {
            get { return _currnet; }
            set { _currnet = value; OnPropertyChanged("Currnet"); }
        }
    }
}
