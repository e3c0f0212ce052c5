using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using Cloud.ShowModels.Json;

namespace Cloud.UpdateSong
{
    /// <summary>
    /// 磁盘 REST 接口 (http://服务器:21455/disk/...), 地址名按 010 DiskCheckViewModel 的调用
    /// </summary>
    [ServiceContract]
    public interface IDisk
    {
        [OperationContract, WebGet(UriTemplate = "")]
        Stream hello();

        [OperationContract, WebGet(UriTemplate = "getallfiles?file={file}")]
        Stream getallfiles(string file);

        [OperationContract, WebGet(UriTemplate = "createfiles?file={file}", ResponseFormat = WebMessageFormat.Json)]
        JsonT<int> createallfiles(string file);

        [OperationContract, WebGet(UriTemplate = "diskinfo?disk={disk}", ResponseFormat = WebMessageFormat.Json)]
        DiskList diskinfo(string disk);

        [OperationContract, WebGet(UriTemplate = "filelength?file={file}", ResponseFormat = WebMessageFormat.Json)]
        DiskList filelength(string file);

        [OperationContract, WebGet(UriTemplate = "delfile?file={file}", ResponseFormat = WebMessageFormat.Json)]
        DiskList delfile(string file);

        [OperationContract, WebGet(UriTemplate = "move?file={file}&url={url}&isexec={isexec}", ResponseFormat = WebMessageFormat.Json)]
        JsonT<int> movefile(string file, string url, int isexec);

        [OperationContract, WebGet(UriTemplate = "exists?file={file}", ResponseFormat = WebMessageFormat.Json)]
        JsonT<int> exists(string file);

        [OperationContract, WebGet(UriTemplate = "readdiskstate", ResponseFormat = WebMessageFormat.Json)]
        JsonT<int> readdiskstate();

        [OperationContract, WebGet(UriTemplate = "unpackfile?file={file}&unpath={unpath}", ResponseFormat = WebMessageFormat.Json)]
        JsonT<int> unpackfile(string file, string unpath);
    }

    /// <summary>
    /// 磁盘/文件列表结果 (010 读 code, matches[].size)
    /// </summary>
    public class DiskList
    {
        public int code { get; set; }
        public string msg { get; set; }
        public List<Disk> matches { get; set; }
        public int total { get; set; }
    }

    public class Disk
    {
        public string name { get; set; }
        public long size { get; set; }
    }
}
