using System.Linq;
using Cloud.FileTransmit.DownManage;
using Common.com;

namespace Cloud.ViewModes.Client
{
    /// <summary>
    /// 客户端下载队列里的 KTV 视频 (电影, FileType "3"): 主窗口关闭时 Stop() 暂停正在下载的视频任务,
    /// 已下部分留在 .part 文件里, 下次接着下
    /// </summary>
    public class KtvVideoViewModel
    {
        private static KtvVideoViewModel _ins;
        public static KtvVideoViewModel Ins
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new KtvVideoViewModel();
                }
                return _ins;
            }
        }

        public void Stop()
        {
            foreach (DownLoaderAbs dl in DownLoadManage.Instance.DownList.Where(d => d.MusicInfo.FileType == "3").ToList())
            {
                try
                {
                    DownLoadManage.Instance.PauseTask(dl);
                }
                catch (System.Exception ex)
                {
                    ClassLoger.Error("CloudClient", "KtvVideoViewModel.Stop()" + ex.Message);
                }
            }
        }
    }
}
