/*
 * Hosts the download callback service and implements its operations, which the comments describe
 * as pushed by the emule engine. Each DownTask method builds a JsonT<int>, sets msg to "OK" and
 * code to 1, and forwards the call to a singleton helper or view model. Any exception only
 * replaces msg with the exception text. Several operations forward only when
 * Global.Instance.StoreId is positive. WcfService opens a ServiceHost for DownTask on a background
 * thread and keeps that thread alive until Stop is called.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Windows;
using System.Windows.Threading;
using Cloud.DataAccess;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Cloud.ViewModes.Client;
using Common.com;
using System.Threading;



namespace Cloud.ViewModes.Wcf
{
    /// <summary>
    /// DL 下载函数
    /// </summary>
    public class DownTask : IDownTask
    {
        /// <summary>
        /// Each DownTask instance has its own MusicAccess, which addtask uses to resolve a music
        /// number into download records.
        /// </summary>
        private MusicAccess _maccess = new MusicAccess();

        //添加下载
        public JsonT<int> addtask(string no)
        {
            var jsonResult = new JsonT<int>();
            try
            {
                // The lookup uses the client's depot type, normal flag, store id and user id. msg
                // and code are set only after it returns, so if the lookup throws, this method
                // never sets code.
                var shw = _maccess.GetMusicInfo(no, ClientSettingHelper.Setting.DepotType, ClientSettingHelper.Setting.IsNormal, Global.Instance.StoreId, Global.Instance.UID);
                jsonResult.msg = "OK";
                jsonResult.code = 1;
                // Only the first returned record is downloaded. A null or empty lookup still
                // reports "OK" with result left unset.
                if (shw != null && shw.Count > 0) {
                    int ret = DownLoadHelper.Instance.DownLoad(shw[0], true, 3, -1);
                    jsonResult.result = ret;
                }
            }
            catch (Exception ex)
            {
                jsonResult.msg = ex.Message;
            }
            return jsonResult;
        }

        public JsonT<int> debug(int debug = 0)
        {
            var jsonResult = new JsonT<int>();
            try
            {
                // The caller's value becomes the global log level. Calling with no argument sets
                // it to 0.
                ClassLoger.LogLevel = debug;
                jsonResult.code = 1;
                jsonResult.msg = "OK";
            }
            catch (Exception ex)
            {
                jsonResult.msg = ex.Message;
            }
            return jsonResult;
        }

        /// <summary>
        /// emule直接下载
        /// </summary>
        public JsonT<int> enginedown(string no, string OpType, string MovieType, string FileType)
        {
            var jsonResult = new JsonT<int>();
            try
            {
                jsonResult.msg = "OK";
                jsonResult.code = 1;
                // Status is set to OK before the engine call. If the call throws, msg carries the
                // error but code stays 1, so callers have to check msg to detect failure.
                DownLoadHelper.Instance.EngineDownTask(no, OpType, MovieType, FileType);
            }
            catch (Exception ex)
            {
                jsonResult.msg = ex.Message;
            }
            return jsonResult;
        }

        /// <summary>
        /// emule推送当前状态
        /// </summary>
        public JsonT<int> donwCurrentStatus(double CurrentStatus)
        {
            var jsonResult = new JsonT<int>();

            try
            {
                jsonResult.msg = "OK";
                jsonResult.code = 1;
                // With no store id, the pushed status is forced to 0 for both pages. For example,
                // StoreId 0 and status 0.75 becomes 0.
                if (Global.Instance.StoreId <= 0)
                {
                    CurrentStatus = 0;
                }
                //新下载页面下载状态变更                
                MusicDownStateViewModel.Instance.UpData(CurrentStatus, false);
                //推荐页面下载状态变更
                EmuleDownViewModel.Instance.DownLoadCurrentStatus(CurrentStatus);

            }
            catch (Exception ex)
            {
                jsonResult.msg = ex.Message;
            }

            return jsonResult;
        }

        /// <summary>
        /// emule推送云下载队列
        /// </summary>
        public JsonT<int> MusicDownList(System.IO.Stream stream)
        {
            var jsonResult = new JsonT<int>();

            try
            {
                jsonResult.msg = "OK";
                jsonResult.code = 1;

                //获取请求数据
                MemoryStream _recMS = new MemoryStream();
                //接收数据缓冲区
                Byte[] _recBytes = new Byte[1024];
                //读之后指针会自动移动
                int _recCount = stream.Read(_recBytes, 0, _recBytes.Length);
                // The body is copied in 1024-byte chunks until Read returns 0 at end of stream.
                // For example, a 2500-byte body is read as 1024, 1024 and 452 bytes.
                while (_recCount > 0)
                {
                    _recMS.Write(_recBytes, 0, _recCount);
                    //继续读
                    _recCount = stream.Read(_recBytes, 0, _recBytes.Length);

                }
                // The bytes are decoded with Encoding.Default, the system's default encoding, and
                // the whole text goes to the view model unparsed.
                String _Key = System.Text.Encoding.Default.GetString(_recMS.ToArray());

                // Without a positive store id, the body is still read in full, then dropped, and
                // the reply is still "OK".
                if (Global.Instance.StoreId > 0)
                {
                    EmuleDownViewModel.Instance.CloudDownSpeed(_Key);
                }
            }
            catch (Exception ex)
            {
                jsonResult.msg = ex.Message;
            }

            return jsonResult;
        }

        /// <summary>
        /// emule推送下好的文件，下载保存信息
        /// </summary>
        public JsonT<int> DownSaveInfo(string key, string MusicNo, int OpType, int savetype)
        {
            var jsonResult = new JsonT<int>();

            try
            {
                jsonResult.msg = "OK";
                jsonResult.code = 1;

                ClassLoger.DEBUG("CloudClient", "DownSaveInfo", "下载完成回调", MusicNo);
                // The key, number, op type and save type are passed through unchanged to the view
                // model that records the saved file.
                EmuleDownViewModel.Instance.CloudDownSaveInfo(key, MusicNo, OpType, savetype);
            }
            catch (Exception ex)
            {
                jsonResult.msg = ex.Message;
            }

            return jsonResult;
        }
        /// <summary>
        /// 下载状态管理
        /// </summary>
        public JsonT<int> DeleteMusicList(int MusicNo)
        {
            var jsonResult = new JsonT<int>();

            try
            {
                jsonResult.msg = "OK";
                jsonResult.code = 1;

                ClassLoger.DEBUG("CloudClient", "DownSaveInfo", "删除展示" + MusicNo);
                // The integer music number is passed to CommonDelete, which handles removing that
                // entry.
                EmuleDownViewModel.Instance.CommonDelete(MusicNo);
            }
            catch (Exception ex)
            {
                jsonResult.msg = ex.Message;
            }

            return jsonResult;

        }
        /// <summary>
        /// 下载状态管理
        /// </summary>
        public JsonT<int> CommonDeleteAlway()
        {
            var jsonResult = new JsonT<int>();

            try
            {
                jsonResult.msg = "OK";
                jsonResult.code = 1;

                ClassLoger.DEBUG("CloudClient", "DownSaveInfo", "删除错误的时时下载和推送下载");
                // Takes no arguments. The whole cleanup is left to the view model's
                // CommonDeleteAlway.
                EmuleDownViewModel.Instance.CommonDeleteAlway();

            }
            catch (Exception ex)
            {
                jsonResult.msg = ex.Message;
            }

            return jsonResult;
        }
        /// <summary>
        /// 推送引擎状态
        /// </summary>
        public JsonT<int> PushEnginestatus(int beginDown)
        {
            var jsonResult = new JsonT<int>();

            try
            {
                jsonResult.msg = "OK";
                jsonResult.code = 1;

                if (Global.Instance.StoreId > 0)
                {
                    // The engine start signal is forwarded only for a positive store id, and is
                    // otherwise ignored with an "OK" reply.
                    EmuleDownViewModel.Instance.EngineStart(beginDown);
                }
            }
            catch (Exception ex)
            {
                jsonResult.msg = ex.Message;
            }

            return jsonResult;
        }
         
        #region 检查引擎

        public JsonT<int> CloudClientState()
        {
            var jsonResult = new JsonT<int>();

            try
            {
                jsonResult.msg = "OK";
                jsonResult.code = 1;
                // Serves as a liveness probe: result is 1 whenever the service answers, and
                // nothing else is checked.
                jsonResult.result = 1; 
            }
            catch (Exception ex)
            {
                jsonResult.msg = ex.Message;
            }

            return jsonResult;
        }
        #endregion
    }

    /// <summary>
    /// Single instance, created on the first read of Ins, that owns the service host and the thread
    /// it runs on.
    /// </summary>
    public class WcfService
    {
        private static WcfService _ins;
        public static WcfService Ins
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new WcfService();
                }
                return _ins;
            }
        }

        private Thread th_worker;
        /// <summary>
        /// Keeps Work's wait loop running. Stop clears it.
        /// </summary>
        private bool IsWork = true;
        private WcfService()
        {

        }
        public void Start()
        {
            // Hosting runs on its own thread, so Start returns without waiting for the host to
            // open.
            th_worker = new Thread(Work);
            th_worker.Start();
        }
        private void Work()
        {
            try
            {
                // The host is given the DownTask type, so WCF creates the DownTask instances that
                // serve calls.
                openhost = new ServiceHost(typeof(DownTask));
                // Close may wait up to 50 seconds for the host to shut down.
                openhost.CloseTimeout = TimeSpan.FromMilliseconds(50000);

                // The handler is attached before Open so the started message is logged when
                // opening succeeds.
                openhost.Opened += (a, e) =>
                {
                    ClassLoger.Info("CloudClient,WCF服务已启动");
                };

                openhost.Open();
            }
            catch (Exception ex)
            {
                // A failed open is only logged. The thread still enters the wait loop below.
                ClassLoger.Error("CloudClient,WCF服务错误:" + ex.Message);
            }
            // The thread polls once per second and leaves the loop within about a second after
            // IsWork is cleared.
            while (IsWork)
            {
                Thread.Sleep(1000);
            }

        }
        private ServiceHost openhost;
        public void Stop()
        {
            try
            {
                // Order: the flag is cleared, then the host is closed, which can block up to the
                // close timeout, then the thread is aborted. Any exception along the way is
                // swallowed.
                IsWork = false;
                if (openhost != null)
                    openhost.Close();
                if (th_worker != null)
                    th_worker.Abort();
            }
            catch
            {
            }
        }
    }
}
