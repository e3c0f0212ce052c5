using System.Runtime.InteropServices;
using System.Text;

namespace Cloud.FileTransmit.ThunderDown
{
    /// <summary>
    /// Native bindings for the download engine. Call StarteMule before any other entry point, and
    /// call RegisterClient after it but before any task is created; otherwise the other calls fail.
    /// </summary>
    public class ThunderDownHelper
    {
         /// <summary>
        /// 部分下载文件的后缀名
        /// </summary>
        public const string PartPostfix = ".td";
        /// <summary>
        /// 保存下载记录的文件后缀名，此文件名必须为DefaultDownloadPath+下载文件名+RecordPostfix组成。 
        /// </summary>
        public const string RecordPostfix = ".td.cfg";

        /// <summary>
        /// 负责启动下载引擎。如果下载引擎未启动，其他下载接口都将运行失败。
        /// </summary>
        [DllImport("thunder.dll")]
        public static extern int StarteMule();

        /// <summary>
        /// 创建新的下载任务
        /// </summary>
        /// <param name="FIleUrl">要下载的文件链接</param>
        /// <param name="mReferenceUrl">引用URL，如果没有，请设置为NULL</param>
        /// <param name="FilePath">要下载的文件要保存到本地的哪个目录（注意：不要以分隔符结束）</param>
        /// <param name="mFileName">要下载的文件要保存为的名字</param>
        /// <param name="mTaskID">下载任务的ID</param>
        /// <param name="Paused">是否创建后暂停不下载？TRUE 即暂停不下载等待用户调用继续下载方法；FALSE 即创建后立即自动开始下载</param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CreateTask(string FIleUrl,
                                             string mReferenceUrl,
                                             string FilePath,
                                             string mFileName,
                                             ref long mTaskID,
                                             bool Paused);

        /// <summary>
        /// 继续处于暂停状态的下载任务
        /// </summary>
        /// <param name="mTaskID">要继续的下载任务ID，通过调用CreateTask创建获得</param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ResumeTask(long mTaskID);

        /// <summary>
        /// 获取下载任务的相关信息（包括下载状态、文件大小，已下载数据等）
        /// </summary>        
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetTaskInfo(ref ulong mStatus, ref ulong mFileSize, ref long mRecvSize, long mTaskID);
       

        /// <summary>
        /// 根据部分下载文件创建下载任务。可在下载初期获取文件链接，失败后恢复下载。为无效的文件连接时也可以用此方法续传、恢复。
        /// </summary>
        /// <param name="mFileUrl">文件链接地址</param>
        /// <param name="mReferenceUrl">引用URL，如果没有，请设置为NULL</param>
        /// <param name="mTaskID">下载任务的ID</param>
        /// <param name="Paused">是否创建后暂停不下载？TRUE 即暂停不下载等待用户调用继续下载方法；FALSE 即创建后立即自动开始下载</param>
        /// <param name="mFilePath">文件保存目录（不以\结束）</param>
        /// <param name="mFileName">文件保存名称</param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ContinueTaskFromPartFile(string mFileUrl,
                                                           string mReferenceUrl,
                                                           ref long mTaskID,
                                                           bool Paused,
                                                           string mFilePath,
                                                           string mFileName);

        /// <summary>
        /// 暂停下载任务
        /// </summary>
        /// <param name="mTaskID">用CreateTask创建的任务ID</param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int StopTask(long mTaskID);

        /// <summary>
        /// 关闭下载引擎
        /// </summary>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ExiteMule();

        /// <summary>
        /// 删除下载任务
        /// </summary>
        /// <param name="mTaskID">要被删除的任务id</param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool DeleteTask(long mTaskID);

        /// <summary>
        /// 设置迅雷下载速度限制（对所有迅雷任务都起作用）
        /// </summary>
        /// <param name="dwValue">下载速度限制（以bytes/秒为单位，其中0为取消限制）</param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetDownloadSpeedLimit(ulong dwValue);

        /// <summary>
        /// 取消下载限速
        /// </summary>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CancelXunleiSpeedLimit();

        /// <summary>
        /// 设置上传限速
        /// </summary>
        /// <param name="dwoutnatLitmit">公网上传速度（bytes/s）</param>
        /// <param name="dwInnatLimit">局域网上传速度（bytes/s）</param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetXunleiUploadSpeedLimit(ulong dwoutnatLitmit, ulong dwInnatLimit);

        /// <summary>
        /// 获取失败任务的信息
        /// </summary>
        /// <param name="plFailureErrorCode">失败错误码。详细信息参考ThunderErrorCode.h中的FILE_DOWNLOAD_TASK_ERROR_CODE</param>
        /// <param name="mTaskID">要查询错误信息的任务ID</param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetFailureTaskDetail(ref long plFailureErrorCode, long mTaskID);

        /// <summary>
        /// 判断某个文件是否存在迅雷的临时区里，用FIleName.td判断。 
        /// </summary>
        /// <param name="lpwszFullPath"></param>
        /// <param name="pbResult"></param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsXunleiTempFileExist(string lpwszFullPath, ref bool pbResult);

        /// <summary>
        /// 删除迅雷的临时文件（先会判断下迅雷临时区是否有此文件）
        /// </summary>
        /// <param name="lpwszFullPath">要被删除的文件路径名（绝对路经，不是文件名）</param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool DeleteXunleiTempFile(string lpwszFullPath);

        /// <summary>
        /// 通知Hub，文件被删除了。此API会阻塞，建议Client模块异步调用
        /// </summary>
        /// <param name="lpwszFullPath"></param>
        /// <param name="pbyCid"></param>
        /// <param name="ullFileSize"></param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NotifyHubDeleted(string lpwszFullPath, byte[] pbyCid, ulong ullFileSize);

        /// <summary>
        /// 通知Hub，文件移动了。此api会阻塞，建议Client模块异步调用。
        /// </summary>
        /// <param name="lpwszFullPath"></param>
        /// <param name="lpwszNewPath"></param>
        /// <param name="pbyCid"></param>
        /// <param name="dwFileSize"></param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NotifyHubMoved(string lpwszFullPath, string lpwszNewPath, byte[] pbyCid, uint dwFileSize);

        /// <summary>
        /// 更新data文件路径.
        /// </summary>
        /// <param name="lpwszDataFile"></param>
        /// <param name="LpwszUrl"></param>
        /// <param name="lpwszReferenceUrl"></param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int UpdateDataFile(string lpwszDataFile, string LpwszUrl, string lpwszReferenceUrl);

        /// <summary>
        /// 注册本引擎版本与用户id等(注意：在创建任务之前且引擎启动函数已执行了）
        /// </summary>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int RegisterClient();

        /// <summary>
        /// 设置统计的引用地址
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="lpwszReferenceUrl"></param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetStatReferenceUrl(long taskId, string lpwszReferenceUrl);

        /// <summary>
        /// 设置统计信息上报策略(注意：在创建任务之前且引擎启动函数已执行了，但注册成功前调用该接口无效）
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="lStrategy">1为移动用户默认策略等.</param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetReportStategy(long taskId, long lStrategy);

        /// <summary>
        /// 设置资源使用的策略(注意：在创建任务之前且引擎启动函数已执行了；但注册成功前调用该接口的话，此设置方式在任务创建开始下载后、删除重建任务、以及重启迅雷后都恢复为默认值）
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="lStrategy">如果高速通道是断的，原始资源下载错误次数达4次后，是否允许下载ED2k(缺省允许 1禁止）</param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetResourceUseStrategy(long taskId, long lStrategy);

        /// <summary>
        /// 设置线程数
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="dwOrigin">普通线程数，OriginUrl 专用</param>
        /// <param name="dwTotal">线程数总和，OriginUrl 总和（退化资源失败时将只用此值，缺省值3，为0时采用缺省值吧 ）</param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetThreadCount(long taskId, ulong dwOrigin, ulong dwTotal);

        /// <summary>
        /// 设置 OriginUrl 失败退化重试的策略(注意：接口影响全局，与特定taskid无关）
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="ResouceType">1-ed2k 2-电驴和QT资源(连接数为0退化） 其値可相加</param>
        /// <param name="dwInterval">退化重试间隔，单位秒,为0时采用缺省值15</param>
        /// <param name="dwTryTimes">退化重试次数，为0时采用缺省值0，即失败不退化重试</param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetOriginalResourceRetryStrategy(long taskId, ulong ResouceType, ulong dwInterval, ulong dwTryTimes);

        /// <summary>
        /// 为下载任务设置类型，只供统计用，不影响底层下载
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="dwType">类型</param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetTaskType(long taskId, ulong dwType);

        /// <summary>
        /// 将URL Info结构转换成用户可读的普通URL字符串
        /// </summary>
        /// <param name="uinfo"></param>
        /// <param name="lpwszUrl"></param>
        /// <param name="pdwUrlLength"></param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int UrlInfoToString(ref url_info uinfo, StringBuilder lpwszUrl, ref ulong pdwUrlLength);

        /// <summary>
        /// 解析文件名
        /// </summary>
        /// <param name="lpwResult"></param>
        /// <param name="pdwResult"></param>
        /// <param name="lpwszFullPath"></param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ParseFileName(StringBuilder lpwResult, ref ulong pdwResult, string lpwszFullPath);

        /// <summary>
        /// 获取此节点的UID
        /// </summary>
        /// <param name="pbyPeerId"></param>
        /// <returns></returns>
        [DllImport("thunder.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetPeerId([Out] byte[] pbyPeerId);
    }
}
