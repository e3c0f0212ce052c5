/*
 * Reads and writes song data for a client that talks both to a remote music service and to a local
 * database that is either SQL Server or MySQL. Remote methods build a Parameter list, sign it with
 * HttpUtils.Ins.ParamSign (keyed with AuthApp.AppKey or an empty key), send a GET to an EndPoint
 * address and unpack a JsonResult or JsonT whose code of 1 marks success. Local methods branch on
 * DataBaseCommon.Int.dbtype: 1 selects SqlParameter objects and T-SQL text, while 2, or the else
 * branch, selects MySqlParameter objects and MySQL text. AddMedias joins both sides by fetching a
 * song, its singers and its lyric remotely, then writing them through KaraokChangeOperation into
 * the local song, singer and download tables. The private GetList overloads turn remote Music
 * lists or local DataTables into ShowMusic rows for display.
 */
using System;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;using Common.com;
using System.Data;
using System.Collections.Generic;using MySql.Data.MySqlClient;
using System.Text;
using System.Data.SqlClient;
using Cloud.ShowModels.local;
using Cloud.Foundations;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Cloud.FileTransmit.DownManage;

namespace Cloud.DataAccess
{
    /// <summary>
    /// 歌曲信息操作类
    /// </summary>
    public class MusicAccess
    {
        /// <summary>
        /// Shared LocalAccess instance; only AddCloudMusicInfo uses it, to pass a converted song to
        /// SyncMusic.
        /// </summary>
        private LocalAccess _localaccess = new LocalAccess();

        #region 远程相关

        /// <summary>
        /// 获取歌曲后缀
        /// </summary>
        /// <returns></returns>
        public string GetMusicExtension()
        {
            try
            {
                // The op is appended as a literal query string and is not signed, unlike the
                // ParamSign-based calls in the rest of this class.
                string posturl = EndPoint.MusicAddress + "?op=cloudextension";
                string res = HttpUtils.Ins.GET(posturl, 5000 + 0, null);
                JsonT<string> jr = JsonHelper.DeserializeObject<JsonT<string>>(res);
                // On success the server's result is returned as it is, even when it is null; a
                // null jr throws inside the try and so ends in the fallback below.
                return jr.result;
            }
            catch(Exception ex)
            {
                ClassLoger.Error("MusicAccess", "GetMusicExtension", ex.Message);
            }
            // Reached only after an exception in the request or parsing; callers then get this
            // pipe-separated default list of extensions.
            return ".mpg|.ts";
        }


        /// <summary>
        /// 获取歌曲授权地区
        /// </summary>
        /// <param name="dogname"></param>
        /// <returns></returns>
        public string GetMusicAuthorize(string dogname)
        {
            // No try/catch wraps this call, so a network or JSON failure propagates to the caller
            // rather than producing the "0" fallback.
            List<Parameter> plist = new List<Parameter>();
            plist.Add(new Parameter("op", "getktvauth"));
            plist.Add(new Parameter("dogname", dogname));
            string p = HttpUtils.Ins.ParamSign(plist, "");
            JsonT<string> ret = JsonHelper.DeserializeObject<JsonT<string>>(HttpUtils.Ins.GET(EndPoint.AuthAreaAddress, p, 5000 + 0, null));
            // Any code other than 1 returns the string "0"; with code 1 the server's result string
            // is returned, which can be null.
            if (ret.code == 1)
            {
                return ret.result;
            }
            return "0";
        }


        /// <summary>
        /// Fetches one page of songs with musictype 1 from the remote catalogue and converts them
        /// with the List&lt;Music&gt; overload of GetList, numbering rows from 1. pagecount
        /// receives the server's result.total only when matches is non-null; every other path,
        /// including an exception, leaves it 0 and returns an empty collection.
        /// </summary>
        public ObservableCollection<ShowMusic> GetThunderMusicList(int pageindex, int pagesize, int depot, bool isnormal, out int pagecount)
        {
            // Assigned first so the out parameter has a value on every path, including the catch
            // block.
            pagecount = 0;
            try
            {
                List<Parameter> plist = new List<Parameter>();
                plist.Add(new Parameter("op", "getmusicclasslist"));
                plist.Add(new Parameter("pageindex", pageindex));
                plist.Add(new Parameter("pagesize", pagesize));
                plist.Add(new Parameter("musictype", 1));
                plist.Add(new Parameter("depot", depot));

                string p = HttpUtils.Ins.ParamSign(plist, "");
                JsonResult<Music> ret = JsonHelper.DeserializeObject<JsonResult<Music>>(HttpUtils.Ins.GET(EndPoint.MusicAddress, p, 5000 + 0, null));
                if (ret.code == 1)
                {
                    // ret.result is read without a null check; a null result throws and the catch
                    // below turns that into the empty collection.
                    if (ret.result.matches != null)
                    {
                        pagecount = ret.result.total;
                        return GetList(ret.result.matches, depot, isnormal);
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", "MusicAccess:GetThunderMusicList", ex.Message);
            }
            return new ObservableCollection<ShowMusic>();
        }

        /// <summary>
        /// 取全库优质新歌数返回
        /// </summary>
        /// <returns></returns>
        public List<int> Getgreatmusiclist()
        {
            try
            {
                // Unsigned request for a list of song numbers; on code 1 with a result present,
                // matches is returned unchanged and may itself be null, while any failure or
                // exception gives an empty list.
                List<Parameter> plist = new List<Parameter>();
                plist.Add(new Parameter("op", "getgreatmusiclist"));
                string p = HttpUtils.Ins.ParamSign(plist, "");
                JsonResult<int> ret = JsonHelper.DeserializeObject<JsonResult<int>>(HttpUtils.Ins.GET(EndPoint.MusicAddress, p, 5000 + 0, null));
                if (ret.code == 1 && ret.result!=null)
                {
                    return ret.result.matches;
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", "MusicAccess:Getgreatmusiclist", ex.Message);
            }
            return new List<int>();
        }

        /// <summary>
        /// 获取素材数据
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="storeid"></param>
        /// <param name="dogname"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public ObservableCollection<ShowMaterial>GetMaterialInfo(int userid, int storeid, string dogname, int type = 0)
        {
            // Signed with AuthApp.AppKey and carrying appid, so it follows the keyed signing path
            // rather than the empty-key one used by the calls above.
            List<Parameter> plist = new List<Parameter>();
            plist.Add(new Parameter("appid", AuthApp.AppID));
            plist.Add(new Parameter("op", "getmaterialinfo"));
            plist.Add(new Parameter("type", type));
            plist.Add(new Parameter("userid", userid));
            plist.Add(new Parameter("dogname", dogname));
            plist.Add(new Parameter("storeid", storeid));

            string p = HttpUtils.Ins.ParamSign(plist, AuthApp.AppKey);
            string ret = HttpUtils.Ins.GET(EndPoint.MusicAddress, p, 5000 + 0, null);
            // The list is created before parsing and returned empty for an empty reply, a code
            // other than 1, a null result or no matches; a non-empty reply that fails to parse
            // throws, because nothing here catches it.
            ObservableCollection<ShowMaterial> list = new ObservableCollection<ShowMaterial>();
            if (!string.IsNullOrEmpty(ret))
            {
                JsonResult<MaterialInfo> jr = JsonHelper.DeserializeObject<JsonResult<MaterialInfo>>(ret);
                if (jr.code == 1)
                {
                    if (jr.result != null)
                    {
                        if (jr.result.matches != null && jr.result.matches.Count > 0)
                        {
                            // Rows are numbered from 1 in the order the server sent them, e.g.
                            // three matches get No 1, 2 and 3; each cdate is converted to local
                            // time before display.
                            int no = 1;
                            foreach (MaterialInfo m in jr.result.matches)
                            {
                                list.Add(new ShowMaterial()
                                {
                                    CreateDate = m.cdate.ToLocalTime(),
                                    FileName = m.filename,
                                    FileType = m.type,
                                    Id = m.id,
                                    Name = m.name,
                                    SavePath = m.savepath,
                                    State = m.state,
                                    Version = m.version,
                                    SourcePath = m.baseurl,
                                    No = no
                                });
                                no++;
                            }
                        }
                    }
                }
            }
            return list;
        }


        /// <summary>
        /// 获取素材信息
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="storeid"></param>
        /// <param name="dogname"></param>
        /// <param name="ReturnType">0:全量库</param>
        /// <returns></returns>
        public List<ShowMaterial> GetMusicMaterialInfo(int userid, int storeid, string dogname, int normal, int depottype, int ReturnType = 0)
        {
            // Same reply handling and row numbering as GetMaterialInfo, but with op
            // getrefmusiclibrary, the extra depot and normal filters, ReturnType sent under the
            // name type, and a List instead of an ObservableCollection.
            List<Parameter> list = new List<Parameter>();
            list.Add(new Parameter("appid", AuthApp.AppID));
            list.Add(new Parameter("op", "getrefmusiclibrary"));
            list.Add(new Parameter("depot", depottype));
            list.Add(new Parameter("type", ReturnType));
            list.Add(new Parameter("normal", normal));
            list.Add(new Parameter("userid", userid));
            list.Add(new Parameter("dogname", dogname));
            list.Add(new Parameter("storeid", storeid));

            string url = EndPoint.MusicAddress;

            string param = HttpUtils.Ins.ParamSign(list, AuthApp.AppKey);

            // No try/catch: an exception from the request or from parsing reaches the caller.
            string ret = HttpUtils.Ins.GET(url, param, 5000 + 0, null);

            List<ShowMaterial> l_list = new List<ShowMaterial>();
            if (!string.IsNullOrEmpty(ret))
            {
                JsonResult<MaterialInfo> jr = JsonHelper.DeserializeObject<JsonResult<MaterialInfo>>(ret);
                if (jr.code == 1)
                {
                    if (jr.result != null)
                    {
                        if (jr.result.matches != null && jr.result.matches.Count > 0)
                        {
                            int no = 1;
                            foreach (MaterialInfo m in jr.result.matches)
                            {
                                l_list.Add(new ShowMaterial()
                                {
                                    CreateDate = m.cdate.ToLocalTime(),
                                    FileName = m.filename,
                                    FileType = m.type,
                                    Id = m.id,
                                    Name = m.name,
                                    SavePath = m.savepath,
                                    State = m.state,
                                    Version = m.version,
                                    SourcePath = m.baseurl,
                                    No = no
                                });
                                no++;
                            }
                        }
                    }
                }
            }
            return l_list;
        }


        #region 下载相关

        /// <summary>
        /// 新增歌曲下载信息
        /// </summary>
        /// <param name="args"></param>
        public void AddMusicDownLoad(int Userid, DownLoaderAbs args, int StoreId, int DownLoadType = 1)
        {
            try
            {
                // Maps the downloader's MusicInfo onto a ShowMusicDownload and sends it through
                // the AddMusicDownLoad(ShowMusicDownload) overload on a fresh MusicAccess; the
                // boolean result is discarded and any exception is only logged.
                new MusicAccess().AddMusicDownLoad(new ShowMusicDownload()
                {
                    DownLoadUserId = Userid,
                    Music_Caption = args.MusicInfo.MusicName,
                    Music_Date = args.MusicInfo.MusicDate,
                    Music_DownLoadType = DownLoadType,
                    Music_No = ValidHelper.ToStr(args.MusicInfo.MusicID),
                    Music_Version = args.MusicInfo.MusicVersion,
                    Music_IsReplace = args.MusicInfo.IsR,
                    MusicAddDate = args.MusicInfo.AddDate,
                    Music_Link = HttpUtils.Ins.UrlEncode(args.Url),
                    DownLoadStoreId = StoreId
                });
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", "MusicAccess:下载记录写入,", ex);
            }
        }


        /// <summary>
        /// Reports a finished download as JSON to the log service. time and end_time both take the
        /// current Unix time when the record is built, start_time comes from args.downtime, and day
        /// and hour come from the local clock.
        /// </summary>
        public void AddMusicDownLoadNew(DownLoaderAbs args, int StoreId)
        {
            try
            {
                // down_type is 1 when IsR is set and 0 otherwise; isp2p is 0 only for DownType 1
                // and 1 for every other DownType.
                UpMusicDownLoad mdl = new UpMusicDownLoad()
                {
                    appid = 1,
                    client_id = ValidHelper.ToStr(StoreId),
                    day = DateTime.Now.ToString("yyyy-MM-dd"),
                    hour = DateTime.Now.Hour,
                    down_trigger = args.MusicInfo.OpType,
                    down_type = args.MusicInfo.IsR ? 1 : 0,
                    song_name = args.MusicInfo.MusicName,
                    song_no = ValidHelper.ToStr(args.MusicInfo.MusicID),
                    song_size = args.filelength,
                    time = Utils.GetUnixTime(),
                    start_time = args.downtime,
                    end_time = Utils.GetUnixTime(),
                    song_url = args.Url,
                    uniqueno = args.MusicInfo.UniqueNo,
                    extension = Path.GetExtension(args.MusicInfo.MusicNo).Trim(new char[] { '.' }),
                    isp2p = args.DownType == 1 ? 0 : 1,
                    queuenum = args.TaskIndex,
                    task_btime = args.AddTaskTime,
                    downfileaddtime = args.MusicInfo.DownFileAddTime,
                    roomip = args.MusicInfo.RoomIP
                };
                #region 歌曲来源标记

                // For OpType 0 the uniqueno set above is overwritten with "Client" followed by
                // ClientBury, e.g. a ClientBury of 7 gives "Client7".
                if (args.MusicInfo.OpType == 0)
                {
                    mdl.uniqueno = "Client" + args.MusicInfo.ClientBury;
                }

                #endregion

                #region 歌曲类型
                // FileType text maps to song_type: "0" and "1" give 0, "2" and "4" give 2, "3"
                // gives 1; any other value leaves song_type unset by this method.
                switch (args.MusicInfo.FileType)
                {
                    case "1":
                    case "0":
                        mdl.song_type = 0;
                        break;
                    case "2":
                    case "4":
                        mdl.song_type = 2;
                        break;
                    case "3":
                        mdl.song_type = 1;
                        break;
                } 
                #endregion

                // The extension field was derived with Path.GetExtension on MusicNo and trimmed of
                // dots, e.g. "123.mpg" gives "mpg", and a MusicNo without a dot gives an empty
                // string.
                string para = JsonHelper.SerializeObject(mdl);

                byte[] postData = System.Text.Encoding.UTF8.GetBytes(para);

                // Sent as a UTF-8 POST body with a 5000 timeout; the response is not read, so a
                // rejected log entry goes unnoticed here.
                HttpUtils.Ins.POST(EndPoint.ktv_logAPI + "/logs/vod_down ", postData, 5000, null);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("AddMusicDownLoadNew", ex.Message);
            }
        }


        /// <summary>
        /// Sends the download record as op addmusicdownload with both dates formatted yyyy-MM-dd
        /// HH:mm:ss. Returns true only when the reply parses with a code above zero; an empty reply
        /// or a code of zero or less returns false, because ret stays 0.
        /// </summary>
        public bool AddMusicDownLoad(ShowMusicDownload md)
        {
            List<Parameter> plist = new List<Parameter>();
            plist.Add(new Parameter("op", "addmusicdownload"));
            plist.Add(new Parameter("adddate", md.MusicAddDate.ToString("yyyy-MM-dd HH:mm:ss")));
            plist.Add(new Parameter("userid", md.DownLoadUserId));
            plist.Add(new Parameter("caption", md.Music_Caption));
            plist.Add(new Parameter("versiondate", md.Music_Date.ToString("yyyy-MM-dd HH:mm:ss")));
            plist.Add(new Parameter("type", md.Music_DownLoadType));
            plist.Add(new Parameter("version", md.Music_Version));
            plist.Add(new Parameter("no", md.Music_No));
            plist.Add(new Parameter("isreplace", md.Music_IsReplace));
            plist.Add(new Parameter("url", md.Music_Link));
            plist.Add(new Parameter("storeid", md.DownLoadStoreId));
            string p = HttpUtils.Ins.ParamSign(plist, "");
            string rm = HttpUtils.Ins.GET(EndPoint.MusicAddress, p, 5000 + 0, null);
            int ret = 0;

            if (!string.IsNullOrEmpty(rm))
            {
                JsonResult<Dictionary<string, object>> jr = JsonHelper.DeserializeObject<JsonResult<Dictionary<string, object>>>(rm);
                // Success here is any positive code, not just 1 as in most other methods of this
                // class.
                if (jr.code > 0)
                {
                    return true;
                }
            }
            return ret > 0;
        }


        /// <summary>
        /// 获取同步歌曲数据
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="time"></param>
        /// <param name="type"></param>
        /// <param name="depot"></param>
        /// <param name="storeid"></param>
        /// <returns></returns>
        public List<AnsyMusic> GetSyncMusic(int pageSize, long time, int type, int depot, int storeid, int index,int ismp3, out int count)
        {
            // Pages through songs changed since time, with index and size selecting the page and
            // ismp3 sent as given.
            List<Parameter> plist = new List<Parameter>();
            plist.Add(new Parameter("appid", AuthApp.AppID));
            plist.Add(new Parameter("op", "getsyncmusic"));
            plist.Add(new Parameter("time", time));
            plist.Add(new Parameter("size", pageSize));
            plist.Add(new Parameter("depot", depot));
            plist.Add(new Parameter("type", type));
            plist.Add(new Parameter("storeid", storeid));
            plist.Add(new Parameter("index", index));
            plist.Add(new Parameter("ismp3", ismp3));
            string p = HttpUtils.Ins.ParamSign(plist, AuthApp.AppKey);

            // Timeout is 5000 * 6, i.e. 30000, six times the value used by most calls here.
            string ret = HttpUtils.Ins.GET(EndPoint.MusicAddress, p, 5000 * 6, null);
            count = 0;
            // count is set to 0 only after the request returns. An empty reply, a code other than
            // 1 or a null result returns null rather than an empty list, so callers must test for
            // null; on success matches is returned and may also be null.
            if (!string.IsNullOrEmpty(ret))
            {
                JsonResult<AnsyMusic> jr = JsonHelper.DeserializeObject<JsonResult<AnsyMusic>>(ret);
                if (jr.code == 1)
                {
                    if (jr.result != null)
                    {
                        count = jr.result.total;
                        return jr.result.matches;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// 获取云端无效歌曲
        /// </summary>
        /// <param name="depot"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public List<int> GetSyncInvalidMusic(int index, int size, int depot, int storeid, out int count)
        {
            // Returns song numbers the service lists as invalid for this depot and store, one page
            // per call; same null-on-failure contract as GetSyncMusic but with the normal timeout.
            List<Parameter> plist = new List<Parameter>();
            plist.Add(new Parameter("appid", AuthApp.AppID));
            plist.Add(new Parameter("op", "getsyncinvalidmusic"));
            plist.Add(new Parameter("index", index));
            plist.Add(new Parameter("size", size));
            plist.Add(new Parameter("depot", depot));
            plist.Add(new Parameter("storeid", storeid));
            string p = HttpUtils.Ins.ParamSign(plist, AuthApp.AppKey);
            string ret = HttpUtils.Ins.GET(EndPoint.MusicAddress, p, 5000 + 0, null);
            count = 0;
            if (!string.IsNullOrEmpty(ret))
            {
                JsonResult<int> jr = JsonHelper.DeserializeObject<JsonResult<int>>(ret);
                if (jr.code == 1)
                {
                    if (jr.result != null)
                    {
                        count = jr.result.total;
                        return jr.result.matches;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 获取删除歌曲记录
        /// </summary>
        /// <param name="p"></param>
        /// <param name="z"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public List<DeleteMusic> GetDeleteMusic(long id, int z, int p, int storeid, out int count)
        {
            // Fetches deleted-song records; id, z and p are sent under their own names. count is
            // filled only when p is 1, so callers read the total from the first page and get 0 on
            // later pages.
            count = 0;
            List<Parameter> plist = new List<Parameter>();
            plist.Add(new Parameter("appid", AuthApp.AppID));
            plist.Add(new Parameter("op", "getdelmusicbyjson"));
            plist.Add(new Parameter("id", id));
            plist.Add(new Parameter("z", z));
            plist.Add(new Parameter("p", p));
            plist.Add(new Parameter("storeid", storeid));
            string pi = HttpUtils.Ins.ParamSign(plist, AuthApp.AppKey);

            string r = HttpUtils.Ins.GET(EndPoint.MusicAddress, pi, 5000 + 0, null);
            List<DeleteMusic> list = new List<DeleteMusic>();

            // The reply is parsed without an empty check; when jr or its result is null the method
            // still returns the empty list created above.
            JsonResult<DeleteMusic> jr = JsonHelper.DeserializeObject<JsonResult<DeleteMusic>>(r);
            if (jr != null && jr.result != null)
            {
                if (jr.result.matches != null)
                {
                    // Matches are copied into the local list, so the returned list is never null
                    // when no exception occurs.
                    list.AddRange(jr.result.matches.ToList());
                }
                if (p == 1)
                {
                    count = jr.result.total;
                }
            }
            return list;


        }


        public int AddSpeedRecord(int uid, int hour, long downspeed, DateTime downTime, long maxspeed, long minspeed, string version, string downServer)
        {
            return 0;
        }


        /// <summary>
        /// 保存用户测速数据
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="uname"></param>
        /// <param name="filename"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public int SaveUserSpeed(int uid, string uname, string filename, byte[] data)
        {
            return 0;
        }
        #endregion

        /// <summary>
        /// 获取下载链接
        /// </summary>
        /// <param name="musicno"></param>
        /// <param name="type"></param>
        /// <param name="filetype"></param>
        /// <param name="msg"></param>
        /// <param name="downtype"></param>
        /// <returns></returns>
        public MusicLink GetMusicUrl(string musicno, int type, string filetype, out string msg, string downtype = "0")
        {
            // Asks for a download link for one song using the signed-in user's uid, storeid,
            // validkey and name from UserValidateInfo.ValidInfo. Returns the first match on code
            // 1, a MusicLink whose Music_Link is "error" on a negative code, and null when there
            // is no valid user info, the reply is empty, the code is 0 or above 1 without matches,
            // or an exception occurs.
            msg = "";
            try
            {
                string dogname = Utils.DogName;
                if (UserValidateInfo.ValidInfo != null)
                {
                    // Convert.ToInt32 throws when uid is not numeric; the catch then sets msg to a
                    // fixed network-error text and returns null.
                    if (Convert.ToInt32(UserValidateInfo.ValidInfo.uid) > 0 && !string.IsNullOrEmpty(UserValidateInfo.ValidInfo.validkey))
                    {
                        string posturl = EndPoint.MusicAddress.Replace("http://", "https://");
                        List<Parameter> plist = new List<Parameter>();
                        plist.Add(new Parameter("appid", AuthApp.AppID));
                        plist.Add(new Parameter("op", "getmusicdownurl"));
                        plist.Add(new Parameter("musicno", musicno));
                        plist.Add(new Parameter("userid", UserValidateInfo.ValidInfo.uid));
                        plist.Add(new Parameter("storeid", UserValidateInfo.ValidInfo.storeid));
                        plist.Add(new Parameter("type", type));
                        plist.Add(new Parameter("filetype", filetype));
                        plist.Add(new Parameter("validkey", UserValidateInfo.ValidInfo.validkey));
                        plist.Add(new Parameter("dogname", dogname));
                        plist.Add(new Parameter("utime", Utils.GetUnixTime()));
                        plist.Add(new Parameter("username", UserValidateInfo.ValidInfo.uname));
                        plist.Add(new Parameter("appver", Cloud.Foundations.Common.CurrentVersion));


                        // A downtype of "0", which is also the default, is replaced by
                        // DownAccess().Musicoptype(musicno) before sending.
                        if (downtype == "0")
                        {
                            downtype = new DownAccess().Musicoptype(musicno);
                        }
                        // boxver comes from IISAccess.ShowKaraokVer, called with a fixed version
                        // string as its argument.
                        string boxver = new IISAccess().ShowKaraokVer("5.0.0.35");
                        string pp = HttpUtils.Ins.ParamSign(plist, AuthApp.AppKey);

                        // downtyp and boxver are appended after ParamSign, so they are outside the
                        // signed parameter set; the timeout is 5000 * 2.
                        string r = HttpUtils.Ins.GET(posturl, string.Format("{0}&downtyp={1}&boxver={2}", pp, downtype, boxver), 5000 * 2, null);
                        if (!ValidHelper.IsNull(r))
                        {
                            JsonResult<MusicLink> jr = JsonHelper.DeserializeObject<JsonResult<MusicLink>>(r);
                            if (jr.code == 1 && jr.result != null && jr.result.matches != null && jr.result.matches.Count > 0)
                            {
                                return jr.result.matches[0];
                            }
                            else
                            {
                                // msg carries the server's message for every non-success reply, so
                                // the caller can show it even when null is returned.
                                msg = jr.msg;
                                if (jr.code < 0)
                                {
                                    return new MusicLink() { Music_Link = "error" };
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                msg = "网络异常";
                ClassLoger.Error("CloudVieModel", "DataAccess", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 获取下载链接文件MD5(不能GET)
        /// </summary>
        /// <param name="musiclink"></param>
        /// <returns></returns>
        public string GetMusicUrlMD5(string musiclink, out long filelength)
        {
            // Issues an HTTP HEAD request for the link and reads two headers: the ETag with
            // surrounding double quotes trimmed becomes the returned string, and Content-Length
            // becomes filelength. For example an ETag of "abc" in quotes returns abc, and
            // Content-Length 1048576 sets filelength to 1048576. Without an ETag the result is
            // empty, and without Content-Length filelength stays 0.
            filelength = 0;
            string md5 = string.Empty;
            try
            {
                Dictionary<string, string> headreturn = new Dictionary<string, string>();
                System.Net.HttpWebRequest newRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(musiclink);
                // HEAD returns headers only, so the file body is never downloaded.
                newRequest.Method = "HEAD";
                newRequest.Accept = "*/*";
                // Requests no cached copy, skips the Expect: 100-continue handshake, closes the
                // connection after use and adds a custom CSP: active header.
                newRequest.Headers["Cache-Control"] = "no-cache";
                newRequest.ServicePoint.Expect100Continue = false;
                newRequest.KeepAlive = false;
                newRequest.Headers["CSP"] = "active";
                System.Net.HttpWebResponse newResponde = (System.Net.HttpWebResponse)newRequest.GetResponse();
                foreach (string header in newResponde.Headers)
                {
                    headreturn.Add(header, newResponde.Headers[header]);
                }
                // Closed before the headers are inspected; they were already copied into
                // headreturn.
                newResponde.Close();
                if (headreturn.ContainsKey("ETag"))
                {
                    md5 = ValidHelper.ToStr(headreturn["ETag"]).Trim(new char[] { '"' });
                }
                if (headreturn.ContainsKey("Content-Length"))
                {
                    // A fallback of -1 is passed, so a Content-Length that is present but not
                    // numeric gives -1, unlike the 0 left by an absent header.
                    filelength = ValidHelper.TryToLong(headreturn["Content-Length"], -1);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged; md5 and filelength keep the values assigned before the
                // exception, normally empty and 0.
                ClassLoger.Error("GetMusicUrlMD5", ex.Message);
            }
            return md5;
        }

        /// <summary>
        /// Reports whether the music_no and md5 pair is absent from Cloud_MusicLinkMD5: true when
        /// the query returns null or a count that is not above zero, false when at least one row
        /// matches, and also false when the query throws.
        /// </summary>
        public bool GetLocalMuiscMD5(int music_no, string md5)
        {
            try
            {
                string sql = "select count(1) from Cloud_MusicLinkMD5 where music_no=@id and md5=@md5";
                IDataParameter[] ps = null;
                // dbtype 1 builds SqlParameter objects and any other value MySqlParameter objects;
                // both use the same @-named placeholders and one SQL text.
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    ps = new SqlParameter[]{
                        new SqlParameter("@id",music_no),
                        new SqlParameter("@md5",md5)
                    };
                }
                else
                {
                    ps = new MySqlParameter[]{
                        new MySqlParameter("@id",music_no),
                        new MySqlParameter("@md5",md5)
                    };
                }
                object ret = DataBaseCommon.Int.GetSingle(sql, ps);
                if (ret == null)
                {
                    return true;
                }
                // A count of 0 gives true and a count of 2 gives false; a result that cannot be
                // parsed becomes -1 through the fallback and also gives true.
                return ValidHelper.TryToInt(ret, -1) > 0 ? false : true;
            }
            catch (Exception ex)
            {
                ClassLoger.Info("GetLocalMuiscMD5", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Inserts a music_no, md5 and Coding_Standard row only when that pair is not already
        /// stored; exceptions are logged at info level and not rethrown.
        /// </summary>
        public void InsertLocalMusicMD5(int music_no, string md5, string Coding_Standard)
        {
            try
            {
                IDataParameter[] ps = null;
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    ps = new SqlParameter[]{
                        new SqlParameter("@no",music_no),
                        new SqlParameter("@md5",md5),
                        new SqlParameter("@Coding_Standard",Coding_Standard)
                    };
                    // On SQL Server the count check and the insert run as one batch in a single
                    // ExecuteSql call.
                    string sql = @"if(select count(1) from Cloud_MusicLinkMD5 where music_no=@no and md5=@md5)=0 
begin 
insert into Cloud_MusicLinkMD5 (music_no,md5,Coding_Standard) values (@no,@md5,@Coding_Standard) 
end";

                    DataBaseCommon.Int.ExecuteSql(sql, ps);

                }
                else
                {
                    string sql = "select count(1) from Cloud_MusicLinkMD5 where music_no=@no and md5=@md5";
                    ps = new MySqlParameter[]{
                        new MySqlParameter("@no",music_no),
                        new MySqlParameter("@md5",md5),
                        new MySqlParameter("@Coding_Standard",Coding_Standard)
                    };
                    // On MySQL the count runs first and the insert follows as a separate statement
                    // using the same parameter array; a null or unparseable count becomes 0
                    // through the fallback, so the insert goes ahead.
                    int i = ValidHelper.TryToInt(DataBaseCommon.Int.GetSingle(sql, ps), 0);
                    if (i == 0)
                    {
                        sql = @"insert into Cloud_MusicLinkMD5 (music_no,md5,Coding_Standard) values (@no,@md5,@Coding_Standard)";
                        DataBaseCommon.Int.ExecuteSql(sql, ps);
                    }

                }
            }
            catch (Exception ex)
            {
                ClassLoger.Info("InsertLocalMusicMD5", ex.Message);
            }
        }

        /// <summary>
        /// 获取歌曲详情
        /// </summary>
        /// <param name="musicno"></param>
        /// <returns></returns>
        public List<Music> GetMusicInfo(string musicno, int depot, int storeid, int userid)
        {
            // Requests details for musicno, sent as nos. An empty reply, a code other than 1 or an
            // exception gives an empty list, but code 1 with a result present returns matches as
            // sent, which can be null, so the callers below test for both null and an empty list.
            try
            {
                List<Parameter> plist = new List<Parameter>();
                plist.Add(new Parameter("appid", AuthApp.AppID));
                plist.Add(new Parameter("op", "getmusicinfobynos"));
                plist.Add(new Parameter("nos", musicno));
                plist.Add(new Parameter("depot", depot));
                plist.Add(new Parameter("storeid", storeid));
                plist.Add(new Parameter("userid", userid));
                string p = HttpUtils.Ins.ParamSign(plist, AuthApp.AppKey);
                string ret = HttpUtils.Ins.GET(EndPoint.MusicAddress, p, 5000 + 0, null);
                if (!string.IsNullOrEmpty(ret))
                {
                    JsonResult<Music> jr = JsonHelper.DeserializeObject<JsonResult<Music>>(ret);
                    if (jr.code == 1)
                    {
                        if (jr.result != null)
                        {
                            return jr.result.matches;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudIISServices", "获取歌曲信息失败", ex.Message);
            }
            return new List<Music>();
        }


        /// <summary>
        /// Same request shape as GetMusicInfo but with op getmusicclientbynos, an isnormal value
        /// and a service address written into the code instead of EndPoint.MusicAddress; results
        /// are MusicClient objects and failures give an empty list.
        /// </summary>
        public List<MusicClient> GetMusicClientInfo(string musicno, int depot,int isnormal, int storeid, int userid)
        {
            try
            {
                List<Parameter> plist = new List<Parameter>();
                plist.Add(new Parameter("appid", AuthApp.AppID));
                plist.Add(new Parameter("op", "getmusicclientbynos"));
                plist.Add(new Parameter("nos", musicno));
                plist.Add(new Parameter("depot", depot));
                plist.Add(new Parameter("storeid", storeid));
                plist.Add(new Parameter("isnormal", isnormal));
                plist.Add(new Parameter("userid", userid));
                string p = HttpUtils.Ins.ParamSign(plist, AuthApp.AppKey);
                string ret = HttpUtils.Ins.GET("http://203.0.113.10:8003/musicservice.aspx", p, 5000, null);
                if (!string.IsNullOrEmpty(ret))
                {
                    JsonResult<MusicClient> jr = JsonHelper.DeserializeObject<JsonResult<MusicClient>>(ret);
                    if (jr.code == 1)
                    {
                        if (jr.result != null)
                        {
                            return jr.result.matches;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudIISServices", "获取歌曲信息失败", ex.Message);
            }
            return new List<MusicClient>();
        }




        public ObservableCollection<ShowMusic> GetMusicInfo(string musicno, int depot, bool isnormal, int storeid, int userid)
        {
            // Chains the remote detail lookup with the List<Music> overload of GetList, so rows
            // are numbered from 1 and captions are converted unless depot is 2.
            List<Music> ret = GetMusicInfo(musicno, depot, storeid, userid);
            if (ret != null && ret.Count > 0)
            {
                return GetList(ret, depot, isnormal);
            }
            return new ObservableCollection<ShowMusic>();
        }

        /// <summary>
        /// 获取离线歌曲包文件地址
        /// </summary>
        /// <returns></returns>
        public string GetSyncMusicFile(int depot, int type, int badtype)
        {
            // Returns the string result of op getansymusicfile, or an empty string when the reply
            // is empty or the code is not 1. Here boxver is inside the signed parameters, unlike
            // GetMusicUrl where it is appended after signing.
            string boxver = new IISAccess().ShowKaraokVer("5.0.0.35");
            List<Parameter> plist = new List<Parameter>();
            plist.Add(new Parameter("appid", AuthApp.AppID));
            plist.Add(new Parameter("op", "getansymusicfile"));
            plist.Add(new Parameter("type", type));
            plist.Add(new Parameter("depot", depot));
            plist.Add(new Parameter("badtype", badtype));
            plist.Add(new Parameter("boxver", boxver));

            string p = HttpUtils.Ins.ParamSign(plist, AuthApp.AppKey);


            // Longer timeout of 5000 * 2; no try/catch, so request or parse errors propagate.
            string ret = HttpUtils.Ins.GET(EndPoint.MusicAddress, p, 5000 * 2, null);
            if (!ValidHelper.IsNull(ret))
            {
                JsonT<string> jr = JsonHelper.DeserializeObject<JsonT<string>>(ret);
                if (jr.code == 1)
                {
                    return jr.result;
                }
            }
            return "";
        }

        /// <summary>
        /// 获取所有的歌曲
        /// </summary>
        /// <returns></returns>
        public string GetAllMusicFile(int depot, int musictype)
        {
            try
            {
                // Same pattern as GetSyncMusicFile with op getallmusicfile and a musictype filter,
                // but exceptions are caught and logged, giving an empty string.
                string boxver = new IISAccess().ShowKaraokVer("5.0.0.35");
                List<Parameter> plist = new List<Parameter>();
                plist.Add(new Parameter("appid", AuthApp.AppID));
                plist.Add(new Parameter("op", "getallmusicfile"));
                plist.Add(new Parameter("depot", depot));
                plist.Add(new Parameter("musictype", musictype));
                plist.Add(new Parameter("boxver", boxver));
                string p = HttpUtils.Ins.ParamSign(plist, AuthApp.AppKey);


                string ret = HttpUtils.Ins.GET(EndPoint.MusicAddress, p, 5000 * 2, null);
                if (!ValidHelper.IsNull(ret))
                {
                    JsonT<string> jr = JsonHelper.DeserializeObject<JsonT<string>>(ret);
                    if (jr.code == 1)
                    {
                        return jr.result;
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("DataAccess", ex.Message);
            }
            return "";
        }

        /// <summary>
        /// 获取优先歌曲列表
        /// </summary>
        /// <param name="groupid"></param>
        /// <returns></returns>
        public List<string> GetPrioritymusicno(string groupid)
        {

            // Returns the song numbers of a group as strings. null comes back when the reply is
            // empty or the code is not 1, and GetPriorityDic treats null and an empty list alike.
            List<Parameter> plist = new List<Parameter>();
            plist.Add(new Parameter("op", "getktvgroupmusiclist"));
            plist.Add(new Parameter("groupid", groupid));

            string url = EndPoint.MusicAddress;
            string p = HttpUtils.Ins.ParamSign(plist, "");
            string ret = HttpUtils.Ins.GET(url, p, 5000 + 0, null);

            if (!ValidHelper.IsNull(ret))
            {
                JsonResult<string> jr = JsonHelper.DeserializeObject<JsonResult<string>>(ret);
                if (jr.code == 1)
                {
                    // jr.result is read without a null check; matches may be null and is returned
                    // as it is.
                    return jr.result.matches;
                }
            }
            return null;
        }
        #endregion
        #region 搜索

        public List<ShowSearch> GetKeyWordList(string keyword, int depot, int storeid, int userid)
        {
            // Turns each KeyWord match into a ShowSearch holding only its name. Any failure gives
            // null, while a successful reply with an empty matches list gives an empty list, so
            // callers see two different "nothing found" values.
            List<Parameter> plist = new List<Parameter>();
            plist.Add(new Parameter("appid", AuthApp.AppID));
            plist.Add(new Parameter("op", "getkeywordlist"));
            plist.Add(new Parameter("keyword", keyword));
            plist.Add(new Parameter("depot", depot));
            plist.Add(new Parameter("storeid", storeid));
            plist.Add(new Parameter("userid", userid));
            string p = HttpUtils.Ins.ParamSign(plist, AuthApp.AppKey);
            string ret = HttpUtils.Ins.GET(EndPoint.MusicAddress, p, 5000 + 0, null);
            if (!ValidHelper.IsNull(ret))
            {
                JsonResult<KeyWord> jr = JsonHelper.DeserializeObject<JsonResult<KeyWord>>(ret);
                if (jr.code == 1)
                {
                    if (jr.result != null)
                    {
                        if (jr.result.matches != null)
                        {
                            List<ShowSearch> list = new List<ShowSearch>();
                            foreach (var item in jr.result.matches)
                            {
                                list.Add(new ShowSearch() { SearchText = item.name });
                            }
                            return list;
                        }
                    }
                }
            }
            return null;
        }


        #region 搜索转中间层请求

        /// <summary>
        /// 获取歌曲列表
        /// </summary>
        /// <param name="index"></param>
        /// <param name="size"></param>
        /// <param name="type"></param>
        /// <param name="depot"></param>
        /// <returns></returns>
        public ObservableCollection<ShowMusic> GetMusicInfo(string key, int index, int size, int depot, int type, bool isnormal, int storeid, int userid, out int count)
        {
            // Runs a keyword search, op getmusiclist, for one page chosen by index and size, with
            // type sent as given.
            count = 0;

            List<Parameter> plist = new List<Parameter>();
            plist.Add(new Parameter("appid", AuthApp.AppID));
            plist.Add(new Parameter("op", "getmusiclist"));
            plist.Add(new Parameter("depot", depot));
            plist.Add(new Parameter("type", type));
            plist.Add(new Parameter("key", key));
            plist.Add(new Parameter("index", index));
            plist.Add(new Parameter("size", size));
            plist.Add(new Parameter("userid", userid));
            plist.Add(new Parameter("storeid", storeid));
            string p = HttpUtils.Ins.ParamSign(plist, AuthApp.AppKey);

            string ret = HttpUtils.Ins.GET(EndPoint.MusicAddress, p, 5000 + 0, null);
            if (!ValidHelper.IsNull(ret))
            {
                JsonResult<Music> jr = JsonHelper.DeserializeObject<JsonResult<Music>>(ret);
                if (jr.code == 1)
                {
                    if (jr.result != null)
                    {
                        // count is taken from result.total before matches is checked, so a
                        // positive count can come back with an empty collection.
                        count = jr.result.total;
                        List<Music> list = jr.result.matches;
                        if (list != null && list.Count > 0)
                        {
                            // Non-empty pages go through the List<Music> overload of GetList,
                            // numbering from 1 within the page.
                            return GetList(list, depot, isnormal);
                        }
                    }
                }
            }
            return new ObservableCollection<ShowMusic>();
        }

        /// <summary>
        /// 获取歌曲列表
        /// </summary>
        /// <param name="index"></param>
        /// <param name="size"></param>
        /// <param name="type"></param>
        /// <param name="depot"></param>
        /// <returns></returns>
        public List<int> GetMusicListNo(string key, int index, int size, int depot, int type, bool isnormal, int storeid, int userid, out int count)
        {
            // Sends the same op and parameters as the search overload above, but parses matches as
            // integers, so only song numbers come back; every failure gives an empty list with
            // count 0.
            count = 0;

            List<Parameter> plist = new List<Parameter>();
            plist.Add(new Parameter("appid", AuthApp.AppID));
            plist.Add(new Parameter("op", "getmusiclist"));
            plist.Add(new Parameter("depot", depot));
            plist.Add(new Parameter("type", type));
            plist.Add(new Parameter("key", key));
            plist.Add(new Parameter("index", index));
            plist.Add(new Parameter("size", size));
            plist.Add(new Parameter("userid", userid));
            plist.Add(new Parameter("storeid", storeid));
            string p = HttpUtils.Ins.ParamSign(plist, AuthApp.AppKey);

            string ret = HttpUtils.Ins.GET(EndPoint.MusicAddress, p, 5000 + 0, null);
            if (!ValidHelper.IsNull(ret))
            {
                JsonResult<int> jr = JsonHelper.DeserializeObject<JsonResult<int>>(ret);
                if (jr.code == 1)
                {
                    if (jr.result != null)
                    {
                        count = jr.result.total;
                        return jr.result.matches;
                    }
                }
            }
            return new List<int>();
        }

        /// <summary>
        /// 根据点唱算法获取合集
        /// </summary>
        /// <returns></returns>
        public string GetRankMusicUrl(string dogname, int storeid, int userid)
        {

            // Returns the string result of op getmusicsortlistnos for this dongle name, store and
            // user, or an empty string for an empty reply or a code other than 1.
            List<Parameter> plist = new List<Parameter>();
            plist.Add(new Parameter("appid", AuthApp.AppID));
            plist.Add(new Parameter("op", "getmusicsortlistnos"));
            plist.Add(new Parameter("dogname", dogname));
            plist.Add(new Parameter("userid", userid));
            plist.Add(new Parameter("storeid", storeid));
            string p = HttpUtils.Ins.ParamSign(plist, AuthApp.AppKey);
            string ret = HttpUtils.Ins.GET(EndPoint.MusicAddress, p, 5000 + 0, null);
            if (!ValidHelper.IsNull(ret))
            {
                JsonT<string> jr = JsonHelper.DeserializeObject<JsonT<string>>(ret);
                if (jr.code == 1)
                {
                    return jr.result;
                }
            }
            return "";
        }


        #endregion

        #endregion

        #region 点唱机本地数据库



        public string GetBannedMusicUrl(string dogname, int storeid, int userid)
        {

            // Same pattern as GetRankMusicUrl with op getbannedmusic; an empty string means either
            // no result or a failed request.
            List<Parameter> plist = new List<Parameter>();
            plist.Add(new Parameter("appid", AuthApp.AppID));
            plist.Add(new Parameter("op", "getbannedmusic"));
            plist.Add(new Parameter("dogname", dogname));
            plist.Add(new Parameter("userid", userid));
            plist.Add(new Parameter("storeid", storeid));
            string p = HttpUtils.Ins.ParamSign(plist, AuthApp.AppKey);
            string ret = HttpUtils.Ins.GET(EndPoint.MusicAddress, p, 5000 + 0, null);
            if (!ValidHelper.IsNull(ret))
            {
                JsonT<string> jr = JsonHelper.DeserializeObject<JsonT<string>>(ret);
                if (jr.code == 1)
                {
                    return jr.result;
                }
            }
            return "";
        }

        /// <summary>
        /// 点歌次数上报
        /// </summary>
        /// <param name="mc"></param>
        /// <param name="dogname"></param>
        /// <returns></returns>
        public int UploadMediaClick(MediaClick mc, string dogname)
        {
            // Reports the click count of one song with its store and click time formatted
            // yyyy-MM-dd HH:mm:ss; returns the server's integer result on code 1 and 0 otherwise.
            List<Parameter> plist = new List<Parameter>();
            plist.Add(new Parameter("appid", AuthApp.AppID));
            plist.Add(new Parameter("op", "addmusicclickinfo"));
            plist.Add(new Parameter("dogname", dogname));
            plist.Add(new Parameter("musicno", mc.click_mediano));
            plist.Add(new Parameter("storeid", mc.click_ktvid));
            plist.Add(new Parameter("utime", mc.click_times.ToString("yyyy-MM-dd HH:mm:ss")));
            plist.Add(new Parameter("times", mc.click_count));

            string p = HttpUtils.Ins.ParamSign(plist, AuthApp.AppKey);
            string ret = HttpUtils.Ins.GET(EndPoint.MusicAddress, p, 5000 + 0, null);
            if (!ValidHelper.IsNull(ret))
            {
                JsonT<int> jr = JsonHelper.DeserializeObject<JsonT<int>>(ret);
                if (jr.code == 1)
                {
                   return jr.result;
                }
            }
            return 0;
        }

        public Dictionary<int, PriorityMusic> GetPriorityDic(string groupid)
        {
            // Builds a map from song number to PriorityMusic by fetching the group's numbers
            // remotely and looking up each one locally through GetPriorityModel; songs for which
            // GetPriorityModel returns null are left out.
            Dictionary<int, PriorityMusic> Dic_Priority = new Dictionary<int, PriorityMusic>();
            List<string> list_Priority = GetPrioritymusicno(groupid);

            if (list_Priority != null && list_Priority.Count() > 0)
            {
                foreach (string item in list_Priority)
                {
                    PriorityMusic Pm = GetPriorityModel(item);
                    if (Pm != null)
                    {
                        // The key is the number parsed with fallback -1, and indexer assignment
                        // lets a repeated key replace the earlier entry instead of throwing; all
                        // non-numeric numbers share key -1.
                        Dic_Priority[ValidHelper.TryToInt(item, -1)] = Pm;
                    }
                }
            }
            else
            {
                // Only logged at debug level; the caller still gets an empty dictionary.
                ClassLoger.DEBUG("CloudClient", "未获取部分歌曲信息");
            }
            return Dic_Priority;
        }

        public PriorityMusic GetPriorityModel(string musicno)
        {
            // Starts with Operation "0". When an active row (Music_State=1) exists, a
            // Music_Operation of 0 makes the method return null and any other value is copied into
            // Operation as text. With no row the default model comes back, so null means only
            // "present with operation 0".
            PriorityMusic pmodel = new PriorityMusic() { Music_id = musicno, Operation = "0" };

            string sql = "select Music_Operation from Cloud_MusicInfo where music_no=@musicno and  Music_State=1";

            DataSet ds = new DataSet();
            if (DataBaseCommon.Int.dbtype == 1)
            {
                ds = DataBaseCommon.Int.Query(sql, new SqlParameter("@musicno", musicno));
            }
            else
            {
                ds = DataBaseCommon.Int.Query(sql, new MySqlParameter("@musicno", musicno));
            }

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (dt != null)
                    {
                        if (dt.Rows.Count > 0)
                        {
                            // An unparseable Music_Operation becomes -1 through the fallback, so
                            // it is kept as text rather than treated as 0.
                            if (ValidHelper.TryToInt(dt.Rows[0]["Music_Operation"], -1) == 0)
                            {
                                return null;
                            }
                            else
                            {
                                pmodel.Operation = ValidHelper.ToStr(dt.Rows[0]["Music_Operation"]);
                            }
                        }
                    }
                }
            }
            return pmodel;
        }


        public bool IsMusicReplace(string musicno)
        {
            // True only when an active row exists and its Music_IsReplace parses above zero; a
            // missing row gives null and so false.
            string sql = "select Music_IsReplace from cloud_musicinfo where music_state=1 and music_no=@no";
            object o = null;
            if (DataBaseCommon.Int.dbtype == 1)
            {
                o = DataBaseCommon.Int.GetSingle(sql, new SqlParameter("@no", musicno));
            }
            else
            {
                o = DataBaseCommon.Int.GetSingle(sql, new MySqlParameter("@no", musicno));
            }
            return o != null && ValidHelper.TryToInt(o, 0) > 0;
        }

        public void UpdateMusicOftenNew()
        {
            // Fills null Music_IsOftenNew values with 0 and zeroes Music_Count on those rows; rows
            // whose flag is already set are left as they are.
            const string sql = "update  Cloud_MusicInfo set Music_IsOftenNew=0,Music_Count=0 where Music_IsOftenNew is null";
            DataBaseCommon.Int.ExecuteSql(sql);
        }
        public void AddCloudMusicInfo(string musicno, int depotType, int StoreId, int UID, int operation)
        {
            // Looks the song up remotely, converts the first match into an AnsyMusic and hands it
            // with operation to LocalAccess.SyncMusic. Returns without writing when nothing is
            // found; exceptions are logged.
            try
            {
                List<Music> m_list = GetMusicInfo(musicno, depotType, StoreId, UID);
                Music m = new Music();
                if (m_list != null && m_list.Count > 0)
                {
                    m = m_list[0];
                }
                else
                {
                    return;
                }
                // Music_State of 1 becomes true and any other value false; version and version
                // date are turned into text with ValidHelper.ToStr, the language goes to
                // Music_Lname, the caption to Music_Name and the first singer name to
                // Music_Singer.
                AnsyMusic music = new AnsyMusic()
                {
                    Music_Id = m.Music_Id,
                    Music_3d1 = m.Music_3d1,
                    Music_3d2 = m.Music_3d2,
                    Music_DownLoadCount = m.Music_DownLoadCount,
                    Music_IsHD = m.Music_IsHD,
                    Music_IsNew = m.Music_IsNew,
                    Music_IsOften = m.Music_IsOften,
                    Music_IsReplace = m.Music_IsReplace,
                    Music_LastVersion = ValidHelper.ToStr(m.Music_LastVersion),
                    Music_Lname = m.Music_Language,
                    Music_No = m.Music_No,
                    Music_Normal1 = m.Music_Normal1,
                    Music_Normal2 = m.Music_Normal2,
                    Music_State = m.Music_State == 1 ? true : false,
                    Music_Unixtime = m.Music_UnixTime,
                    Music_LastVersionDate = ValidHelper.ToStr(m.Music_LastVersionDate),
                    Music_Name = m.Music_Caption,
                    Music_Singer = m.Music_SingerName
                };
                _localaccess.SyncMusic(music, operation);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", "DataAccess:AddCloudMusicInfo", ex.Message);
            }

        }

        /// <summary>
        /// 修改切歌
        /// </summary>
        /// <param name="musicNo"></param>
        /// <param name="musicid"></param>
        /// <param name="isnormal"></param>
        /// <param name="fileType"></param>
        /// <returns></returns>
        public bool KaraokChangeOperation(string musicNo, int musicid, int isnormal, bool isReplace, string fileType)
        {
            // Only SqlParameter objects are built and there is no dbtype branch here; the result
            // is true when RunProcedure returns a value above zero, and the out value is not read.
            SqlParameter[] ps = new SqlParameter[] { 
                new SqlParameter("@musicNo",musicNo),
                new SqlParameter("@musicid",musicid), 
                new SqlParameter("@isnormal",isnormal),
                new SqlParameter("@isReplace",isReplace), 
                new SqlParameter("@type",fileType)};
            int ret;
            return DataBaseCommon.Int.RunProcedure("Cloud_Sp_DownLoadComplete", ps, out ret) > 0;
        }

        /// <summary>
        /// 点唱机列表更新
        /// </summary>
        /// <param name="singer_list"></param>
        /// <param name="m"></param>
        /// <param name="musicno"></param>
        /// <param name="savepath"></param>
        /// <returns></returns>
        public bool KaraokChangeOperation(Music m, List<Singer> singer_list, string musicno, string savepath, int StoreId, int UID, bool DownState = true, int savetype = 0)
        {
            // Writes the song row first through AddMusicInfo; if that reports no affected rows the
            // method returns false without touching singers or the download table.
            if (AddMusicInfo(m, savepath, StoreId, UID))
            {
                if (singer_list != null)
                {
                    // Each singer row is replaced through AddSingerInfo; its boolean result is
                    // ignored, so a failed singer write does not change the outcome.
                    foreach (Singer s in singer_list)
                    {
                        AddSingerInfo(s);
                    }
                }

                // With DownState false the song and singers are still written, yet the method
                // returns false.
                if (DownState)
                {
                    if (DataBaseCommon.Int.dbtype == 1)
                    {
                        // One batch updates or inserts the Cloud_DownLoad row keyed by Music_Id,
                        // sets Music_Operation to 3 in Cloud_MusicInfo and deletes any
                        // Cloud_ServerImport row for the song. @musicId is bound to m.Music_No,
                        // while @musicno carries the musicno argument into the Music_No column.
                        string sql = @"if (select COUNT(1) from Cloud_DownLoad where Music_Id=@musicId)>0 

BEGIN
update Cloud_DownLoad set DownTime=getdate(),addtime=null,isDel=0,savepath='' where  Music_Id=@musicId
END else begin INSERT INTO Cloud_DownLoad
(Music_Id,Music_No,Music_Version,Music_VersionDate,DownTime,Music_Caption,Music_Singer,Music_Language,Music_IsReplace,Music_Theme1,Music_Theme2,Music_LanguageType) VALUES
(@musicId,@musicno,@version,@date,getdate(),@name,@singer,@language,@isReplace,@tname1,@tname2,@ltype) end;

UPDATE Cloud_MusicInfo SET Music_Operation=3 where Music_No=@musicId;delete Cloud_ServerImport where Import_MId=@musicId";
                        SqlParameter[] p = new SqlParameter[]{
                                new SqlParameter("@musicno",musicno),
                                new SqlParameter("@musicId",m.Music_No),
                                new SqlParameter("@version",m.Music_LastVersion),
                                new SqlParameter("@date",m.Music_LastVersionDate),
                                new SqlParameter("@name",m.Music_Caption),
                                new SqlParameter("@singer",m.Music_SingerName),
                                new SqlParameter("@language",m.Music_Language),
                                new SqlParameter("@isReplace",SqlDbType.BigInt),
                                new SqlParameter("@tname1",m.Music_3d1),
                                new SqlParameter("@tname2",m.Music_3d2),
                                new SqlParameter("@ltype",m.Music_LanguageType)
                            };
                        DataBaseCommon.Int.ExecuteSql(sql, p);
                        // savetype 2 runs a second batch that stamps addtime, sets Music_No,
                        // replaces the Cloud_MusicVerison row with the current version and then
                        // sets Music_Operation to 2, so the song ends at 2 rather than 3.
                        if (savetype == 2)
                        {
                            sql = @"update Cloud_DownLoad set addtime=getdate(),music_no=@musicno where Music_Id=@musicId;
delete from Cloud_MusicVerison where music_no=@musicId;
insert into Cloud_MusicVerison (music_no,Music_Version,Music_VersionDate) values (@musicId,@version,getdate());
UPDATE Cloud_MusicInfo SET Music_Operation=2 where Music_No=@musicId;";
                            DataBaseCommon.Int.ExecuteSql(sql, p);
                        }
                        // Returns true whatever row counts the batches reported.
                        return true;
                    }
                    else
                    {
                        // The existence check runs as its own query through Exists, and its answer
                        // chooses between the update text and the insert text below.
                        string sql = @"select COUNT(1) from Cloud_DownLoad where Music_Id=@musicId";
                        MySqlParameter[] p = new MySqlParameter[]{
                            new MySqlParameter("@musicno",musicno),
                            new MySqlParameter("@musicId",m.Music_No),
                            new MySqlParameter("@version",m.Music_LastVersion),
                            new MySqlParameter("@date",m.Music_LastVersionDate),
                            new MySqlParameter("@name",m.Music_Caption),
                            new MySqlParameter("@singer",m.Music_SingerName),
                            new MySqlParameter("@language",m.Music_Language),
                            new MySqlParameter("@isReplace",MySqlDbType.Decimal),
                            new MySqlParameter("@tname1",m.Music_3d1),
                            new MySqlParameter("@tname2",m.Music_3d2),
                            new MySqlParameter("@ltype",m.Music_LanguageType)
                        };

                        // For an existing row the result is whether the update statements affected
                        // any rows, and the savetype 2 step is not run on this path.
                        if (DataBaseCommon.Int.Exists(sql, p))
                        {
                            sql = @"update Cloud_DownLoad set DownTime=now(),addtime=null,isDel=0,savepath='' where  Music_Id=@musicId;
UPDATE Cloud_MusicInfo SET Music_Operation=3 where Music_No=@musicId;delete from Cloud_ServerImport where Import_MId=@musicId; ";

                            return DataBaseCommon.Int.ExecuteSql(sql, p) > 0;
                        }
                        else
                        {
                            // A new row gets DownTime now() together with the same operation 3
                            // marking and Cloud_ServerImport cleanup as the SQL Server batch.
                            sql = "INSERT INTO Cloud_DownLoad (Music_Id,Music_No,Music_Version,Music_VersionDate,DownTime,Music_Caption,Music_Singer,Music_Language,Music_IsReplace,Music_Theme1,Music_Theme2,Music_LanguageType) VALUES(@musicId,@musicno,@version,@date,now(),@name,@singer,@language,@isReplace,@tname1,@tname2,@ltype) ;UPDATE Cloud_MusicInfo SET Music_Operation=3 where Music_No=@musicId;delete from Cloud_ServerImport where Import_MId=@musicId;";
                            DataBaseCommon.Int.ExecuteSql(sql, p);
                            if (savetype == 2)
                            {
                                string sql2 = @"update Cloud_DownLoad set addtime=now(),music_no=@musicno where Music_Id=@musicId;
delete from Cloud_MusicVerison where music_no=@musicId;
insert into Cloud_MusicVerison (music_no,Music_Version,Music_VersionDate) values (@musicId,@version,now());
UPDATE Cloud_MusicInfo SET Music_Operation=2 where Music_No=@musicId;delete from Cloud_ServerImport where Import_MId=@musicId;";
                                DataBaseCommon.Int.ExecuteSql(sql2, p);
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 新增歌曲信息
        /// </summary>
        /// <param name="sm"></param>
        /// <param name="savepath"></param>
        /// <returns></returns>
        public bool AddMusicInfo(Music sm, string savepath, int StoreId, int UID)
        {
            // Replaces the Cloud_Music row for sm.Music_No: any earlier row with that number is
            // deleted and a new one inserted with all song fields, savepath as Music_DownPath and
            // metadata JSON as Music_info. Returns whether the final insert reported affected
            // rows.
            string pinyin = sm.Music_PinYin;
            string jianpin = sm.Music_JianPin;
            // GetMediaMetaInfo makes one remote call per stored song; an empty string is stored
            // when no metadata comes back.
            string metainfo = GetMediaMetaInfo(ValidHelper.ToStr(sm.Music_No));
            if (DataBaseCommon.Int.dbtype == 1)
            {
                // The delete runs before the insert in the same batch, so an old row with that
                // number is gone when the new one is written. The [3d1] and [3d2] columns are
                // bracketed because T-SQL names that start with a digit must be delimited.
                string sql = @"if exists(select count(1) from Cloud_Music where Music_no=@music_No) begin 
delete cloud_music where Music_no=@music_No
end;INSERT INTO Cloud_Music (Music_Id,music_No,music_Caption,sid1,sid2,sid3,sid4,sname1,sname2,sname3,sname4,music_PinYin,music_JianPin,lname,normal1,normal2,[3d1],[3d2],music_VideoFormat,music_VideoType,music_AudioFormat,music_Ztrack,music_Ytrack,music_Volume,music_Stroke,

                    music_Bihua,music_Zwf,music_CreateDate,music_IsNew,music_LastVersion,music_LastVersionDate,music_isoften,music_Humming,Music_DownPath,Music_LanguageType,Music_Lyric,Music_info

                     ) values(@music_id,@music_No,@music_Caption,@sid1,@sid2,@sid3,@sid4,@sname1,@sname2,@sname3,@sname4,

                    @music_PinYin,@music_JianPin,@lname,@normal1,@normal2,@3d1,@3d2,@music_Format,@music_VideoType,@music_AudioType,@music_Ztrack,@music_Ytrack,@music_Volume,@music_Stroke,

                    @music_Bihua,@music_Zwf,@music_CreateDate,@music_IsNew,@music_LastVersion,@music_LastVersionDate,@music_isoften,@music_Humming,@downpath,@languagetype,@lyric,@musicinfo

                    )

                     ";

                // Music_CreateDate is bound to Music_LastVersionDate, so the stored creation date
                // equals the last version date.
                SqlParameter[] p = new SqlParameter[]{
                    new SqlParameter("@music_id",sm.Music_Id),
                    new SqlParameter("@music_No",sm.Music_No),
                    new SqlParameter("@music_Caption",sm.Music_Caption),
                    new SqlParameter("@sname1",sm.Music_SingerName),
                    new SqlParameter("@sid1",sm.Music_SingerID),
                    new SqlParameter("@sname2",sm.Music_SingerNameTwo),
                    new SqlParameter("@sid2",sm.Music_SingerTowID),
                    new SqlParameter("@sname3",sm.Music_SingerNameThree),
                    new SqlParameter("@sid3",sm.Music_SingerThreeID),
                    new SqlParameter("@sname4",sm.Music_SingerNameFour),
                    new SqlParameter("@sid4",sm.Music_SingerFourID),
                    new SqlParameter("@music_PinYin",pinyin),
                    new SqlParameter("@music_JianPin",jianpin),
                    new SqlParameter("@lname",sm.Music_Language),
                    new SqlParameter("@normal1",sm.Music_Normal1),
                    new SqlParameter("@normal2",sm.Music_Normal2),
                    new SqlParameter("@3d1",sm.Music_3d1),
                    new SqlParameter("@3d2",sm.Music_3d2),
                    new SqlParameter("@music_Format",sm.Music_VideoFormat),
                    new SqlParameter("@music_VideoType",sm.Music_VideoType),
                    new SqlParameter("@music_AudioType",sm.Music_AudioFormat),
                    new SqlParameter("@music_ZTrack",sm.Music_ZTrack),
                    new SqlParameter("@music_YTrack",sm.Music_YTrack),
                    new SqlParameter("@music_Volume",sm.Music_Volume),
                    new SqlParameter("@music_Stroke",sm.Music_Stroke),
                    new SqlParameter("@music_Bihua",sm.Music_Bihua),
                    new SqlParameter("@music_Zwf",sm.Music_Zwf),
                    new SqlParameter("@music_CreateDate",sm.Music_LastVersionDate),
                    new SqlParameter("@music_IsNew",sm.Music_IsNew),
                    new SqlParameter("@music_LastVersion",sm.Music_LastVersion),
                    new SqlParameter("@music_LastVersionDate",sm.Music_LastVersionDate),
                    new SqlParameter("@music_isoften",sm.Music_IsOften),
                    new SqlParameter("@music_Humming",sm.Music_Humming),
                    new SqlParameter("@downpath",savepath),
                    new SqlParameter("@languagetype",sm.Music_LanguageType),
                    new SqlParameter("@lyric",sm.Music_Lyric),
                    new SqlParameter("@musicinfo",metainfo)
                };
                return DataBaseCommon.Int.ExecuteSql(sql, p) > 0;
            }
            else
            {
                string sql = @"select count(1) from Cloud_Music where Music_no=@music_No";
                // One parameter array serves the existence count, the delete and the insert that
                // follow.
                MySqlParameter[] p = new MySqlParameter[]{
                     new MySqlParameter("@music_id",sm.Music_Id),
                    new MySqlParameter("@music_No",sm.Music_No),
                    new MySqlParameter("@music_Caption",sm.Music_Caption),
                    new MySqlParameter("@sname1",sm.Music_SingerName),
                    new MySqlParameter("@sid1",sm.Music_SingerID),
                    new MySqlParameter("@sname2",sm.Music_SingerNameTwo),
                    new MySqlParameter("@sid2",sm.Music_SingerTowID),
                    new MySqlParameter("@sname3",sm.Music_SingerNameThree),
                    new MySqlParameter("@sid3",sm.Music_SingerThreeID),
                    new MySqlParameter("@sname4",sm.Music_SingerNameFour),
                    new MySqlParameter("@sid4",sm.Music_SingerFourID),
                    new MySqlParameter("@music_PinYin",pinyin),
                    new MySqlParameter("@music_JianPin",jianpin),
                    new MySqlParameter("@lname",sm.Music_Language),
                    new MySqlParameter("@normal1",sm.Music_Normal1),
                    new MySqlParameter("@normal2",sm.Music_Normal2),
                    new MySqlParameter("@3d1",sm.Music_3d1),
                    new MySqlParameter("@3d2",sm.Music_3d2),
                    new MySqlParameter("@music_Format",sm.Music_VideoFormat),
                    new MySqlParameter("@music_VideoType",sm.Music_VideoType),
                    new MySqlParameter("@music_AudioType",sm.Music_AudioFormat),
                    new MySqlParameter("@music_ZTrack",sm.Music_ZTrack),
                    new MySqlParameter("@music_YTrack",sm.Music_YTrack),
                    new MySqlParameter("@music_Volume",sm.Music_Volume),
                    new MySqlParameter("@music_Stroke",sm.Music_Stroke),
                    new MySqlParameter("@music_Bihua",sm.Music_Bihua),
                    new MySqlParameter("@music_Zwf",sm.Music_Zwf),
                    new MySqlParameter("@music_CreateDate",sm.Music_LastVersionDate),
                    new MySqlParameter("@music_IsNew",sm.Music_IsNew),
                    new MySqlParameter("@music_LastVersion",sm.Music_LastVersion),
                    new MySqlParameter("@music_LastVersionDate",sm.Music_LastVersionDate),
                    new MySqlParameter("@music_isoften",sm.Music_IsOften),
                    new MySqlParameter("@music_Humming",sm.Music_Humming),
                    new MySqlParameter("@downpath",savepath),
                    new MySqlParameter("@languagetype",sm.Music_LanguageType),
                    new MySqlParameter("@lyric",sm.Music_Lyric),
                    new MySqlParameter("@musicinfo",metainfo)
                };
                if (DataBaseCommon.Int.Exists(sql, p))
                {
                    sql = @"delete from cloud_music where Music_no=@music_No";
                    DataBaseCommon.Int.ExecuteSql(sql, p);
                }
                sql = @"INSERT INTO Cloud_Music (Music_Id,music_No,music_Caption,sid1,sid2,sid3,sid4,sname1,sname2,sname3,sname4,music_PinYin,music_JianPin,lname,normal1,normal2,3d1,3d2,music_VideoFormat,music_VideoType,music_AudioFormat,music_Ztrack,music_Ytrack,music_Volume,music_Stroke,

                    music_Bihua,music_Zwf,music_CreateDate,music_IsNew,music_LastVersion,music_LastVersionDate,music_isoften,music_Humming,Music_DownPath,Music_LanguageType,Music_Lyric,Music_info

                     ) values(@music_id,@music_No,@music_Caption,@sid1,@sid2,@sid3,@sid4,@sname1,@sname2,@sname3,@sname4,

                    @music_PinYin,@music_JianPin,@lname,@normal1,@normal2,@3d1,@3d2,@music_Format,@music_VideoType,@music_AudioType,@music_Ztrack,@music_Ytrack,@music_Volume,@music_Stroke,

                    @music_Bihua,@music_Zwf,@music_CreateDate,@music_IsNew,@music_LastVersion,@music_LastVersionDate,@music_isoften,@music_Humming,@downpath,@languagetype,@lyric,@musicinfo

                    )

                     ";
                return DataBaseCommon.Int.ExecuteSql(sql, p) > 0;
            }
        }

        public string GetMediaMetaInfo(string music_no)
        {
            // Builds a small JSON object from the first metadata match; placeholders 3 and 4
            // supply the braces because literal braces would clash with string.Format syntax. E.g.
            // audiotype aac, videotype h264 and videorate 25 give
            // {"Media_AudioType":"aac","Media_VideoType":"h264","Media_VideoRate":"25"}.
            string json = string.Empty;
            List<Parameter> plist = new List<Parameter>();
            plist.Add(new Parameter("op", "getmediametabyno"));
            plist.Add(new Parameter("no", music_no));
            string p = HttpUtils.Ins.ParamSign(plist, "");

            string url = EndPoint.MusicAddress;
            string ret = HttpUtils.Ins.GET(url, p, 5000 + 0, null);

            if (!ValidHelper.IsNull(ret))
            {
                JsonResult<MediaMetaInfo> jr = JsonHelper.DeserializeObject<JsonResult<MediaMetaInfo>>(ret);
                if (jr.code == 1)
                {
                    // Reached only on code 1; result and matches are read without null checks, and
                    // no match leaves json empty.
                    if (jr.result.matches.Count > 0)
                    {
                        MediaMetaInfo m = jr.result.matches[0];
                        json = string.Format("{3}\"Media_AudioType\":\"{0}\",\"Media_VideoType\":\"{1}\",\"Media_VideoRate\":\"{2}\"{4}", m.media_audiotype, m.media_videotype, m.media_videorate, "{", "}");
                    }
                }
            }
            return json;
        }

        /// <summary>
        /// 新增一个歌手信息
        /// </summary>
        /// <param name="sm"></param>
        /// <returns></returns>
        private bool AddSingerInfo(Singer sm)
        {
            // Replaces the Cloud_Singer row with sm.Singer_Id by delete then insert, following the
            // same two-database pattern as AddMusicInfo; returns whether the insert affected rows.
            if (DataBaseCommon.Int.dbtype == 1)
            {
                string sql = @"if exists(select count(1) from Cloud_Singer where Singer_id=@Singer_Id) begin delete Cloud_Singer where Singer_id=@Singer_Id end;

INSERT INTO Cloud_Singer(Singer_Id,Singer_Name,Singer_Name2,Singer_PinYin,Singer_JianPin,Singer_CreateDate,Singer_TypeName)values(@Singer_Id,@Singer_Name,@Singer_Name2,@Singer_PinYin,@Singer_JianPin,@Singer_CreateDate,@Singer_TypeName)  ";

                SqlParameter[] p = new SqlParameter[]{
                    new SqlParameter("@Singer_Id",sm.Singer_Id),
                    new SqlParameter("@Singer_Name",sm.Singer_Name),
                    new SqlParameter("@Singer_Name2",sm.Singer_Name2),
                    new SqlParameter("@Singer_PinYin",sm.Singer_PinYin),
                    new SqlParameter("@Singer_JianPin",sm.Singer_JianPin),
                    new SqlParameter("@Singer_CreateDate",sm.Singer_CreateDate),
                    new SqlParameter("@Singer_TypeName",sm.Singer_TypeName)
                };
                return DataBaseCommon.Int.ExecuteSql(sql, p) > 0;
            }
            else
            {
                string sql = @"select count(1) from Cloud_Singer where Singer_id=@Singer_Id";
                MySqlParameter[] p = new MySqlParameter[]{
                    new MySqlParameter("@Singer_Id",sm.Singer_Id),
                    new MySqlParameter("@Singer_Name",sm.Singer_Name),
                    new MySqlParameter("@Singer_Name2",sm.Singer_Name2),
                    new MySqlParameter("@Singer_PinYin",sm.Singer_PinYin),
                    new MySqlParameter("@Singer_JianPin",sm.Singer_JianPin),
                    new MySqlParameter("@Singer_CreateDate",sm.Singer_CreateDate),
                    new MySqlParameter("@Singer_TypeName",sm.Singer_TypeName)
                };

                if (DataBaseCommon.Int.Exists(sql, p))
                {
                    DataBaseCommon.Int.ExecuteSql("delete from  Cloud_Singer where Singer_id=@Singer_Id", p);
                }
                sql = @"INSERT INTO Cloud_Singer(Singer_Id,Singer_Name,Singer_Name2,Singer_PinYin,Singer_JianPin,Singer_CreateDate,Singer_TypeName)values(@Singer_Id,@Singer_Name,@Singer_Name2,@Singer_PinYin,@Singer_JianPin,@Singer_CreateDate,@Singer_TypeName)";
                return DataBaseCommon.Int.ExecuteSql(sql, p) > 0;
            }
        }
        #endregion
        #region 点歌机下载记录
        /// <summary>
        /// 获取点歌机下载记录
        /// </summary>
        /// <param name="pageindex"></param>
        /// <param name="pagesize"></param>
        /// <param name="lname"></param>
        /// <param name="theme"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public ObservableCollection<ShowMusic> GetDownLoadList(int pageindex, int pagesize, string lname, string theme, DateTime? btime, DateTime? etime, int addstate, int depot, out int count)
        {
            // count starts at -1 and is set only when the procedure returns a second table with at
            // least one row; its Record value is parsed with int.Parse, which throws on a
            // non-numeric value.
            count = -1;
            DataSet ds = new DataSet();
            if (DataBaseCommon.Int.dbtype == 1)
            {
                SqlParameter[] p = new SqlParameter[]{
                    new SqlParameter("@pageindex",pageindex),
                    new SqlParameter("@pagesize",pagesize),
                    new SqlParameter("@btime",btime),
                    new SqlParameter("@etime",etime),
                    new SqlParameter("@lname",lname),
                    new SqlParameter("@theme",theme),
                    new SqlParameter("@addstate",addstate),
                };


                // Both branches call Cloud_Sp_GetUserDownHis with the same seven parameters and
                // load the result into a table named downloadmusic.
                ds = DataBaseCommon.Int.RunProcedure("Cloud_Sp_GetUserDownHis", p, "downloadmusic");
            }
            else
            {
                MySqlParameter[] p = new MySqlParameter[]{
                    new MySqlParameter("@pageindex",pageindex),
                    new MySqlParameter("@pagesize",pagesize),
                    new MySqlParameter("@btime",btime),
                    new MySqlParameter("@etime",etime),
                    new MySqlParameter("@lname",lname),
                    new MySqlParameter("@theme",theme),
                    new MySqlParameter("@addstate",addstate),
                };


                ds = DataBaseCommon.Int.RunProcedure("Cloud_Sp_GetUserDownHis", p, "downloadmusic");
            }
            if (ds != null && ds.Tables.Count > 0)
            {
                if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
                {
                    count = int.Parse(ds.Tables[1].Rows[0]["Record"].ToString());
                }
                // The first table is converted by the DataTable paging overload of GetList with
                // isnormal false; that overload returns null if any row fails to convert.
                return GetList(ds.Tables[0], pageindex, pagesize, false, depot);
            }
            return null;
        }

        /// <summary>
        ///  客户端网络管理工具专项统计
        ///  获取下载记录表中下载数量
        ///  已添加数量 ,日志表中下载成功数量
        /// </summary>
        /// <returns></returns>
        public DataTable GetDownInfo()
        {
            // Runs Cloud_Sp_GetDownInfo with an empty parameter array and returns its first table,
            // or null when nothing comes back.
            DataSet ds = DataBaseCommon.Int.RunProcedure("Cloud_Sp_GetDownInfo", new IDataParameter[] { }, "musicdown");
            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            return null;
        }

        /// <summary>
        /// 获取前天到今天歌曲下载统计
        /// </summary>
        /// <returns></returns>
        public DataTable KaraokGetMusicDownInfo()
        {
            // Counts Cloud_DownLoad rows whose DownTime lies between the date two days ago and
            // today, both written as yyyy-MM-dd without a time, and how many of those have AddTime
            // set. Because today's bound is a bare date, it stands for the start of today. The
            // text uses the dbo schema and is not branched on dbtype.
            string sql = "select (select count(*) from Cloud_DownLoad where DownTime between '" + DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd") + "' and '" + DateTime.Now.ToString("yyyy-MM-dd") + "') as download ,(select count(*) from dbo.Cloud_DownLoad where DownTime  between '" + DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd") + "' and '" + DateTime.Now.ToString("yyyy-MM-dd") + "' and AddTime is not null) as added";
            DataSet ds = DataBaseCommon.Int.Query(sql);
            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            return null;
        }
        #endregion
        #region 客户端2.0使用方法

        /// <summary>
        /// 获取切歌歌曲列表
        /// </summary>
        /// <param name="operation"></param>
        /// <param name="_bannedlist"></param>
        /// <returns></returns>
        public Dictionary<int, ShowMusic> KaraokGetMusicList(string operation, bool isnormal, List<string> _bannedlist)
        {
            // operation is placed directly into the IN list, so it must be a comma-separated list
            // of numbers such as "0,1"; rows come newest music_unixtime first and banned numbers
            // are dropped by GetList.
            string sql = string.Format("select * from cloud_MusicInfo where Music_Operation in ({0}) and music_state=1   order by music_unixtime desc", operation);
            DataTable dt = DataBaseCommon.Int.Query(sql).Tables[0];
            return GetList(dt, isnormal, _bannedlist);
        }

        /// <summary>
        /// 替换标记全部修改为不替换
        /// </summary>
        public void UpdateAllMusicReplace()
        {
            string sql = "update  cloud_musicinfo set music_isreplace=0  where music_isreplace=1";
            DataBaseCommon.Int.ExecuteSql(sql);
        }

        public void UpdateAllMusicOperation()
        {
            // Moves operation 1 to 2 only for rows not flagged for replacement; flagged rows keep
            // operation 1.
            string sql = "update  cloud_musicinfo set Music_Operation=2  where Music_Operation=1 and music_isreplace=0";
            DataBaseCommon.Int.ExecuteSql(sql);
        }

        public void UpdateMusicReplace(string musicno)
        {
            // Flags a song for replacement only while its Music_Operation is 1; in any other state
            // the update matches no row.
            string sql = "update  cloud_musicinfo set music_isreplace=1   where Music_Operation=1 and music_no=@musicno";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                DataBaseCommon.Int.ExecuteSql(sql, new SqlParameter("@musicno", musicno));
            }
            else
            {
                DataBaseCommon.Int.ExecuteSql(sql, new MySqlParameter("@musicno", musicno));
            }
        }

        public bool isexistIsoften()
        {
            string sql = "select count(*) from cloud_MusicInfo where music_state=1 and music_isoftennew=1";
            return DataBaseCommon.Int.Exists(sql);
        }

        /// <summary>
        /// 获取切歌no列表
        /// </summary>
        /// <param name="operation"></param>
        /// <param name="_bannedlist"></param>
        /// <returns></returns>
        public List<string> KaraoGetMusicList(int operation, bool isnoraml, List<string> _bannedlist)
        {

            // Same filter as KaraokGetMusicList but for a single operation value, oldest
            // music_unixtime first, returning only numbers; a null _bannedlist excludes nothing.
            string sql = string.Format("select Music_No from cloud_MusicInfo where Music_Operation={0} and music_state=1 order by music_unixtime", operation);
            DataTable dt = DataBaseCommon.Int.Query(sql).Tables[0];
            List<string> _list_ = new List<string>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    if (_bannedlist == null || !_bannedlist.Contains(ValidHelper.ToStr(dr["Music_No"])))
                    {
                        _list_.Add(ValidHelper.ToStr(dr["Music_No"]));
                    }
                }
            }
            return _list_;
        }

        /// <summary>
        /// 客户端显示任务数量
        /// </summary>
        /// <returns></returns>
        public MusicInfoState KaraokGetMusicInfo()
        {
            long time = ValidHelper.TryToUnixTime(DateTime.Now.AddMonths(-6));
            // Collects several counts in one row: tihuan for operation 1, local for all rows in
            // medias, newlost for operation 0 with IsOftenNew 1, cloudlost, total active songs,
            // the latest version date and the cloud_musicrecord count. The SQL Server text counts
            // operations 0 and 1 for cloudlost, while the MySQL text counts only 0.
            string sql = @"select (select COUNT(1) from Cloud_MusicInfo where Music_Operation=1 and Music_State=1) as tihuan,(select count(1) from medias) as local , ( select count(1) from Cloud_MusicInfo where Music_Operation=0 and Music_State=1 and Music_IsOftenNew=1) as newlost, ( select count(1) from Cloud_MusicInfo where Music_Operation in (0,1) and Music_State=1 and Music_IsOftenNew=0) as cloudlost,   (select count(1) from Cloud_MusicInfo where  Music_State=1) as total,   (select top 1 Music_LastVersionDate from Cloud_MusicInfo order by Music_LastVersionDate Desc) as LastDate,(select count(1) from cloud_musicrecord) as record";
            DataTable dt = new DataTable();
            if (DataBaseCommon.Int.dbtype == 1)
            {
                dt = DataBaseCommon.Int.Query(sql, new SqlParameter("@unixtime", time)).Tables[0];
            }
            else
            {
                // MySQL form of the same query, with TOP 1 written as LIMIT 1.
                sql = @"select (select COUNT(1) from Cloud_MusicInfo where Music_Operation=1 and Music_State=1) as tihuan,(select count(1) from medias) as local , ( select count(1) from Cloud_MusicInfo where Music_Operation=0 and Music_State=1 and Music_IsOftenNew=1) as newlost, ( select count(1) from Cloud_MusicInfo where Music_Operation=0 and Music_State=1 and Music_IsOftenNew=0) as cloudlost,   (select count(1) from Cloud_MusicInfo where  Music_State=1) as total,   (select   Music_LastVersionDate from Cloud_MusicInfo order by Music_LastVersionDate Desc limit 1) as LastDate,(select count(1) from cloud_musicrecord) as record";
                dt = DataBaseCommon.Int.Query(sql, new MySqlParameter("@unixtime", time)).Tables[0];

            }
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                // Counts that cannot be parsed become -1 through the fallback; lastdate is read in
                // lower case while the alias is LastDate, which works because DataRow falls back
                // to a case-insensitive column match.
                MusicInfoState state = new MusicInfoState()
                {
                    lasttime = ValidHelper.TryToDateTime(dr["lastdate"]),
                    replace = ValidHelper.TryToInt(dr["tihuan"], -1),
                    newtotal = ValidHelper.TryToInt(dr["newlost"], -1),
                    cloudtotal = ValidHelper.TryToInt(dr["cloudlost"], -1),
                    total = ValidHelper.TryToInt(dr["total"], -1),
                    localtotal = ValidHelper.TryToInt(dr["local"], -1),
                    recordtotal = ValidHelper.TryToInt(dr["record"], -1),
                };
                return state;
            }
            return null;
        }

        /// <summary>
        /// 获取点播歌曲列表
        /// </summary>
        /// <param name="musicno"></param>
        /// <param name="isnormal"></param>
        /// <returns></returns>
        public Dictionary<int, ShowMusic> GetMusicList(string musicno, bool isnormal)
        {
            // Returns the active row for musicno as a dictionary keyed by its number, with no ban
            // list applied.
            string sql = "select * from Cloud_MusicInfo where Music_No=@musicno and Music_State=1 ";
            DataTable dt = new DataTable();
            if (DataBaseCommon.Int.dbtype == 1)
            {
                dt = DataBaseCommon.Int.Query(sql, new SqlParameter("@musicno", musicno)).Tables[0];
            }
            else
            {
                dt = DataBaseCommon.Int.Query(sql, new MySqlParameter("@musicno", musicno)).Tables[0];
            }
            return GetList(dt, isnormal, null);
        }

        /// <summary>
        /// 修改歌曲下架
        /// </summary>
        /// <param name="musicno"></param>
        /// <returns></returns>
        public int UpdateMusicState(int musicno)
        {
            // Sets music_state to 0, which removes the song from every query here that filters on
            // music_state=1; returns the affected row count.
            string sql = "update cloud_musicinfo set music_state=0 where music_no=@musicno";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                return DataBaseCommon.Int.ExecuteSql(sql, new SqlParameter("@musicno", musicno));
            }
            return DataBaseCommon.Int.ExecuteSql(sql, new MySqlParameter("@musicno", musicno));
        }

        #endregion


        public void CloudSpAddMedias(Music Mediamodel,
            int groupid, string SevePath)
        {
            try
            {
                // Only SqlParameter objects are built and there is no dbtype branch; IsNew is sent
                // as 1 or 0, and groupid and the save path go as @groupid and @filename.
                SqlParameter[] p = new SqlParameter[]{
                    new SqlParameter("@serialno",Mediamodel.Music_No),      
                    new SqlParameter("@name",Mediamodel.Music_Caption),
                    new SqlParameter("@lname",Mediamodel.Music_Language),
                    new SqlParameter("@type1",Mediamodel.Music_Normal1),
                    new SqlParameter("@type2",Mediamodel.Music_Normal2),
                    new SqlParameter("@jianpin",Mediamodel.Music_JianPin),
                    new SqlParameter("@pinyin",Mediamodel.Music_PinYin),
                    new SqlParameter("@sname1",Mediamodel.Music_SingerName),
                    new SqlParameter("@sname2",Mediamodel.Music_SingerNameTwo),
                    new SqlParameter("@sname3",Mediamodel.Music_SingerNameThree),
                    new SqlParameter("@sname4",Mediamodel.Music_SingerNameFour),
                    new SqlParameter("@ltype",Mediamodel.Music_LanguageType),
                    new SqlParameter("@volume",Mediamodel.Music_Volume),
                    new SqlParameter("@stroke",Mediamodel.Music_Bihua),
                    new SqlParameter("@bihua",Mediamodel.Music_Stroke),
                    new SqlParameter("@videoformat",Mediamodel.Music_VideoFormat),
                    new SqlParameter("@audioformat",Mediamodel.Music_AudioFormat),
                    new SqlParameter("@videotype",Mediamodel.Music_VideoType),
                    new SqlParameter("@ztrack",Mediamodel.Music_ZTrack),
                    new SqlParameter("@ytrack",Mediamodel.Music_YTrack),
                    new SqlParameter("@lyric",Mediamodel.Music_Lyric),      
                    new SqlParameter("@isnew",Mediamodel.Music_IsNew?1:0),      
                        new SqlParameter("@groupid",groupid),            
                        new SqlParameter("@filename",SevePath)    
                    };

                // The reader returned for the procedure is closed and disposed at once because no
                // rows are read; errors are logged at debug level only.
                System.Data.Common.DbDataReader r = DataBaseCommon.Int.RunProcedure("cloud_sp_addMedias", p);
                r.Close();
                r.Dispose();
            }
            catch (Exception ex)
            {
                ClassLoger.DEBUG("CloudIISService", "MusicAccess:CloudSpAddMedias", ex.Message);

            }
        }


        public void CloudSpImportMusic(int musicno,
         int groupid, string SevePath, string isnormal)
        {
            try
            {
                // Does nothing unless dbtype is 1; @serverIp and @musicNo are passed as empty
                // strings and isnormal is passed as text.
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    SqlParameter[] p = new SqlParameter[]{ 
                                new SqlParameter("@serverIp",""),                         
                                new SqlParameter("@mid",musicno),
                                new SqlParameter("@group_id",groupid),                         
                                new SqlParameter("@filepath",SevePath),
                                new SqlParameter("@musicNo",""),
                                new SqlParameter("@isnormal",isnormal),
                            };
                    System.Data.Common.DbDataReader r = DataBaseCommon.Int.RunProcedure("Cloud_Sp_ImportMusic", p);
                    r.Close();
                    r.Dispose();
                }
            }
            catch (Exception ex)
            {
                ClassLoger.DEBUG("CloudIISService", "MusicAccess:CloudSpImportMusic", ex.Message);

            }
        }

        public void CloudMusicStatue(string musicid, string version, string date)
        { 
            try
            {
                // Acts only when dbtype is 2, calling Cloud_sp_UpdateMusicState with the id,
                // version and date strings; on SQL Server the method does nothing.
                if (DataBaseCommon.Int.dbtype == 2)
                {
                    MySqlParameter[] p = new MySqlParameter[]{ 
                                new MySqlParameter("@musicid",musicid),                         
                                new MySqlParameter("@version",version),
                                new MySqlParameter("@date",date)
                            };
                    System.Data.Common.DbDataReader r = DataBaseCommon.Int.RunProcedure("Cloud_sp_UpdateMusicState", p);
                    r.Close();
                    r.Dispose();
                }
            }
            catch (Exception ex)
            {
                ClassLoger.DEBUG("CloudIISService", "MusicAccess:CloudSpImportMusic", ex.Message);

            }
        }

        public bool AddMedias(string musicid, int DepotType, int Stroeid, int Uid, string musicpath, string musicno, int music_type, int savetype)
        {
            // Adds one song end to end: fetch its details remotely, gather singer ids, fetch the
            // singers and lyric text, then write everything through KaraokChangeOperation with
            // DownState true and the given savetype. Returns false when no details come back.
            List<Music> ret2 = GetMusicInfo(musicid, DepotType, Stroeid, Uid);

            if (ret2 != null && ret2.Count > 0)
            {
                Music mm = ret2[0];
                //直接修改mp3类型
                mm.Music_VideoFormat = music_type == 3 ? "MP3" : mm.Music_VideoFormat;

                // Builds a comma list of the positive singer ids; for ids 12, 34, 0, 0 the joins
                // give "12,34,," and the Replace calls and Trim reduce that to "12,34".
                string sids = mm.Music_SingerID > 0 ? ValidHelper.ToStr(mm.Music_SingerID) : "";
                sids = sids + "," + (mm.Music_SingerTowID > 0 ? ValidHelper.ToStr(mm.Music_SingerTowID) : "");
                sids = sids + "," + (mm.Music_SingerThreeID > 0 ? ValidHelper.ToStr(mm.Music_SingerThreeID) : "");
                sids = sids + "," + (mm.Music_SingerFourID > 0 ? ValidHelper.ToStr(mm.Music_SingerFourID) : "");
                sids = sids.Replace(",,,", "").Replace(",,", "").Trim(new char[] { ',' });
                List<Singer> singer_list = null;
                // Singers are fetched only when at least one id remains, through
                // SingerAccess.GetSingerInfoById for the same depot type.
                if (!ValidHelper.IsNull(sids))
                {
                    singer_list = new SingerAccess().GetSingerInfoById(sids, DepotType);
                }

                try
                {
                    // Music_Lyric arrives as an address and is replaced by the text downloaded
                    // from it; any failure stores an empty lyric rather than the address.
                    if (!ValidHelper.IsNull(mm.Music_Lyric))
                    {
                        mm.Music_Lyric = HttpUtils.Ins.GET(mm.Music_Lyric, 5000, null);
                    }
                }
                catch
                {
                    mm.Music_Lyric = "";
                }

                return KaraokChangeOperation(mm, singer_list, musicno, musicpath, Stroeid, Uid, true, savetype);
            }
            return false;
        }


        /// <summary>
        /// 处理歌曲数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="isnormal"></param>
        /// <returns></returns>
        private Dictionary<int, ShowMusic> GetList(DataTable dt, bool isnormal, List<string> _bannedlist)
        {
            // Converts local Cloud_MusicInfo rows into ShowMusic objects keyed by numeric
            // Music_No, skipping numbers found in _bannedlist. A later row with the same key
            // replaces the earlier one, and a non-numeric number maps to key -1.
            Dictionary<int, ShowMusic> m_list = new Dictionary<int, ShowMusic>();
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        if (_bannedlist == null || !_bannedlist.Contains(ValidHelper.ToStr(dr["Music_No"])))
                        {
                            ShowMusic m = new ShowMusic();
                            m.Music_Id = ValidHelper.TryToInt(dr["Music_Id"], -1);
                            m.Music_No = ValidHelper.ToStr(dr["Music_No"]);
                            m.Music_Caption = ValidHelper.ToStr(dr["Music_Name"]);
                            string sname = ValidHelper.ToStr(dr["Music_Singer"]);
                            m.Music_Singer = sname;
                            if (!ValidHelper.IsNull(sname))
                            {
                                // Splits the comma-separated singer field into up to four name
                                // fields; names after the fourth are ignored.
                                string[] sarry = sname.Split(new char[] { ',' });

                                for (int i = 0; i < sarry.Length; i++)
                                {
                                    switch (i)
                                    {
                                        case 0:
                                            m.Music_SingerName = sarry[i];
                                            break;

                                        case 1:
                                            m.Music_SingerNameTwo = sarry[i];
                                            break;

                                        case 2:
                                            m.Music_SingerNameThree = sarry[i];
                                            break;

                                        case 3:
                                            m.Music_SingerNameFour = sarry[i];
                                            break;

                                        default:
                                            break;
                                    }
                                }
                            }
                            // Music_SingerName ends up holding the whole singer field, replacing
                            // the first name set by the loop above.
                            m.Music_SingerName = ValidHelper.ToStr(dr["Music_Singer"]);
                            m.Music_DownLoadCount = ValidHelper.TryToInt(dr["Music_DownLoadCount"], -1);
                            m.Music_Language = ValidHelper.IsNull(ValidHelper.ToStr(dr["Music_Lname"])) ? "--" : dr["Music_Lname"].ToString();

                            //处理分隔符
                            string semail = string.Empty;
                            // isnormal selects the normal1 and normal2 columns, otherwise 3d1 and
                            // 3d2. The second value is appended only when the first is present, so
                            // an empty first and "Pop" as second give the fixed default label
                            // rather than "Pop".
                            if (isnormal)
                            {
                                if (!string.IsNullOrEmpty(dr["Music_normal1"].ToString()))
                                {
                                    semail = dr["Music_normal1"].ToString();
                                }
                                if (!string.IsNullOrEmpty(dr["Music_normal2"].ToString()) && !string.IsNullOrEmpty(semail))
                                {
                                    semail += "," + dr["Music_normal2"].ToString();
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(dr["Music_3d1"].ToString()))
                                {
                                    semail = dr["Music_3d1"].ToString();
                                }
                                if (!string.IsNullOrEmpty(dr["Music_3d2"].ToString()) && !string.IsNullOrEmpty(semail))
                                {
                                    semail += "," + dr["Music_3d2"].ToString();
                                }
                            }

                            if (string.IsNullOrEmpty(semail))
                            {
                                semail = "默认";
                            }

                            m.Music_Type = semail;
                            // The version passes through TryToFloat before ToStr, so the shown
                            // text is the float form of the stored value.
                            m.Music_LastVersion = ValidHelper.ToStr(ValidHelper.TryToFloat(dr["Music_LastVersion"]));
                            m.Operation = dr["Music_Operation"].ToString();
                            m.OldOperation = m.Operation;
                            m.Music_LastVersionDate = ValidHelper.TryToDateTime(dr["Music_LastVersionDate"]).ToString("yyyy-MM-dd HH:mm:ss");
                            m.Music_Unixtime = ValidHelper.TryToInt(dr["music_unixtime"], -1);
                            // With dbtype 2 the flags are read as numbers and count as true when
                            // above zero; with dbtype 1 they are read with TryToBoolean and IsHd
                            // is written as "1" or "0".
                            if (DataBaseCommon.Int.dbtype == 2)
                            {
                                m.Music_IsReplace = ValidHelper.TryToInt(dr["Music_IsReplace"], -1) > 0;
                                m.Music_IsHd = ValidHelper.ToStr(dr["Music_ISHD"]);
                                m.Music_IsNew = ValidHelper.TryToInt(dr["music_isnew"], -1) > 0;
                                m.Music_IsOften = ValidHelper.TryToInt(dr["Music_IsOften"], -1) > 0;
                                // Music_IsOftenNew and Music_Count are read only when those
                                // columns exist in the table.
                                if (dt.Columns.Contains("Music_IsOftenNew"))
                                {
                                    m.Music_IsOftenNew = ValidHelper.TryToInt(dr["Music_IsOftenNew"], -1) > 0;
                                }

                            }
                            if (DataBaseCommon.Int.dbtype == 1)
                            {
                                m.Music_IsOften = ValidHelper.TryToBoolean(dr["Music_IsOften"]);
                                m.Music_IsHd = ValidHelper.TryToBoolean(dr["Music_ISHD"]) ? "1" : "0";
                                m.Music_IsReplace = ValidHelper.TryToBoolean(dr["Music_IsReplace"]);
                                m.Music_IsNew = ValidHelper.TryToBoolean(dr["music_isnew"]);
                                if (dt.Columns.Contains("Music_IsOftenNew"))
                                {
                                    m.Music_IsOftenNew = ValidHelper.TryToBoolean(dr["Music_IsOftenNew"]);
                                }

                            }
                            //更新歌曲权重
                            if (dt.Columns.Contains("Music_Count"))
                            {
                                m.Music_Count = ValidHelper.TryToInt(dr["Music_Count"], -1);
                            }

                            m_list[ValidHelper.TryToInt(m.Music_No, -1)] = m;
                        }
                    }
                }
            }
            return m_list;
        }

        /// <summary>
        /// 处理歌曲数据
        /// </summary>
        /// <param name="m_list"></param>
        /// <param name="isnormal"></param>
        /// <returns></returns>
        private ObservableCollection<ShowMusic> GetList(List<Music> m_list, int depot, bool isnormal)
        {
            // Converts remote Music objects into display rows numbered from 1 in list order; a
            // null or empty list yields an empty collection.
            ObservableCollection<ShowMusic> list = new ObservableCollection<ShowMusic>();
            if (m_list != null)

                if (m_list.Count > 0)
                {
                    int no = 1;
                    foreach (Music mr in m_list)
                    {
                        ShowMusic m = new ShowMusic();
                        m.Music_Id = mr.Music_Id;
                        m.Music_No = ValidHelper.ToStr(mr.Music_No);
                        // Captions pass through EncodingConvert.Convert with the language type,
                        // except for depot 2 where they are kept as sent.
                        if (depot == 2)
                        {
                            m.Music_Caption = mr.Music_Caption;
                        }
                        else
                        {
                            m.Music_Caption = EncodingConvert.Convert(mr.Music_Caption, ValidHelper.ToStr(mr.Music_LanguageType));
                        }
                        m.Music_DownLoadCount = mr.Music_DownLoadCount;
                        m.Music_Language = ValidHelper.IsNull(mr.Music_Language) ? "--" : mr.Music_Language;
                        //处理分隔符
                        string semail = string.Empty;
                        m.Music_SingerName = mr.Music_SingerName;
                        m.Music_SingerNameTwo = mr.Music_SingerNameTwo;
                        m.Music_SingerNameThree = mr.Music_SingerNameThree;
                        m.Music_SingerNameFour = mr.Music_SingerNameFour;
                        // Joins up to four singer names with commas; each later name is appended
                        // only when the text so far is non-empty, so "A", "", "C" gives "A,C",
                        // while an empty first name leaves the fixed default label.
                        if (!ValidHelper.IsNull(mr.Music_SingerName))
                        {
                            semail += mr.Music_SingerName;
                        }
                        if (!ValidHelper.IsNull(semail) && !ValidHelper.IsNull(mr.Music_SingerNameTwo))
                        {
                            semail = semail + "," + mr.Music_SingerNameTwo;
                        }
                        if (!ValidHelper.IsNull(semail) && !ValidHelper.IsNull(mr.Music_SingerNameThree))
                        {
                            semail = semail + "," + mr.Music_SingerNameThree;
                        }
                        if (!ValidHelper.IsNull(semail) && !ValidHelper.IsNull(mr.Music_SingerNameFour))
                        {
                            semail = semail + "," + mr.Music_SingerNameFour;
                        }
                        if (ValidHelper.IsNull(semail))
                        {
                            semail = "默认";
                        }
                        m.Music_Singer = semail;
                        semail = string.Empty;
                        // Type text follows the same rule as in the DataTable overload: normal1
                        // and normal2 when isnormal, otherwise 3d1 and 3d2, with the default label
                        // when nothing is set.
                        if (isnormal)
                        {
                            if (!ValidHelper.IsNull(mr.Music_Normal1))
                            {
                                semail = mr.Music_Normal1;
                            }
                            if (!ValidHelper.IsNull(semail) && !ValidHelper.IsNull(mr.Music_Normal2))
                            {
                                semail = semail + "," + mr.Music_Normal2;
                            }
                        }
                        else
                        {
                            if (!ValidHelper.IsNull(mr.Music_3d1))
                            {
                                semail = mr.Music_3d1;
                            }
                            if (!ValidHelper.IsNull(semail) && !ValidHelper.IsNull(mr.Music_3d2))
                            {
                                semail = semail + "," + mr.Music_3d2;
                            }
                        }

                        if (string.IsNullOrEmpty(semail))
                        {
                            semail = "默认";
                        }

                        m.Music_Type = semail;
                        m.Music_VideoType = ValidHelper.ToStr(mr.Music_VideoType);
                        m.MusicVideoType = mr.Music_VideoType;
                        m.Music_LastVersion = ValidHelper.ToStr(mr.Music_LastVersion);
                        // The version date is converted to local time and shown as yyyy-MM-dd.
                        m.Music_LastVersionDate = mr.Music_LastVersionDate.ToLocalTime().ToString("yyyy-MM-dd");
                        m.No = no;
                        m.MusicStar = ValidHelper.ToStr(mr.Music_Star);
                        m.Music_AudioFormat = mr.Music_AudioFormat;
                        m.Music_JianPin = mr.Music_JianPin;
                        m.Music_PinYin = mr.Music_PinYin;
                        m.Music_VideoFormat = mr.Music_VideoFormat;
                        m.Music_ZTrack = mr.Music_ZTrack;
                        m.Music_YTrack = mr.Music_YTrack;
                        m.Music_Volume = mr.Music_Volume;
                        m.Music_Zwf = mr.Music_Zwf;
                        m.Music_Bihua = mr.Music_Bihua;
                        m.Music_Stroke = mr.Music_Stroke;
                        m.MusicDesc = mr.Music_ReplaceDesc;
                        m.Music_IsNew = mr.Music_IsNew;
                        m.Music_IsOften = mr.Music_IsOften;
                        list.Add(m);
                        no++;
                    }
                }
            return list;
        }

        /// <summary>
        /// 处理歌曲数据
        /// </summary>
        /// <param name="m_list"></param>
        /// <param name="isnormal"></param>
        /// <returns></returns>
        private ObservableCollection<ShowMusic> GetClientList(List<MusicClient> m_list, int depot, bool isnormal)
        {
            // Like the Music overload but for MusicClient, whose singer and type arrive as
            // finished strings; fewer fields are copied and no default label is applied to them.
            ObservableCollection<ShowMusic> list = new ObservableCollection<ShowMusic>();
            if (m_list != null)

                if (m_list.Count > 0)
                {
                    int no = 1;
                    foreach (MusicClient mr in m_list)
                    {
                        ShowMusic m = new ShowMusic();
                        m.Music_No = ValidHelper.ToStr(mr.Music_No);
                        if (depot == 2)
                        {
                            m.Music_Caption = mr.Music_Caption;
                        }
                        else
                        {
                            m.Music_Caption = EncodingConvert.Convert(mr.Music_Caption, ValidHelper.ToStr(mr.Music_LanguageType));
                        }
                        m.Music_DownLoadCount = mr.Music_DownLoadCount;
                        m.Music_Language = ValidHelper.IsNull(mr.Music_Language) ? "--" : mr.Music_Language;
                        m.Music_Singer = mr.Music_Singer;
                        m.Music_Type = mr.Music_Type;
                        m.Music_LastVersionDate = mr.Music_LastVersionDate.ToLocalTime().ToString("yyyy-MM-dd");
                        m.No = no;
                        m.MusicStar = ValidHelper.ToStr(mr.Music_Star);
                        m.MusicDesc = mr.Music_ReplaceDesc;
                        m.Music_IsNew = mr.Music_IsNew;
                        list.Add(m);
                        no++;
                    }
                }
            return list;
        }


        /// <summary>
        /// 处理歌曲数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="isnormal"></param>
        /// <returns></returns>
        private ObservableCollection<ShowMusic> GetList(DataTable dt, int pageIndex, int pageSize, bool isnormal, int depot)
        {
            // Converts rows from the download-history procedure into ShowMusic objects; any
            // exception, such as an unparseable date, is logged and returns null instead of a
            // partial list.
            try
            {
                ObservableCollection<ShowMusic> list = new ObservableCollection<ShowMusic>();
                if (dt != null)
                    if (dt.Rows.Count > 0)
                    {
                        // The running number starts at pageSize*(pageIndex-1)+1, e.g. page 3 with
                        // size 20 starts at 41.
                        int no = pageSize * (pageIndex - 1) + 1;
                        foreach (DataRow dr in dt.Rows)
                        {
                            ShowMusic m = new ShowMusic();
                            m.Music_No = dr["Music_No"].ToString();
                            if (depot == 2)
                            {
                                m.Music_Caption = dr["Music_Caption"].ToString();
                            }
                            else
                            {
                                // Captions are converted with the row's Music_LanguageType except
                                // for depot 2, matching the List<Music> overload.
                                m.Music_Caption = EncodingConvert.Convert(dr["Music_Caption"].ToString(), dr["Music_LanguageType"].ToString());
                            }
                            m.Music_Language = string.IsNullOrEmpty(dr["Music_Language"].ToString()) ? "--" : dr["Music_Language"].ToString();
                            //处理分隔符
                            string semail = string.Empty;

                            if (!string.IsNullOrEmpty(dr["Music_Singer"].ToString()))
                            {
                                semail = dr["Music_Singer"].ToString();
                            }

                            if (string.IsNullOrEmpty(semail))
                            {
                                semail = "默认";
                            }
                            m.Music_Singer = semail;
                            semail = string.Empty;

                            if (!string.IsNullOrEmpty(dr["Music_Theme1"].ToString()))
                            {
                                semail = dr["Music_Theme1"].ToString();
                            }
                            if (!string.IsNullOrEmpty(dr["Music_Theme2"].ToString()) && !string.IsNullOrEmpty(semail))
                            {
                                semail += "," + dr["Music_Theme2"].ToString();
                            }

                            if (string.IsNullOrEmpty(semail))
                            {
                                semail = "默认";
                            }

                            m.Music_Type = semail;
                            m.Music_LastVersion = ValidHelper.ToStr(dr["Music_Version"]);
                            m.Music_LastVersionDate = Convert.ToDateTime(dr["Music_VersionDate"].ToString()).ToString("yyyy-MM-dd");
                            // A non-empty AddTime marks the song with the added status text,
                            // otherwise with the not-added text.
                            if (!string.IsNullOrEmpty(dr["AddTime"].ToString()))
                            {
                                m.MusicStatus = "已添加";
                            }
                            else
                            {
                                m.MusicStatus = "未添加";
                            }
                            if (!string.IsNullOrEmpty(dr["DownTime"].ToString()))
                            {
                                m.ShowTime = Convert.ToDateTime(dr["DownTime"].ToString()).ToString("yyyy-MM-dd");
                            }

                            if (dt.Columns.Contains("Music_IsReplace"))
                            {
                                m.Music_IsReplace = ValidHelper.TryToBoolean(dr["Music_IsReplace"]);
                            }
                            StringBuilder sb = new StringBuilder();
                            // Trailing columns, starting at index 15 on page 1 and at 16 on later
                            // pages, each become one line holding the column name and the added
                            // text when the value is not 0 or the not-added text when it is 0; a
                            // non-numeric cell makes Convert.ToInt32 throw, giving a null result.
                            for (int i = pageIndex == 1 ? 15 : 16; i < dt.Columns.Count; i++)
                            {
                                sb.AppendLine(dt.Columns[i].ColumnName + "：" + (Convert.ToInt32(dr[i].ToString()) == 0 ? "未添加" : "已添加"));
                            }
                            m.ServerImport = sb.ToString();
                            list.Add(m);
                            no++;
                        }
                    }
                return list;
            }
            catch (Exception ex)
            {
                ClassLoger.Info("数据处理", ex.Message);
            }
            return null;
        }

        public bool GetCanAddMovie(string musicno, out string savepath)
        {
            // Returns true with savepath from Cloud_CanAdd when a row exists for the song.
            // Otherwise it stamps addtime on a Cloud_DownLoad row still lacking one and returns
            // false. Uses SqlParameter and T-SQL only.
            savepath = "";

            try
            {
                string _sql = @"select savepath from cloud_canadd where mid=@musicno";
                DataTable dt = DataBaseCommon.Int.Query(_sql, new SqlParameter("@musicno", musicno)).Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    savepath = ValidHelper.ToStr(dt.Rows[0][0]);
                    return true;
                }
                _sql = @"if(select COUNT(*) from Cloud_DownLoad where Music_Id=@musicno and AddTime is null)>0 begin
update Cloud_DownLoad set addtime=getdate() where music_id=@musicno
END ";
                DataBaseCommon.Int.ExecuteSql(_sql, new SqlParameter("@musicno", musicno));
                ClassLoger.DEBUG("CloudEngine", "AlwayDown:MoveMedia()", "未加歌，将加歌停止");
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudEngine", "AlwayDown:MoveMedia()", ex.Message);
            }
            return false;
        }

        public int GetDownFileNumber()
        {
            try
            {
                // Counts Cloud_DownFile rows whose downtime is still null; an unparseable result
                // or an exception gives 0.
                string _sql = @"select count(*) from Cloud_DownFile where downtime is null";
                return ValidHelper.TryToInt(DataBaseCommon.Int.GetSingle(_sql), 0);

            }
            catch (Exception ex)
            {

                ClassLoger.Error("MusicAccess", "GetDownFileNumber", ex.Message);
            }
            return 0;
        }

        public void AlwayDownLoad(int musicno, string savepath, int groupid)
        {
            try
            {
                // Appends one row stamped with the current local time; any exception is caught and
                // ignored, so callers cannot tell whether the row was written.
                string sql = "insert into Cloud_AlwayDownload (Music_No,Music_AddTime,Music_SavePath,Music_GroupID) values(@musicno,@addtime,@savepath,@groupid)";
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    SqlParameter[] p ={
                                          new SqlParameter("@musicno",musicno),
                                          new SqlParameter("@addtime",DateTime.Now),
                                          new SqlParameter("@savepath",savepath),
                                          new SqlParameter("@groupid",groupid)
                                      };
                    DataBaseCommon.Int.ExecuteSql(sql, p);
                }
                else
                {
                    MySqlParameter[] p = new MySqlParameter[]{
                                          new MySqlParameter("@musicno",musicno),
                                          new MySqlParameter("@addtime",DateTime.Now),
                                          new MySqlParameter("@savepath",savepath),
                                          new MySqlParameter("@groupid",groupid)
                                      };
                    DataBaseCommon.Int.ExecuteSql(sql, p);
                }

            }
            catch
            {
            }
        }

        public void ImportMediaTruncate(string tablename = "ImportMedias")
        {
            try
            {
                // Empties the named table, ImportMedias by default; tablename is placed straight
                // into the statement text, so it must be a plain table name.
                string sql = "truncate table " + tablename;
                DataBaseCommon.Int.ExecuteSql(sql);
            }
            catch
            {
            }
        }


        public List<MusicInfo> GetMusicDownLoad()
        {
            List<MusicInfo> list = new List<MusicInfo>();
            try
            {
                // Reads rows still in state 0 into MusicInfo objects; unparseable ids become -1,
                // and an exception returns the rows gathered up to that point.
                string sql = "select * from Cloud_Canadd where state=0";
                DataTable dt = DataBaseCommon.Int.Query(sql).Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        MusicInfo m = new MusicInfo();
                        m.groupid = ValidHelper.TryToInt(dr["groupid"], -1);
                        m.savepath = ValidHelper.ToStr(dr["savepath"]);
                        m.mid = ValidHelper.TryToInt(dr["mid"], -1);
                        m.no = ValidHelper.ToStr(dr["musicno"]);
                        m.isreplace = ValidHelper.TryToInt(dr["isreplace"], -1);
                        list.Add(m);
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudDataAccess", "GetMusicDownLoad", ex.Message);
            }
            return list;
        }

        public DataTable CanMoveTable()
        {
            // Returns at most 100 rows with state 0, written with TOP for SQL Server and rewritten
            // with LIMIT when dbtype is 2.
            string sql = "select  top 100 * from cloud_canmove where state=0 ";
            if (DataBaseCommon.Int.dbtype == 2)
            {
                sql = "select  * from cloud_canmove where state=0 limit 100";
            }

            return DataBaseCommon.Int.Query(sql).Tables[0];
        }

        public int AddMoveLog(int mid, string no, string ip)
        {
            // Writes one move log row with the current time; only MySqlParameter objects are built
            // here.
            string sql = "insert into Cloud_MoveLog (ip,mid,mno,time) values(@ip,@mid,@mno,@time)";
            MySqlParameter[] p ={
                                  new MySqlParameter("@ip",ip),
                                  new MySqlParameter("@mid",mid),
                                  new MySqlParameter("@mno",no),
                                  new MySqlParameter("@time",DateTime.Now)
                              };

            return DataBaseCommon.Int.ExecuteSql(sql, p);
        }

        public void ImportMoveMusic(int mid, string no, int groupid, string path)
        {
            // Calls cloud_sp_modifymediainfo for the group, number and path, then marks the
            // Cloud_CanMove row with State 1; the second step runs only if the first does not
            // throw, as nothing is caught.
            MySqlParameter[] p ={ 
                                 new MySqlParameter("@groupid",groupid),
                                 new MySqlParameter("@serialno",no),
                                 new MySqlParameter("@filepath",path),
                             };
            DataBaseCommon.Int.RunProcedure("cloud_sp_modifymediainfo", p);

            string sql = "Update Cloud_CanMove set State=1 where mid=@mediaId";
            MySqlParameter[] p1 ={
                                    new MySqlParameter("@mediaId",mid)
                                  };
            DataBaseCommon.Int.ExecuteSql(sql, p1);

        }

        public Music GetAddMusic(string no)
        {
            // Reads the stored Cloud_Music row back into a Music, mapping the short column names
            // written by AddMusicInfo (lname, sname1 to sname4, sid1 to sid4, 3d1, 3d2) onto the
            // model fields; null when no row exists.
            string sql = "select * from cloud_music where music_no=@no";
            DataTable dt = new DataTable();
            if (DataBaseCommon.Int.dbtype == 1)
            {
                dt = DataBaseCommon.Int.Query(sql, new SqlParameter("@no", no)).Tables[0];
            }
            else
            {
                dt = DataBaseCommon.Int.Query(sql, new MySqlParameter("@no", no)).Tables[0];
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                return new Music()
                {
                    Music_No = ValidHelper.TryToInt(dt.Rows[0]["music_no"], -1),
                    Music_Caption = ValidHelper.ToStr(dt.Rows[0]["Music_Caption"]),
                    Music_Language = ValidHelper.ToStr(dt.Rows[0]["lname"]),
                    Music_3d1 = ValidHelper.ToStr(dt.Rows[0]["3d1"]),
                    Music_3d2 = ValidHelper.ToStr(dt.Rows[0]["3d2"]),
                    Music_JianPin = ValidHelper.ToStr(dt.Rows[0]["Music_JianPin"]),
                    Music_PinYin = ValidHelper.ToStr(dt.Rows[0]["Music_PinYin"]),
                    Music_SingerName = ValidHelper.ToStr(dt.Rows[0]["sname1"]),
                    Music_SingerNameTwo = ValidHelper.ToStr(dt.Rows[0]["sname2"]),
                    Music_SingerNameThree = ValidHelper.ToStr(dt.Rows[0]["sname3"]),
                    Music_SingerNameFour = ValidHelper.ToStr(dt.Rows[0]["sname4"]),
                    Music_Volume = ValidHelper.TryToInt(dt.Rows[0]["Music_Volume"], -1),
                    Music_Stroke = ValidHelper.ToStr(dt.Rows[0]["Music_Stroke"]),
                    Music_Bihua = ValidHelper.TryToInt(dt.Rows[0]["Music_Bihua"], -1),
                    Music_ZTrack = ValidHelper.ToStr(dt.Rows[0]["Music_ZTrack"]),
                    Music_YTrack = ValidHelper.ToStr(dt.Rows[0]["Music_YTrack"]),
                    Music_IsNew = ValidHelper.TryToBoolean(dt.Rows[0]["Music_IsNew"]),
                    Music_LanguageType = ValidHelper.TryToInt(dt.Rows[0]["Music_LanguageType"], -1),
                    Music_VideoFormat = ValidHelper.ToStr(dt.Rows[0]["Music_VideoFormat"]),
                    Music_AudioFormat = ValidHelper.ToStr(dt.Rows[0]["Music_AudioFormat"]),
                    Music_VideoType = ValidHelper.TryToInt(dt.Rows[0]["Music_VideoType"], -1),
                    Music_Lyric = ValidHelper.ToStr(dt.Rows[0]["Music_Lyric"]),
                    Music_SingerID = ValidHelper.TryToInt(dt.Rows[0]["sid1"], -1),
                    Music_SingerTowID = ValidHelper.TryToInt(dt.Rows[0]["sid2"], -1),
                    Music_SingerThreeID = ValidHelper.TryToInt(dt.Rows[0]["sid3"], -1),
                    Music_SingerFourID = ValidHelper.TryToInt(dt.Rows[0]["sid4"], -1),
                    Music_LastVersionDate = ValidHelper.TryToDateTime(dt.Rows[0]["Music_LastVersionDate"]),
                    Music_LastVersion = ValidHelper.TryToDouble(dt.Rows[0]["Music_LastVersion"])
                };
            }
            return null;
        }

        public Singer GetAddSinger(int no)
        {
            // Reads a Cloud_Singer row; the name passes through MusicChanage.Int.GetStrChange
            // before it is returned, and null comes back when no row exists.
            string sql = "select * from cloud_singer where Singer_id=@id";
            DataTable dt = new DataTable();
            if (DataBaseCommon.Int.dbtype == 1)
            {
                dt = DataBaseCommon.Int.Query(sql, new SqlParameter("@id", no)).Tables[0];
            }
            else
            {
                dt = DataBaseCommon.Int.Query(sql, new MySqlParameter("@id", no)).Tables[0];
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                return new Singer()
                {
                    Singer_Id = ValidHelper.TryToInt(dt.Rows[0]["singer_id"], -1),
                    Singer_Head = ValidHelper.ToStr(dt.Rows[0]["singer_head"]),
                    Singer_CreateDate = ValidHelper.TryToDateTime(dt.Rows[0]["singer_createdate"]),
                    Singer_JianPin = ValidHelper.ToStr(dt.Rows[0]["singer_jianpin"]),
                    Singer_Name = MusicChanage.Int.GetStrChange(ValidHelper.ToStr(dt.Rows[0]["singer_name"])),
                    Singer_Name2 = ValidHelper.ToStr(dt.Rows[0]["singer_name2"]),
                    Singer_PinYin = ValidHelper.ToStr(dt.Rows[0]["singer_pinyin"]),
                    Singer_TypeName = ValidHelper.ToStr(dt.Rows[0]["singer_typename"])
                };
            }
            return null;
        }

        public int UpdateDownInfo(int mid, string no, string path)
        {
            // Sets savepath on the row matching both id and number; parameters are built only for
            // dbtype 1 or 2.
            string sql = "update Cloud_DownLoad set savepath=@path where music_Id=@mid and Music_No=@no";
            IDataParameter[] ps = null;
            if (DataBaseCommon.Int.dbtype == 1)
            {
                ps = new SqlParameter[]{
                                             new SqlParameter("@path",path),
                                             new SqlParameter("@no",no),
                                             new SqlParameter("@mid",mid)
                                         };
            }
            if (DataBaseCommon.Int.dbtype == 2)
            {
                ps = new MySqlParameter[]{
                                             new MySqlParameter("@path",path),
                                             new MySqlParameter("@no",no),
                                             new MySqlParameter("@mid",mid)
                                         };
            }
            return DataBaseCommon.Int.ExecuteSql(sql, ps);
        }

        public int ShowDownInfoState(string no)
        {
            // Returns 0 when no Cloud_DownLoad row exists, 1 when the row has no addtime yet, and
            // 2 once addtime is set.
            string sql = "select addtime from Cloud_DownLoad where music_id=@no ";
            IDataParameter[] ps = null;
            if (DataBaseCommon.Int.dbtype == 1)
            {
                ps = new SqlParameter[]
                                    {
                                        new SqlParameter("@no",no)
                                    };
            }
            if (DataBaseCommon.Int.dbtype == 2)
            {
                ps = new MySqlParameter[]
                                    {
                                        new MySqlParameter("@no",no)
                                    };
            }

            DataTable dt = DataBaseCommon.Int.Query(sql, ps).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                if (ValidHelper.IsNull(ValidHelper.ToStr(dt.Rows[0]["addtime"])))
                {
                    return 1;
                }
                return 2;
            }
            return 0;
        }


        /// <summary>
        /// 上传歌曲种子路径到云端
        /// </summary>
        /// <param name="SeedUrl"></param>
        /// <param name="md5"></param>
        /// <returns></returns>
        public string UpLoadSeed(string SeedUrl, string md5, int musicno, int Url_Type)
        {
            // Registers a seed URL and its md5 for a song with the P2P service, signed with an
            // empty key; returns the service's string result or an empty string on a code other
            // than 1.
            List<Parameter> plist = new List<Parameter>();
            plist.Add(new Parameter("op", "upp2pseed"));
            plist.Add(new Parameter("url", SeedUrl));
            plist.Add(new Parameter("md5", md5));
            plist.Add(new Parameter("no", musicno));
            plist.Add(new Parameter("urltype", Url_Type));
            string p = HttpUtils.Ins.ParamSign(plist, "");

            string url = EndPoint.P2PServicesAPI;
            string ret = HttpUtils.Ins.GET(url, p, 5000, null);

            JsonT<string> j = JsonHelper.DeserializeObject<JsonT<string>>(ret);
            if (j.code == 1)
            {
                return j.result;
            }
            return "";

        }

        /// <summary>
        /// 获取p2p主帧客户端
        /// </summary>
        /// <returns></returns>
        public string Getp2pClient()
        {
            string url = EndPoint.P2PServicesAPI;
            // The op is passed as a literal query string without signing; the result string comes
            // back on code 1, otherwise an empty string.
            string ret = HttpUtils.Ins.GET(url, "op=getp2pclient", 5000, null);
            JsonT<string> j = JsonHelper.DeserializeObject<JsonT<string>>(ret);
            if (j.code == 1)
            {
                return j.result;
            }
            return "";

        }

        /// <summary>
        /// 获取MLS客户端
        /// </summary>
        /// <returns></returns>
        public string GetMLSClient()
        {
            string url = EndPoint.P2PServicesAPI;
            // Same unsigned pattern as Getp2pClient with op getmlsshadowlist.
            string ret = HttpUtils.Ins.GET(url, "op=getmlsshadowlist", 5000, null);
            JsonT<string> j = JsonHelper.DeserializeObject<JsonT<string>>(ret);
            if (j.code == 1)
            {
                return j.result;
            }
            return "";
        }

        /// <summary>
        /// 获取MLS是否开启
        /// </summary>
        public bool ShowOpenMLS()
        {

            string url = EndPoint.P2PServicesAPI;
            string ret = HttpUtils.Ins.GET(url, "op=getopenmls", 5000, null);
            JsonT<string> j = JsonHelper.DeserializeObject<JsonT<string>>(ret);
            // True only on code 1 with a result that parses above zero, e.g. "1" gives true while
            // "0" or a non-number gives false.
            return j.code == 1 && ValidHelper.TryToInt(j.result, 0) > 0;
        }


        /// <summary>
        /// 获取昨日唱歌排行
        /// </summary>
        /// <returns></returns>
        public List<Dictionary<string, Object>> getsongrank()
        {
            try
            {
                string url = EndPoint.MusicAddress;
                // Unsigned request; the reply is parsed into a loosely typed object and read by
                // key.
                var ret = HttpUtils.Ins.GET(url, "op=songrank", 5000, null);
                var js = JsonHelper.DeserializeObject(ret);
                if (js != null && ValidHelper.TryToInt(js["code"], - 1) == 1)
                {
                    // The casts to object[] and to Dictionary throw if the JSON has a different
                    // shape, and the catch then returns null; empty dictionaries are skipped.
                    object[] objs = (object[])js["result"];
                    if (objs != null)
                    {
                        List<Dictionary<string, Object>> list = new List<Dictionary<string, Object>>();
                        foreach (Dictionary<string, Object> obj in objs)
                        {
                            if (obj != null && obj.Count > 0)
                            {
                                list.Add(obj);
                            }
                        }
                        return list;
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("Cloud.DataAccess.MusicAccess/getsongrank", ex);
            }
            return null;
        }

        /// <summary>
        /// 重置优质新歌权重
        /// </summary>
        public bool UpdateMusicInfo()
        {
            // Resets IsOftenNew and Count on every row; true when any row changed.
            string sql = @"update Cloud_MusicInfo set Music_IsOftenNew=0,Music_Count=0";
            return DataBaseCommon.Int.ExecuteSql(sql) > 0;
        }

        /// <summary>
        /// 更新部分优质新歌权重
        /// </summary>
        /// <param name="musicno"></param>
        /// <param name="count"></param>
        /// <param name="index"></param>
        /// <param name="oftencount"></param>
        /// <returns></returns>
        public bool UpdateMusicInfo(int musicno, int count, int index, int oftencount)
        {
            string sql = @"update Cloud_MusicInfo set Music_IsOftenNew=@often,Music_Count=@count where Music_No=@no";

            // A song is flagged as often-new when its index is at most oftencount, e.g. oftencount
            // 50 flags index 50 and leaves index 51 at 0; count is stored as Music_Count either
            // way.
            int i = 0;
            if (index <= oftencount)
                i = 1;
            IDataParameter[] ps = null;
            if (DataBaseCommon.Int.dbtype == 1)
            {
                ps = new SqlParameter[]
                {
                     new SqlParameter("@often",i),
                     new SqlParameter("@count",count),
                     new SqlParameter("@no",musicno)
                };
            }
            else
            {
                ps = new MySqlParameter[]
                {
                     new MySqlParameter("@often",i),
                     new MySqlParameter("@count",count),
                     new MySqlParameter("@no",musicno)
                };
            }

            return DataBaseCommon.Int.ExecuteSql(sql, ps) > 0;
        }

        /// <summary>
        /// 判断歌曲是否可以跟新
        /// </summary>
        /// <param name="musicno"></param>
        /// <returns></returns>
        public bool isupdateMusicInfo(int musicno)
        {
            // Exists is true when an active row with operation 0 is found for this number.
            string sql = @"select count(*) from  Cloud_MusicInfo where Music_No=@no and Music_State=1 and Music_Operation=0";

            IDataParameter[] ps = null;
            if (DataBaseCommon.Int.dbtype == 1)
            {
                ps = new SqlParameter[]
                {
                   new SqlParameter("@no",musicno)
                };
            }
            else
            {
                ps = new MySqlParameter[]
                {
                   new MySqlParameter("@no",musicno)
                };
            }

            return DataBaseCommon.Int.Exists(sql, ps);
        }

        /// <summary>
        /// 获取本地需要推送的歌曲数量
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public List<string> GetLoacPushMusic(int count)
        {
            List<string> list = new List<string>();
            // TOP is SQL Server syntax; MySQL takes LIMIT. count is formatted into the text, so it
            // must be a positive integer. The highest Music_count comes first.
            string sql = string.Format(@"select top {0} music_no from Cloud_Musicinfo where Music_Operation=0 and Music_count>0 order by Music_count desc", count);
            if (DataBaseCommon.Int.dbtype == 2)
            {
                sql = string.Format(@"select music_no from Cloud_Musicinfo where Music_Operation=0 and Music_count>0 order by Music_count desc limit {0}", count);
            }

            // The numbers are returned as text in query order, highest Music_count first.
            DataTable dt = DataBaseCommon.Int.Query(sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    list.Add(ValidHelper.ToStr(dr["music_no"]));
                }
            }
            return list;

        }

        /// <summary>
        /// 获取本地客户端推送歌曲数量
        /// </summary>
        /// <param name="dogname"></param>
        /// <param name="clentver"></param>
        /// <returns></returns>
        public int GetLocalPushMusicNumber(string dogname, string clentver)
        {
            List<Parameter> plist = new List<Parameter>();

            plist.Add(new Parameter("op", "getclientpushnumber"));
            plist.Add(new Parameter("dogname", dogname));
            plist.Add(new Parameter("clientver", clentver));

            string p = HttpUtils.Ins.ParamSign(plist, "");
            string ret = HttpUtils.Ins.GET(EndPoint.MusicAddress, p, 5000, null);
            JsonT<int> jt = JsonHelper.DeserializeObject<JsonT<int>>(ret);
            // A reply code of 0 gives 10; every other code returns the server's result, including
            // negative codes.
            return jt.code == 0 ? 10 : jt.result;

        }



    }
}
