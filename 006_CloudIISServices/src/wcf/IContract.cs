using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using Cloud.ShowModels.Json;
using Cloud.ShowModels.local;

namespace Cloud.IISServices.wcf
{
    /// <summary>
    /// 服务端 REST 接口 (http://127.0.0.1:21452/cloud/...), 地址名按 010 LoginAPI 与 003 的调用
    /// </summary>
    [ServiceContract]
    public interface IContract
    {
        [OperationContract, WebGet(UriTemplate = "hello?storeid={storeid}&uname={uname}")]
        Stream hello(string storeid, string uname);

        [OperationContract, WebGet(UriTemplate = "shello")]
        Stream shello();

        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "login", ResponseFormat = WebMessageFormat.Json)]
        JsonT<int> login(Stream s);

        [OperationContract, WebGet(UriTemplate = "recovery", ResponseFormat = WebMessageFormat.Json)]
        JsonT<int> recoverymedia();

        [OperationContract, WebGet(UriTemplate = "sendmsg?msgid={msgid}&data={data}", ResponseFormat = WebMessageFormat.Json)]
        JsonT<int> sendmsg(string msgid, string data);

        [OperationContract, WebGet(UriTemplate = "sendmsgnew?waringmsg={waringmsg}", ResponseFormat = WebMessageFormat.Json)]
        JsonT<int> sendmsgnew(string waringmsg);

        [OperationContract, WebGet(UriTemplate = "getfileservers", ResponseFormat = WebMessageFormat.Json)]
        JsonResult<FileServer> getfileservers();

        [OperationContract, WebGet(UriTemplate = "getmaingroup", ResponseFormat = WebMessageFormat.Json)]
        JsonT<int> getmaingroup();

        [OperationContract, WebGet(UriTemplate = "userstatus")]
        Stream userstatus();

        [OperationContract, WebGet(UriTemplate = "updateappseting", ResponseFormat = WebMessageFormat.Json)]
        JsonT<int> updateappseting();

        [OperationContract, WebGet(UriTemplate = "debug?isdebug={isdebug}", ResponseFormat = WebMessageFormat.Json)]
        JsonT<int> debug(int isdebug);

        [OperationContract, WebGet(UriTemplate = "clouduse", ResponseFormat = WebMessageFormat.Json)]
        JsonT<int> clouduse();

        [OperationContract, WebGet(UriTemplate = "pushmusicrecord", ResponseFormat = WebMessageFormat.Json)]
        JsonT<int> pushmusicrecord();

        [OperationContract, WebGet(UriTemplate = "enginelogin", ResponseFormat = WebMessageFormat.Json)]
        JsonT<int> enginelogin();

        [OperationContract, WebGet(UriTemplate = "getincerdown", ResponseFormat = WebMessageFormat.Json)]
        JsonT<PushRecord> getincerdown();

        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "saveincerdown", ResponseFormat = WebMessageFormat.Json)]
        JsonT<int> saveincerdown(Stream s);

        [OperationContract, WebGet(UriTemplate = "downlog?downcon={downcon}&keys={keys}&type={type}", ResponseFormat = WebMessageFormat.Json)]
        JsonT<string> downlog(string downcon, string keys, int type);

        [OperationContract, WebGet(UriTemplate = "engineleft", ResponseFormat = WebMessageFormat.Json)]
        JsonT<int> engineleft();

        [OperationContract, WebGet(UriTemplate = "getp2psharesetting", ResponseFormat = WebMessageFormat.Json)]
        JsonT<string> getp2psharesetting();

        [OperationContract, WebGet(UriTemplate = "deldownclient", ResponseFormat = WebMessageFormat.Json)]
        JsonT<int> deldownclient();

        [OperationContract, WebGet(UriTemplate = "getopenmarkmls", ResponseFormat = WebMessageFormat.Json)]
        JsonT<int> getopenmarkmls();
    }
}
