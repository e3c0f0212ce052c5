/*
 * Abstract base for one download task. It keeps the task's state (URL, save path, song info, byte
 * counts, rate and status) and raises PropertyChanged for each changed property and for the
 * display strings derived from it, so a bound view refreshes both. The display getters turn raw
 * values into text: a formatted size, a completion percentage, a rate and a status message.
 * Subclasses supply the transfer work (start, stop, continue, delete, dispose), the five task
 * events and the matching IsHas checks. The constructor leaves every new task in the paused state.
 */
using System;
using System.ComponentModel;
using Cloud.FileTransmit.Common;
using Cloud.FileTransmit.EmuleDownLoad;


namespace Cloud.FileTransmit.DownManage
{
    /// <summary>
    /// Implements INotifyPropertyChanged for UI binding. Disposal is left to subclasses, because
    /// Dispose is declared abstract further down.
    /// </summary>
    public abstract class DownLoaderAbs : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// 下载完成的事件处理
        /// </summary>
        public abstract event DownLoadHandler DownLoadComplete;
        /// <summary>
        /// 下载失败的事件处理
        /// </summary>
        public abstract event DownLoadHandler DownLoadFailed;
        /// <summary>
        /// 取不到下载URl
        /// </summary>
        public abstract event DownLoadHandler DownUrlUnValid;
        /// <summary>
        /// 时时下载的事件
        /// </summary>
        public abstract event DownLoadHandler DownAlwayed;
        /// <summary>
        /// P2P下载错误事件
        /// </summary>
        public abstract event DownLoadHandler p2pDownError;


        /// <summary>
        /// The backing fields below are set only through their property setters, so each change
        /// raises the matching notifications.
        /// </summary>
        private MusicDownLoadInfo _musicInfo;
        private string _url = null;
        private double _rate = 0.0;
        private EPartFileStatus _tstatus;
        private ulong _recSize = 0;
        /// <summary>
        /// Starts at 1, not 0, so a division by the raw field before any size is known cannot
        /// divide by zero.
        /// </summary>
        private ulong _fileSize = 1;
        #region 属性集
        private long _taskid = 0;
        /// <summary>
        /// These auto-properties carry task metadata without change notification, so a bound view
        /// does not refresh when they change.
        /// </summary>
        public     string UrlMD5 { get; set; }
        public long downtime { get; set; }
        public long filelength { get; set; }
        public bool PushMusic { get; set; }
        public int savetype { get; set; }
        public string SeedUrl { get; set; }
        public int Url_Type { get; set; }
        public string Coding_Standard { get; set; }
        public int CmdPid { get; set; }
        public int DownType { get; set; }
        public long AddTaskTime { get; set; }
        public int TaskIndex { get; set; }
        public int ClientBury { get; set; }
        public int Fristp2p { get; set; }
        public int P2PState { get; set; }
        /// <summary>
        /// 下载文件是否成功初始化完全
        /// </summary>
        private bool isInit = false;
        /// <summary>
        /// 下载的URL地址
        /// </summary>
        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
                // Also raises FileName, so anything bound to the displayed name reads it again
                // after the URL changes.
                OnPropertyChanged("Url");
                OnPropertyChanged("FileName");
            }
        }
        /// <summary>
        /// 下载保存文件的路径
        /// </summary>
        public string SavePath = null;
        /// <summary>
        /// 下载文件的名称
        /// </summary>
        public string FileName
        {
            get
            {
                // Any exception thrown while reading MusicInfo.MusicNo, such as MusicInfo being
                // null, is swallowed and an empty string is returned. A null MusicNo is returned
                // as null.
                try
                {
                    return MusicInfo.MusicNo;
                }
                catch { }
                return string.Empty;
            }
        }
        /// <summary>
        /// 下载的ID
        /// </summary>
        public long TaskId
        {
            get
            {
                return _taskid;
            }
            set
            {
                _taskid = value;
                OnPropertyChanged("TaskId");
            }
        }
        /// <summary>
        /// 下载文件的字节大小
        /// </summary>
        public ulong FileSize
        {
            get
            {
                // Reports 1 until a real size has been set. For example, before initialization, or
                // after a size of 0 was stored, FileSize reads 1, which keeps the division in
                // Percent finite.
                if (!isInit || _fileSize == 0)
                {
                    return 1;
                }
                else
                {
                    return _fileSize;
                }
            }
            set
            {
                // Only a size above 1 marks the task as initialized. Storing 0 or 1 keeps the
                // value but leaves isInit unchanged, and this setter never clears it.
                if (value > 1)
                {
                    isInit = true;
                }
                _fileSize = value;
                // ShowFileSize and Percent both derive from the size, so they are announced
                // together with it.
                OnPropertyChanged("FileSize");
                OnPropertyChanged("ShowFileSize");
                OnPropertyChanged("Percent");
            }
        }
        /// <summary>
        /// 已经下载的字节数
        /// </summary>
        public ulong RecSize
        {
            get
            {
                return _recSize;
            }
            set
            {
                // Every progress update also raises Percent, so a bound progress display
                // recalculates on each received chunk.
                _recSize = value;
                OnPropertyChanged("RecSize");
                OnPropertyChanged("Percent");
            }
        }
        /// <summary>
        /// 下载状态
        /// </summary>
        public EPartFileStatus Tstatus
        {
            get
            {
                return _tstatus;
            }
            set
            {
                // ShowStatus maps this value to text, so it is raised whenever the status changes.
                _tstatus = value;
                OnPropertyChanged("Tstatus");
                OnPropertyChanged("ShowStatus");
            }
        }
        /// <summary>
        /// 下载的流量速率
        /// </summary>
        public double Rate
        {
            get
            {
                return _rate;
            }
            set
            {
                _rate = value;
                OnPropertyChanged("Rate");
                OnPropertyChanged("ShowRate");
            }
        }
        /// <summary>
        /// Backs IsCheck, which appears to track whether the task is selected in a list.
        /// </summary>
        private bool _isChecked = false;
        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool IsCheck
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsCheck");
            }
        }
        /// <summary>
        /// 文件大小格式化
        /// </summary>
        public string ShowFileSize
        {
            get
            {
                // Shows "0 B" until a size above 1 has marked the task initialized. After that,
                // the size is converted to long and passed to the shared ByteFormat helper.
                if (!isInit)
                {
                    return "0 B";
                }
                else
                {
                    return global::Common.com.ByteFormat.ToString(Convert.ToInt64(FileSize));
                }
            }
        }
        /// <summary>
        /// 下载歌曲的对象
        /// </summary>
        public MusicDownLoadInfo MusicInfo
        {
            get
            {
                return _musicInfo;
            }
            set
            {
                _musicInfo = value;
                OnPropertyChanged("MusicInfo");
            }
        }
        /// <summary>
        /// 是否初始化完成
        /// </summary>
        public bool IsInit
        {
            get
            {
                return isInit;
            }
            // Setting this to false makes FileSize read 1, ShowFileSize read "0 B" and Percent
            // read "0.0%". Only IsInit is raised here, so those values refresh on the next
            // FileSize or RecSize change.
            set
            {
                isInit = value;
                OnPropertyChanged("IsInit");
            }
        }
        /// <summary>
        /// 完成百分比
        /// </summary>
        public string Percent
        {
            get
            {
                // Until initialized, the percentage is fixed at "0.0%" whatever RecSize holds.
                if (!isInit)
                {
                    return "0.0%";
                }
                else
                {
                    if (FileSize == 0)
                    {
                        return "0.0%";
                    }
                    else
                    {
                        // The multiplication by 100.0 makes the division floating point. The
                        // format "0.##" drops trailing zeros: 512 of 2048 gives "25%" and 1000 of
                        // 3000 gives "33.33%".
                        return string.Format("{0:0.##}%", (RecSize * 100.0 / FileSize));
                    }
                }
            }
        }
        
        
        
        /// <summary>
        /// 速度显示
        /// </summary>
        public string ShowRate
        {
            get
            {
                try
                {
                    // The rate is scaled by 1000 and converted to long before formatting, so 1.5
                    // becomes 1500. Convert.ToInt64 rounds to the nearest integer and throws
                    // OverflowException for NaN, infinity or values out of range.
                    return global::Common.com.ByteFormat.ToString(Convert.ToInt64(Rate * 1000.0)) + "/S";
                }
                catch (Exception exp)
                {
                    // A failed conversion is logged with a fixed category and the exception
                    // message, and the getter then falls back to "MAX/S".
                    global::Common.com.ClassLoger.Error("CloudClient", new string[] { "Emule", "ShowRate" + exp.Message });
                }
                return "MAX/S";
                
            }
        }
        /// <summary>
        /// 显示状态
        /// </summary>
        public string ShowStatus
        {
            get
            {
                string ret = "";
                // A status not listed here leaves the result as an empty string. PS_HASHING,
                // PS_UNKNOWN and PS_WAITINGFORHASH all show the same unknown-state text.
                switch (Tstatus)
                {
                    case EPartFileStatus.PS_COMPLETE:
                        ret = "下载完成";
                        break;
                    case EPartFileStatus.PS_COMPLETING:
                        ret = "正在完成";
                        break;
                    case EPartFileStatus.PS_EMPTY:
                        ret = "正在下载";
                        break;
                    case EPartFileStatus.PS_ERROR:
                        ret = "下载错误";
                        break;
                    case EPartFileStatus.PS_HASHING:
                        ret = "未知状态";
                        break;
                    case EPartFileStatus.PS_INSUFFICIENT:
                        ret = "空间不足";
                        break;
                    case EPartFileStatus.PS_PAUSED:
                        ret = "暂停";
                        break;
                    case EPartFileStatus.PS_READY:
                        ret = "准备开始";
                        break;
                    case EPartFileStatus.PS_UNKNOWN:
                        ret = "未知状态";
                        break;
                    case EPartFileStatus.PS_WAITINGFORHASH:
                        ret = "未知状态";
                        break;
                    case EPartFileStatus.PS_Failed:
                        ret = "下载失败";
                        break;
                    case EPartFileStatus.PS_AlwayDown:
                        ret = "时时下载中";
                        break;
                    case EPartFileStatus.PS_PushDown:
                        ret = "推送下载中";
                        break;
                    case EPartFileStatus.PS_ErrorSpace:
                        ret = "空间不足";
                        break;
                    case EPartFileStatus.PS_ErrorServer:
                        ret = "未检测到视频服务器";
                        break;
                    case EPartFileStatus.PS_ErrorUrl:
                        ret = "请求频繁请一分钟后重试";
                        break;
                    case EPartFileStatus.PS_ErrorUser:
                        ret = "登陆过期请重新登陆";
                        break;
                    case EPartFileStatus.PS_NotDownUrl:
                        ret = "歌曲已下架";
                        break;
                    case EPartFileStatus.PS_NetworkError:
                        ret = "网络异常";
                        break;
                }
                return ret;
            }
        }
        /// <summary>
        /// 最后一次请求地址
        /// </summary>
        public long last_reqtime { get; set; }
        public long start_reqtime { get; set; }
        public int Zero_Times { get; set; }

        private string _toolinfo = "";
        /// <summary>
        /// The getter writes the status text into the backing field for each listed status and then
        /// returns it. A value set directly therefore survives a read only while Tstatus is outside
        /// those cases.
        /// </summary>
        public string ToolInfo
        {
            set
            {
                _toolinfo = value;
                OnPropertyChanged("ToolInfo");
            }
            get
            {
                // Mirrors ShowStatus case by case, except that PS_NetworkError carries a longer
                // message asking the user to check the network.
                switch (Tstatus)
                {
                    case EPartFileStatus.PS_COMPLETE:
                        _toolinfo = "下载完成";
                        break;
                    case EPartFileStatus.PS_COMPLETING:
                        _toolinfo = "正在完成";
                        break;
                    case EPartFileStatus.PS_EMPTY:
                        _toolinfo = "正在下载";
                        break;
                    case EPartFileStatus.PS_ERROR:
                        _toolinfo = "下载错误";
                        break;
                    case EPartFileStatus.PS_HASHING:
                        _toolinfo = "未知状态";
                        break;
                    case EPartFileStatus.PS_INSUFFICIENT:
                        _toolinfo = "空间不足";
                        break;
                    case EPartFileStatus.PS_PAUSED:
                        _toolinfo = "暂停";
                        break;
                    case EPartFileStatus.PS_READY:
                        _toolinfo = "准备开始";
                        break;
                    case EPartFileStatus.PS_UNKNOWN:
                        _toolinfo = "未知状态";
                        break;
                    case EPartFileStatus.PS_WAITINGFORHASH:
                        _toolinfo = "未知状态";
                        break;
                    case EPartFileStatus.PS_Failed:
                        _toolinfo = "下载失败";
                        break;
                    case EPartFileStatus.PS_AlwayDown:
                        _toolinfo = "时时下载中";
                        break;
                    case EPartFileStatus.PS_PushDown:
                        _toolinfo = "推送下载中";
                        break;
                    case EPartFileStatus.PS_ErrorSpace:
                        _toolinfo = "空间不足";
                        break;
                    case EPartFileStatus.PS_ErrorServer:
                        _toolinfo = "未检测到视频服务器";
                        break;
                    case EPartFileStatus.PS_ErrorUrl:
                        _toolinfo = "请求频繁请一分钟后重试";
                        break;
                    case EPartFileStatus.PS_ErrorUser:
                        _toolinfo = "登陆过期请重新登陆";
                        break;
                    case EPartFileStatus.PS_NotDownUrl:
                        _toolinfo = "歌曲已下架";
                        break;
                    case EPartFileStatus.PS_NetworkError:
                        _toolinfo = "网络异常，请检查当前网络";
                        break;
                }
                return _toolinfo;
            }
        }

        public string MD5 { get; set; }
        #endregion
        #region 构造函数


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="url">文件GUID </param>
        /// <param name="savePath">文件保存路径</param>
        public DownLoaderAbs(string url, string savePath, MusicDownLoadInfo m)
        {
            // The assignments go through the property setters, which raise notifications. No
            // handler can be attached yet during construction, so nothing is delivered.
            Url = url;
            MusicInfo = m;
            SavePath = savePath;
            // Every task begins paused. Moving it to another state is left to subclasses through
            // the abstract operations and the Tstatus setter.
            Tstatus = EPartFileStatus.PS_PAUSED;
        }
        /// <summary>
        /// 抽象方法
        /// </summary>
        /// <returns></returns>
        public abstract EmuleResult DownloadToFile(bool isDownNow);
        /// <summary>
        /// 停止下载
        /// </summary>
        /// <returns></returns>
        public abstract EmuleResult StopTask();
        /// <summary>
        /// 结束下载
        /// </summary>
        /// <param name="isdeleteFile">是否删除文件</param>
        /// <returns></returns>
        public abstract EmuleResult DeleteTask(bool isdeleteFile);
        /// <summary>
        /// 继续下载
        /// </summary>
        /// <returns></returns>
        public abstract EmuleResult ContinueTask();
        /// <summary>
        ///  销毁
        /// </summary>
        public abstract void Dispose();
        /// <summary>
        /// 判断是否有事件
        /// </summary>
        /// <returns></returns>
        public abstract bool IsHasDownEvent();
        /// <summary>
        /// 判断是否有事件
        /// </summary>
        /// <returns></returns>
        public abstract bool IsHasDownFailedEvent();
        /// <summary>
        /// 判断是否有事件
        /// </summary>
        /// <returns></returns>
        public abstract bool IsHasDownUrlUnValid();
        /// <summary>
        /// 判断是否有事件
        /// </summary>
        /// <returns></returns>
        public abstract bool IsHasDownAlwayed();
        /// <summary>
        /// 是否有P2P下载错误事件
        /// </summary>
        /// <returns></returns>
        public abstract bool IsHasp2pDownError();
        #endregion
        #region INotifyPropertyChanged 成员
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Private, so subclasses raise notifications only through the public setters. When no
        /// handler is attached, nothing is raised.
        /// </summary>
        private void OnPropertyChanged(string proper)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(proper));
            }
        }
        #endregion
    }
}
