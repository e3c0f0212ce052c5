/*
 * Defines the web service contract for download tasks. Every operation returns JsonT<int>
 * serialised as JSON. All operations except MusicDownList are GET requests whose inputs come from
 * the query string, with each value bound through UriTemplate to the parameter named in braces.
 * MusicDownList takes its input as the raw POST body. A query value that cannot be converted to a
 * typed parameter is rejected by the framework before the method body runs.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;
using Cloud.ShowModels.Json;
namespace Cloud.ViewModes.Wcf
{
    /// <summary>
    /// The URI templates give the route names callers must use, which in some cases differ from the
    /// method names; for example, DeleteMusicList is reached at CommonDelete.
    /// </summary>
    [ServiceContract]
    public interface IDownTask
    {
        /// <summary>
        /// 添加下载一条记录
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        [WebInvoke(Method = "GET", UriTemplate = "addtask?no={no}", ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        JsonT<int> addtask(string no);

        /// <summary>
        /// 调试模式
        /// </summary>
        /// <param name="isdebug"></param>
        /// <returns></returns>
        [WebInvoke(Method = "GET", UriTemplate = "debug?isdebug={isdebug}", ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        JsonT<int> debug(int isdebug);

        /// <summary>
        /// 下载动作 serverType服务器类型  0,引擎下载1、APP下载、卸载2、软件升级
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        [WebInvoke(Method = "GET", UriTemplate = "enginedown?no={no}&Optype={OpType}&MovieType={MovieType}&FileType={FileType}", ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        JsonT<int> enginedown(string no, string OpType, string MovieType, string FileType);

        /// <summary>
        /// 当前下载状态
        /// </summary>
        /// <param name="CurrentStatus"></param>
        /// <returns></returns>
        [WebInvoke(Method = "GET", UriTemplate = "donwCurrentStatus?CurrentStatus={CurrentStatus}", ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        JsonT<int> donwCurrentStatus(double CurrentStatus);

        /// <summary>
        /// 上传下载歌曲列表
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", UriTemplate = "MusicDownList", ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        JsonT<int> MusicDownList(Stream stream);

        /// <summary>
        /// 设置上次保存信息   savetype值为1时表示只保存到数据库 2只保存下载列表，3是上述两者都保存
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        [WebInvoke(Method = "GET", UriTemplate = "DownSaveInfo?key={key}&MusicNo={MusicNo}&OpType={OpType}&savetype={savetype}", ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        JsonT<int> DownSaveInfo(string key, string MusicNo, int OpType, int savetype);

        /// <summary>
        /// 立即推送下载进度状态
        /// </summary>
        /// <param name="beginDown"></param>
        /// <returns></returns>
        [WebInvoke(Method = "GET", UriTemplate = "PushEngineStatus?BeginDown={beginDown}", ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        JsonT<int> PushEnginestatus(int beginDown);

        /// <summary>
        /// 客户端上线查询
        /// </summary>
        /// <returns></returns>
        [WebInvoke(Method = "GET", UriTemplate = "CloudClientState", ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        JsonT<int> CloudClientState();

        /// <summary>
        /// 删除失效视频
        /// </summary>
        /// <param name="musicno"></param>
        /// <returns></returns>
        [WebInvoke(Method = "GET", UriTemplate = "CommonDelete?MusicNo={musicno}", ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        JsonT<int> DeleteMusicList(int musicno);

        /// <summary>
        /// 删除失效视频
        /// </summary>
        /// <returns></returns>
        [WebInvoke(Method = "GET", UriTemplate = "CommonDeleteAlway", ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        JsonT<int> CommonDeleteAlway();

    }
}
