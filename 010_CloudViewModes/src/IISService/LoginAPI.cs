using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.ShowModels.Json;
using Common.com;
using System.Data;
using Cloud.DataAccess;
using Cloud.ShowModels;
using Cloud.ShowModels.local;
using Cloud.FileTransmit.DownManage;

namespace Cloud.ViewModes.IISService
{
    public class LoginAPI
    {
        private static LoginAPI _ins;
        /// <summary>
        /// The single instance is created on the first read of Ins, and the private constructor
        /// stops other code from making more.
        /// </summary>
        public static LoginAPI Ins
        {
            get
            {
                if (_ins == null) _ins = new LoginAPI();
                return LoginAPI._ins;
            }
        }
        Cloud.DataAccess.MusicAccess maccess = new DataAccess.MusicAccess();
        private LoginAPI()
        {

        }
        /// <summary>
        /// 客户端登录，并获取Userkey用于api调用
        /// 登录时，注意客户端是不是本机器，如果不是本机环境调用公共的接口
        /// </summary>
        /// <param name="li_info"></param>
        public int Login_Client(LoginInfo li_info)
        {
            // This is the value returned when li_info is null, and it also replaces a maxspeed of
            // zero further down.
            int maxspeed = 2048;//0.25m
            try
            {
                if (li_info != null)
                {
                    //未成功登陆情况下，注意清除数据
                    if (li_info.storeid <= 0)
                    {
                        // A storeid of zero or less counts as a failed login: the shared session
                        // state is reset and 0 is returned instead of a speed.
                        Global.Instance.Clear();
                        UserValidateInfo.ValidInfo = new UserValidKey();
                        return 0;
                    }

                    Global.Instance.UserName = li_info.uname;
                    Global.Instance.UID = li_info.uid;
                    Global.Instance.StartTime = li_info.btime.ToLocalTime();
                    Global.Instance.EndTime = li_info.etime.ToLocalTime();
                    Global.Instance.MealTitile = li_info.meal;
                    Global.Instance.Wpayment = li_info.Wpayment;
                    Global.Instance.paymentError = li_info.paymentError;
                    if (li_info.mealtype != 0)
                    {
                        // For a mealtype other than 0, songs already queued in DownLoadManage
                        // count against the allowance. For example, dcount 10 with 4 queued leaves
                        // 6, and with 12 queued the result clamps to 0.
                        li_info.dcount -= DownLoadManage.Instance.DownList.Count; if (li_info.dcount < 0) li_info.dcount = 0;
                    }
                    Global.Instance.StoreId = li_info.storeid;
                    Global.Instance.DownCount = li_info.dcount;
                    Global.Instance.MealType = li_info.mealtype;
                    // Global.Instance.MaxSpeed keeps the server's figure (or 2048 when it sends
                    // 0). Only the returned value can be lowered by the local setting below.
                    maxspeed = li_info.maxspeed == 0 ? 2048 : li_info.maxspeed;
                    Global.Instance.MaxSpeed = maxspeed;

                    // A positive local DownSpeed under the server limit wins. For example, server
                    // 2048 and setting 1000 returns 1000, while a setting of 0 or 3000 leaves
                    // 2048.
                    if (ClientSettingHelper.Setting.DownSpeed > 0 && ClientSettingHelper.Setting.DownSpeed < maxspeed)
                    {
                        maxspeed = ClientSettingHelper.Setting.DownSpeed;//更改局域网下载下载速度
                    }
                    Global.Instance.Auth = 0;
                    // ValidInfo may still be null at this point, so it is created before its
                    // fields are filled from the login data.
                    if (UserValidateInfo.ValidInfo == null) UserValidateInfo.ValidInfo = new UserValidKey();
                    UserValidateInfo.ValidInfo.uid = Global.Instance.UID.ToString();
                    UserValidateInfo.ValidInfo.uname = Global.Instance.UserName;
                    UserValidateInfo.ValidInfo.validkey = li_info.validkey;
                    UserValidateInfo.ValidInfo.expire = li_info.expire.ToLocalTime();
                    UserValidateInfo.ValidInfo.storeid = li_info.storeid.ToStr();
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown. The method returns whatever maxspeed
                // held when it failed, which is 2048 if the failure came before the server value
                // was applied.
                ClassLoger.DEBUG("IISService", "ViewModes:LoaginAPI_" + ex.Message);
            }
            return maxspeed;
        }

        /// <summary>
        /// 客户端登录，并获取Userkey用于api调用,sotreid和unmae可以随便验证
        /// </summary>
        /// <param name="storeid"></param>
        /// <param name="uname"></param>
        public UserValidKey Hello(string storeid, string uname)
        {
            try
            {
                // storeid and uname go into the query string without URL encoding.
                string url = string.Format("http://127.0.0.1:21452/cloud/hello?storeid={0}&uname={1}", storeid, uname);
                string result = HttpUtils.Ins.GET(url, 5000);
                if (!ValidHelper.IsNull(result))
                {
                    // The reply body is DES-decrypted before it is read as JSON. An empty reply, a
                    // decrypt failure or a parse failure all end in null.
                    result = DESEncrypt.Ins.Decrypt(result);
                    return JsonHelper.DeserializeObject<UserValidKey>(result);
                }
            }
            catch
            {

            }
            return null;
        }
        /// <summary>
        /// 服务没起来的兼容方法，客户端直接调用，获取某设备曲库的信息
        /// </summary>
        /// <returns></returns>
        public UserValidKey SHello()
        {
            try
            {
                // This is the parameterless form of Hello, used when no login has happened yet. It
                // follows the same decrypt-then-deserialize path.
                ClassLoger.Info("CloudViewModel", "未登陆尝试Shello");


                string url = "http://127.0.0.1:21452/cloud/shello";
                string result = HttpUtils.Ins.GET(url, 5000);
                if (!ValidHelper.IsNull(result))
                {
                    result = DESEncrypt.Ins.Decrypt(result);
                    return JsonHelper.DeserializeObject<UserValidKey>(result);
                }
            }
            catch
            {

            }
            return null;
        }


        /// <summary>
        /// 客户端发送登录指令
        /// </summary>
        /// <param name="li"></param>
        /// <returns></returns>
        public Cloud.ShowModels.Json.JsonT<int> Login(Cloud.ShowModels.Json.LoginInfo li)
        {
            try
            {

                string requrl = "http://127.0.0.1:21452/cloud/login";
                // The request body is the LoginInfo as JSON, DES-encrypted. The reply is parsed
                // directly as JSON with no decryption step.
                string postjson = JsonHelper.SerializeObject(li);
                postjson = DESEncrypt.Ins.Encrypt(postjson); //加密
                return JsonHelper.DeserializeObject<Cloud.ShowModels.Json.JsonT<int>>(HttpUtils.Ins.POST(requrl, postjson, 10000));
            }
            catch
            {
            }
            return null;
        }


        /// <summary>
        /// 用户状态
        /// </summary>
        /// <returns></returns>
        public Cloud.ShowModels.Json.LoginInfo UserStatus()
        {
            try
            {

                string url = string.Format("http://127.0.0.1:21452/cloud/userstatus");
#pragma warning disable 612
                string result = HttpUtils.Ins.GET(url, 5000);
#pragma warning restore 612
                if (!ValidHelper.IsNull(result))
                {
                    // The reply is decrypted like Hello's, and null stands for an empty reply or
                    // any failure.
                    result = DESEncrypt.Ins.Decrypt(result);
                    return JsonHelper.DeserializeObject<LoginInfo>(result);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// 歌曲磁盘修复
        /// </summary>
        /// <returns></returns>
        public Cloud.ShowModels.Json.JsonT<int> recoverymedia()
        {
            try
            {
                string url = "http://127.0.0.1:21452/cloud/recovery";
                // The reply is parsed as plain JSON. A transport or parse error gives null.
                return JsonHelper.DeserializeObject<Cloud.ShowModels.Json.JsonT<int>>(HttpUtils.Ins.GET(url, 5000));
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// 客户端与服务端的消息推送
        /// </summary>
        /// <param name="msgid"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public Cloud.ShowModels.Json.JsonT<int> sendmsg(string msgid, string data)
        {
            try
            {


                // Only data is URL-encoded; msgid is inserted as given.
                string url = string.Format("http://127.0.0.1:21452/cloud/sendmsg?msgid={0}&data={1}", msgid, HttpUtils.Ins.UrlEncode(data));
                return JsonHelper.DeserializeObject<Cloud.ShowModels.Json.JsonT<int>>(HttpUtils.Ins.GET(url, 5000));
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// 警告信息发送，因为信息比较大new
        /// </summary>
        /// <param name="waringmsg"></param>
        /// <returns></returns>
        public Cloud.ShowModels.Json.JsonT<int> sendmsgnew(string waringmsg)
        {
            try
            {
                // The warning text travels in the query string, URL-encoded.
                string url = string.Format("http://127.0.0.1:21452/cloud/sendmsgnew?waringmsg={0}", HttpUtils.Ins.UrlEncode(waringmsg));

                return JsonHelper.DeserializeObject<Cloud.ShowModels.Json.JsonT<int>>(HttpUtils.Ins.GET(url, 5000));
            }
            catch
            {
            }
            return null;
        }


        /// <summary>
        /// 更改客户端路径获取所有的fileserver
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, List<FileServer>> getfileservers()
        {
            // This dictionary is always returned, so callers get an empty one when the request
            // fails or the code is not 1.
            Dictionary<int, List<FileServer>> d_con = new Dictionary<int, List<FileServer>>();
            try
            {
                string url = string.Format("http://127.0.0.1:21452/cloud/getfileservers");
                JsonResult<FileServer> jt_t = JsonHelper.DeserializeObject<JsonResult<FileServer>>(HttpUtils.Ins.GET(url, 5000));
                // A null reply makes this line throw. The exception is logged by the catch below,
                // and the dictionary stays empty.
                if (jt_t.code == 1 && jt_t.result != null && jt_t.result.matches != null)
                {
                    foreach (FileServer _fs in jt_t.result.matches)
                    {
                        // Servers are grouped by groupid in reply order. For example, servers a
                        // and b in group 1 and c in group 2 give {1:[a,b], 2:[c]}.
                        if (!d_con.Keys.Contains(_fs.groupid) || d_con[_fs.groupid] == null)
                        {
                            d_con[_fs.groupid] = new List<FileServer>();
                        }
                        d_con[_fs.groupid].Add(_fs);
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("IISServices", "LoginAPI:getfileservers()" + ex.Message);
            }
            return d_con;
        }
        /// <summary>
        /// 客户端主组位置
        /// </summary>
        /// <returns></returns>
        public int getmaingroup()
        {
            try
            {
                string url = "http://127.0.0.1:21452/cloud/getmaingroup";
                // The result is used only when the reply carries code 1; any other reply or error
                // yields 0.
                JsonT<int> jt_t = JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.GET(url, 5000));
                if (jt_t != null && jt_t.code == 1)
                {
                    return jt_t.result;
                }
            }
            catch
            {
            }
            return 0;
        }
        /// <summary>
        /// 客户端调用判断是否调取服务端替换文件
        /// </summary>
        /// <returns></returns>
        public int cloudiiserveruse()
        {
            try
            {
                string url = "http://127.0.0.1:21452/cloud/clouduse";
                // A reply with code 1 returns its result. Any exception returns 0. A reply that
                // parses but lacks code 1, or parses to null, falls through to 1.
                JsonT<int> jt_t = JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.GET(url, 5000));
                if (jt_t != null && jt_t.code == 1)
                {
                    return jt_t.result;
                }
            }
            catch (System.Net.WebException ex)
            {
                ClassLoger.Error("CloudEngine", "IISServer服务可能暂时不可用", ex.Message);
                return 0;
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudEngine", "IISServer服务可能暂时不可用", ex.Message);
                return 0;
            }
            return 1;
        }
        /// <summary>
        /// 啃几次服务器，判断一下CloudUpdate是否启动
        /// </summary>
        /// <returns></returns>
        public int CloudClientstate()
        {
            try
            {
                // This asks loopback port 21453, not 21452. The result rules match
                // cloudiiserveruse: code 1 gives the result, an error gives 0, and anything else
                // gives 1.
                string url = "http://127.0.0.1:21453/cloud/CloudClientState";
                JsonT<int> jt_t = JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.GET(url, 5000));
                if (jt_t != null && jt_t.code == 1)
                {
                    return jt_t.result;
                }
            }
            catch (System.Net.WebException ex)
            {

                ClassLoger.Error("CloudEngine", "CloudClinet暂时不可用", ex.Message);
                return 0;
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudEngine", "CloudClinet暂时不可用", ex.Message);
                return 0;
            }
            return 1;
        }
        /// <summary>
        /// 推送最后一首空记录
        /// </summary>
        public void CloudPushMusicRecord()
        {
            try
            {
                string url = "http://127.0.0.1:21452/cloud/pushmusicrecord";
                // The reply is parsed but not used. The info log below is written only when the
                // GET and the parse did not throw.
                JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.GET(url, 5000));
                ClassLoger.Info("CloudSetApp", "执行推送空记录功能");
            }
            catch (System.Net.WebException ex)
            {
                ClassLoger.Error("CloudSetApp", "IISServer服务可能暂时不可用", ex.Message);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudSetApp", "IISServer服务可能暂时不可用", ex.Message);
            }


        }
        /// <summary>
        /// 各种保存完毕后让内核更新客户端设置
        /// </summary>
        public void updateappsetting()
        {
            try
            {
                string url = "http://127.0.0.1:21452/cloud/updateappseting";
                // The reply is read and discarded; a failure is silently ignored.
                JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.GET(url, 5000));
            }
            catch
            {
            }

        }
        /// <summary>
        /// 下载指定歌曲
        /// </summary>
        /// <param name="mediano"></param>
        /// <param name="Optype"></param>
        /// <param name="MovieType"></param>
        /// <param name="FileType"></param>
        public void getenginedownmusic(int mediano, int Optype, int MovieType, string FileType)
        {
            try
            {
                // Commands to the HostIp machine on port 21453 follow this pattern: send the
                // request, read the reply, ignore the result, and swallow any error. FileType is
                // not URL-encoded.
                string url = string.Format("http://{0}:21453/cloud/enginedown?no={1}&Optype={2}&MovieType={3}&FileType={4}", ClientSettingHelper.Setting.HostIp, mediano, Optype, MovieType, FileType);
                JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.GET(url, 5000));
            }
            catch
            {
            }
        }
        /// <summary>
        /// 下载速度获取
        /// </summary>
        /// <param name="CurrentStatus"></param>
        public void donwCurrentStatus(double CurrentStatus)
        {
            try
            {
                // CurrentStatus is turned into text by string.Format with the thread's current
                // culture.
                string url = string.Format("http://{0}:21453/cloud/donwCurrentStatus?CurrentStatus={1}", ClientSettingHelper.Setting.HostIp, CurrentStatus);
                JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.GET(url, 5000));
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// 推送当前的队列歌曲信息
        /// </summary>
        /// <param name="liststr"></param>
        public void MusicDownList(string liststr)
        {
            try
            {
                string url = string.Format("http://{0}:21453/cloud/MusicDownList", ClientSettingHelper.Setting.HostIp);
                // The list is sent as the POST body, encoded with Encoding.Default rather than
                // UTF-8.
                byte[] _byte = System.Text.Encoding.Default.GetBytes(liststr);
                JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.POST(url, _byte, 5000));
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// 保存当前歌曲的下载状态
        /// </summary>
        /// <param name="key"></param>
        /// <param name="MusicNo"></param>
        /// <param name="OpType"></param>
        /// <param name="savetype"></param>
        public void MusicDownSaveInfo(string key, string MusicNo, int OpType, int savetype)
        {
            try
            {
                // key and MusicNo are inserted into the query unescaped.
                string url = string.Format("http://{0}:21453/cloud/DownSaveInfo?key={1}&MusicNo={2}&OpType={3}&savetype={4}", ClientSettingHelper.Setting.HostIp, key, MusicNo, OpType, savetype);
                JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.GET(url, 5000));
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// 内核歌曲删除
        /// </summary>
        /// <param name="MusicNo"></param>
        public void EngineCommonDelete(int MusicNo)
        {
            try
            {
                string url = string.Format("http://{0}:21453/cloud/CommonDelete?MusicNo={1}", ClientSettingHelper.Setting.HostIp, MusicNo);
                JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.GET(url, 5000));
            }
            catch (Exception)
            {

            }
        }



        /// <summary>
        /// 推送人气自动下最多的50曲
        /// </summary>
        public void CommonDeleteAlway()
        {
            try
            {
                string url = string.Format("http://{0}:21453/cloud/CommonDeleteAlway", ClientSettingHelper.Setting.HostIp);
                JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.GET(url, 5000));
            }
            catch (Exception)
            {

            }
        }
        public void PushEngineStatus(int BeginDown)
        {
            try
            {
                string url = string.Format("http://{0}:21453/cloud/PushEngineStatus?BeginDown={1}", ClientSettingHelper.Setting.HostIp, BeginDown);
                JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.GET(url, 5000));
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// 送引擎发起的登陆
        /// </summary>
        public void EngineLogin()
        {
            try
            {

                // The engine login is signalled on the loopback service, not on HostIp.
                string url = "http://127.0.0.1:21452/cloud/enginelogin";

                JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.GET(url, 5000));
            }
            catch (Exception)
            {
            }
        }

        public void SendTCP(string TcpStr)
        {

            // IPAddress.Parse runs before the try, so a HostIp that is not an IP literal throws to
            // the caller. Socket failures after this point are logged instead.
            System.Net.IPEndPoint point = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(ClientSettingHelper.Setting.HostIp), 21454);
            System.Net.Sockets.Socket clientCommon = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork,
                System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            try
            {
                clientCommon.Connect(point);
                // The text goes out as UTF-8 in a single Send, with no length prefix or
                // terminator. The socket is closed and disposed on both the success and the
                // failure path.
                byte[] sendbytes = System.Text.Encoding.UTF8.GetBytes(TcpStr);
                clientCommon.Send(sendbytes, 0, sendbytes.Length, System.Net.Sockets.SocketFlags.None);
                clientCommon.Close(); clientCommon.Dispose();
            }
            catch (Exception ex)
            {
                clientCommon.Close(); clientCommon.Dispose();
                ClassLoger.Error("CloudClient", "SettingViewModel:Save" + ex.Message);
            }

        }
        #region 更改客户端自动推送空记录问题
        /// <summary>
        /// 获取最大的记录信息
        /// </summary>
        /// <returns></returns>
        public Cloud.ShowModels.local.PushRecord getincerdown()
        {
            try
            {
                string url = "http://127.0.0.1:21452/cloud/getincerdown";

                JsonT<Cloud.ShowModels.local.PushRecord> jt_t = JsonHelper.DeserializeObject<JsonT<Cloud.ShowModels.local.PushRecord>>(HttpUtils.Ins.GET(url, 5000));
                // The PushRecord is returned only for code 1; otherwise, or on any error, the
                // result is null.
                if (jt_t != null && jt_t.code == 1)
                {
                    return jt_t.result;
                }
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// 合并头尾10条记录插入到缓存
        /// </summary>
        /// <param name="incer"></param>
        /// <returns></returns>
        public int saveincerdown(List<string> incer)
        {
            try
            {
                // A null or empty list returns 0 without any request being sent.
                if (incer != null && incer.Count > 0)
                {
                    string url = "http://127.0.0.1:21452/cloud/saveincerdown";
                    string postjson = JsonHelper.SerializeObject(incer);
                    // The list is sent as DES-encrypted JSON, and 1 is returned only when the
                    // reply has code 1.
                    postjson = DESEncrypt.Ins.Encrypt(postjson); //加密
                    JsonT<int> jt_t = JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.POST(url, postjson, 10000));
                    if (jt_t != null && jt_t.code == 1)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            catch
            {

            }
            return 0;
        }


        #endregion
        public void UploadLogAdd(string error, string keys, int type = 1)
        {
            try
            {
                // error and keys are placed in the query without encoding, and the reply is
                // ignored.
                string url = string.Format("http://127.0.0.1:21452/cloud/downlog?downcon={0}&keys={1}&type={2}", error, keys, type);
                HttpUtils.Ins.GET(url, 5000);
            }
            catch
            {

            }
        }
        public void EngineLeft()
        {
            try
            {
                string url = "http://127.0.0.1:21452/cloud/engineleft";
                HttpUtils.Ins.GET(url, 5000);
            }
            catch
            { }
        }
        public p2pShareSetting Getp2pShareSetting()
        {
            try
            {
                string url = "http://127.0.0.1:21452/cloud/getp2psharesetting";

                // The setting comes as a JSON string inside the result field, so it is
                // deserialized a second time.
                JsonT<string> jt_t = JsonHelper.DeserializeObject<JsonT<string>>(HttpUtils.Ins.GET(url, 5000));
                if (jt_t.code == 1)
                {
                    return JsonHelper.DeserializeObject<p2pShareSetting>(jt_t.result);
                }
            }
            catch
            { }
            // This default (20 connections, download 500, upload 300) is returned when the reply
            // code is not 1 or anything throws.
            return new p2pShareSetting() { connectNum = 20, downspeed = 500, uploadspeed = 300 };
        }
        public void DelDownClent()
        {
            try
            {
                string url = "http://127.0.0.1:21452/cloud/deldownclient";
                HttpUtils.Ins.GET(url, 5000);
            }
            catch
            {

            }
        }
        public bool GetOpenMarkMLS()
        {
            try
            {

                string url = "http://127.0.0.1:21452/cloud/getopenmarkmls";
                JsonT<int> jt_t = JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.GET(url, 5000));
                // True only when the result is positive. A null reply throws, and the catch turns
                // that into false.
                return jt_t.result > 0;
            }
            catch
            { }
            return false;
        }
    }
}
