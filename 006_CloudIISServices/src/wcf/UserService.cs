/*
 * Implements the contract hosted by WcfService; each public method is one endpoint that reads or
 * changes state held by singletons such as KtvManage, ServerDiskCheck and SettingCheck. Methods
 * with a try block set code 1 and an "OK" message when the work succeeds. When it throws, they put
 * the exception message in msg, leaving code as created or setting it to 0. JSON payloads are
 * DES-encrypted both ways. hello, shello and userstatus return encrypted text in a UTF-8 stream,
 * while login and saveincerdown decrypt the request body before deserializing it.
 */
using System;
using Cloud.ViewModes;
using Cloud.ShowModels;
using Common.com;
using Cloud.DataAccess;
using System.IO;
using System.Text;
using Cloud.ShowModels.Json;
using Cloud.IISServices.op;
using Cloud.ShowModels.local;
using System.Collections.Generic;
namespace Cloud.IISServices.wcf
{
    public class UserService : IContract
    {
        #region -- 用户登录 --

        /// <summary>
        /// Returns the encrypted validation info only when storeid converts to the configured
        /// StoreId and that id is positive; otherwise the stream is empty.
        /// </summary>
        public Stream hello(string storeid, string uname)
        {
            string data = "";
            if (ValidHelper.TryToInt(storeid, -1) == Global.Instance.StoreId && Global.Instance.StoreId > 0)
            {
                UserValidKey valid = new UserValidKey();
                valid = UserValidateInfo.ValidInfo;
                if (valid != null)
                {
                    //序列化 并用 des加密 
                    data = DESEncrypt.Ins.Encrypt(JsonHelper.SerializeObject(valid));
                }
            }
            // An empty string yields an empty stream, not null, so callers can always read the
            // body.
            return new MemoryStream(Encoding.UTF8.GetBytes(data));
        }
        /// <summary>
        /// Runs a login attempt before reading the validation info, so the reply reflects the state
        /// after that attempt. The status it reports is not used.
        /// </summary>
        public Stream shello()
        {
            try
            {
                string data = "";
                int status = 0;
                UserValidKey valid = new UserValidKey();
                KtvManage.Ins.TryLogin(out status);
                valid = UserValidateInfo.ValidInfo;
                if (valid != null)
                {
                    //序列化 并用 des加密 
                    data = DESEncrypt.Ins.Encrypt(JsonHelper.SerializeObject(valid));
                }
                return new MemoryStream(Encoding.UTF8.GetBytes(data));
            }
            catch { }
            // Unlike hello, any failure here returns a null stream.
            return null;
        }
        /// <summary>
        /// The body must be DES-encrypted JSON of LoginInfo. The reader and stream are closed once
        /// read, and any decrypt, parse or login error ends up in msg with code unset.
        /// </summary>
        public JsonT<int> login(Stream s)
        {
            JsonT<int> status = new JsonT<int>();
            try
            {
                StreamReader sr = new StreamReader(s, Encoding.UTF8);
                string data = DESEncrypt.Ins.Decrypt(sr.ReadToEnd());
                sr.Close();
                s.Close();
                LoginInfo login = JsonHelper.DeserializeObject<LoginInfo>(data);
                KtvManage.Ins.login(login);
                status.code = 1;
                status.msg = "OK";
            }
            catch (Exception ex)
            {
                status.msg = ex.Message;
            }
            return status;
        }
        #endregion
        #region -- 媒体恢复 --
        public JsonT<int> recoverymedia()
        {
            JsonT<int> status = new JsonT<int>();
            try
            {
                // Reports OK once RestWork returns; an exception from it is returned in msg.
                CloudRecovery.Ins.RestWork();
                status.code = 1;
                status.msg = "OK";
            }
            catch (Exception ex)
            {
                status.msg = ex.Message;
            }
            return status;
        }
        #endregion
        #region -- 报警提示 --
        public JsonT<int> sendmsg(string msgid, string data)
        {
            JsonT<int> status = new JsonT<int>();
            try
            {
                // Forwards the alarm id and payload; OK only means the call did not throw.
                SendMusicCount.Ins.SendMsgInfo(msgid,data);
                status.code = 1;
                status.msg = "OK";
            }
            catch (Exception ex)
            {
                status.msg = ex.Message;
            }
            return status;
        }
        #endregion
        #region -- 报警提示 --
        public JsonT<int> sendmsgnew(string waringmsg)
        {
            JsonT<int> status = new JsonT<int>();
            try
            {
                // Variant taking a single message string.
                SendMusicCount.Ins.SendMsgInfoNew(waringmsg);
                status.code = 1;
                status.msg = "OK";
            }
            catch (Exception ex)
            {
                status.msg = ex.Message;
            }
            return status;
        }
        #endregion
        #region -- 获取 资源库服务器列表,以及每台服务器磁盘 --
        /// <summary>
        /// Flattens the per-key server lists into a single matches list. When FileServers is null,
        /// code is still 1 and result stays unset.
        /// </summary>
        public JsonResult<FileServer> getfileservers()
        {
            JsonResult<FileServer> jr = new JsonResult<FileServer>();
            try
            {
                jr.code = 1;
                jr.msg = "OK";
                if (ServerDiskCheck.Ins.FileServers != null)
                {
                    jr.result = new JsonList<FileServer>();
                    jr.result.matches = new List<FileServer>();
                    foreach (int key in ServerDiskCheck.Ins.FileServers.Keys)
                    {
                        // Servers are appended in the dictionary's key enumeration order.
                        jr.result.matches.AddRange(ServerDiskCheck.Ins.FileServers[key]);
                    }
                }
            }
            catch (Exception ex)
            {
                jr.msg = ex.Message;
            }
            return jr;
        }
        public JsonT<int> getmaingroup()
        {
            JsonT<int> jt = new JsonT<int>();
            try
            {
                jt.result = ServerDiskCheck.Ins.Main_GroupId;
                jt.code = 1;
                jt.msg = "OK";
            }
            catch (Exception ex)
            {
                jt.msg = ex.Message;
            }
            return jt;
        }
        #endregion
        #region -- 用户状态 --
        /// <summary>
        /// No try block, so a serialization or encryption error reaches the WCF caller. When nobody
        /// is logged in, the stream is empty.
        /// </summary>
        public Stream userstatus()
        {
            string data = "";
            if (KtvManage.Ins.Login != null)
            {
                data = DESEncrypt.Ins.Encrypt(JsonHelper.SerializeObject(KtvManage.Ins.Login));
            }
            return new MemoryStream(Encoding.UTF8.GetBytes(data));
        }
        #endregion
        #region -- 更新本地设置 --
        public JsonT<int> updateappseting()
        {
            JsonT<int> jt = new JsonT<int>();
            try
            {
                // Passing true makes ReadSetting reread the settings.
                SettingCheck.Ins.ReadSetting(true);
                jt.code = 1;
                jt.msg = "OK";
            }
            catch (Exception ex)
            {
                jt.msg = ex.Message;
            }
            return jt;
        }
        #endregion
        #region -- 开启本地调试 --

        public JsonT<int> debug(int debug = 0)
        {
            JsonT<int> jt = new JsonT<int>();
            try
            {
                // Sets the logger level directly from the caller's value, which defaults to 0.
                ClassLoger.LogLevel = debug;
                jt.code = 1;
                jt.msg = "OK";
            }
            catch (Exception ex)
            {
                jt.msg = ex.Message;
            }
            return jt;
        }
        #endregion
        #region -- 服务端响应 --

        /// <summary>
        /// Liveness probe: it always answers code 1 and result 1.
        /// </summary>
        public JsonT<int> clouduse()
        {
            JsonT<int> jt = new JsonT<int>();
            try
            {
                jt.code = 1;
                jt.msg = "OK";
                jt.result =1 ;
            }
            catch (Exception ex)
            {
                jt.code = 0;
                jt.msg = ex.Message;
            }
            return jt;
        }
        #endregion
        #region -- 推送音乐记录 --
        public JsonT<int> pushmusicrecord()
        {
            JsonT<int> jt = new JsonT<int>();
            try
            {
                jt.code = 1;
                jt.msg = "OK";
                jt.result = 1;
                // Only sets the flag; the pushing itself happens wherever PushAirSong reads it.
                PushAirSong.Ins.IsPushMusicRecord = true;//开启推送音乐记录
            }
            catch (Exception ex)
            {
                jt.code = 0;
                jt.msg = ex.Message;
            }
            return jt;
        }
        #endregion
        #region -- 链接引擎 -- 
        public JsonT<int> enginelogin()
        {
            JsonT<int> jt = new JsonT<int>();
            try
            {
                jt.code = 1;
                jt.msg = "OK";
                jt.result = 1;
                // Marks the engine as connected.
                KtvManage.Ins.EngineLogin = true;
            }
            catch (Exception ex)
            {
                jt.code = 0;
                jt.msg = ex.Message;
            }
            return jt;
        }
        #endregion
        #region -- 设置定时下载开关 --
        public JsonT<PushRecord> getincerdown()
        {
            JsonT<PushRecord> jt = new JsonT<PushRecord>();
            try
            {
                jt.code = 1;
                jt.msg = "OK";
                // Returns the shared pushrecord object itself, so setting allowdown on the next
                // line also changes the stored record. A null record throws and is returned as
                // code 0.
                jt.result = KtvManage.Ins.pushrecord;
                jt.result.allowdown = Cloud.IISServices.op.KtvManage.Ins.strorinfo.IsAllowTimingDownData > 0;
            }
            catch (Exception ex)
            {
                jt.code = 0;
                jt.msg = ex.Message;
            }
            return jt;
        }
        #endregion
        #region -- 保存ids --
        /// <summary>
        /// No try block: decrypt or parse errors reach the caller. A null or empty list leaves the
        /// stored ids unchanged but still answers OK.
        /// </summary>
        public JsonT<int> saveincerdown(Stream s) 
        {
            StreamReader sr = new StreamReader(s, Encoding.UTF8);
            string data = DESEncrypt.Ins.Decrypt(sr.ReadToEnd());
            sr.Close();
            s.Close();
            List<string> ids = JsonHelper.DeserializeObject<List<string>>(data);
            if (ids != null && ids.Count > 0) 
            {
                KtvManage.Ins.pushrecord.incer_down = ids;
                // Replaced ids are saved through savepushtime.
                KtvManage.Ins.savepushtime();
            }
            return new JsonT<int>() { code = 1, msg = "OK" };
        }
        #endregion
        #region -- 机顶盒下载 --
        public JsonT<string> downlog(string downcon, string keys, int type) 
        {
            JsonT<string> back = new JsonT<string>();
            // Forwards the set-top box download error; the reply is always code 1.
            UploadLog.Int.CloudError(downcon, keys, type);
            back.code = 1;
            back.msg = "ok";
            return back;
        }
        
        #endregion
        #region -- 记录引擎启动时间 --
        public JsonT<int> engineleft()
        {
            JsonT<int> back = new JsonT<int>();
            // Stores the current Unix time as the engine start time and logs it.
            IIS.Ins.lefetime = Common.com.Utils.GetUnixTime();
            ClassLoger.Info("CloudIISServer", "Engine进程启动,启动时间" + IIS.Ins.lefetime);
            back.code = 1;
            back.msg = "ok";
            return back;
        }
        #endregion
        #region -- 分享设置 --
        public JsonT<string> getp2psharesetting()
        {
            JsonT<string> back = new JsonT<string>();
            back.code = 1;
            back.msg = "ok";
            // The p2p settings are serialized to a JSON string, which is then sent inside the JSON
            // reply, so clients must decode twice.
            back.result = JsonHelper.SerializeObject(p2pShare.Int._p2psetting);
            return back;
        }
        public JsonT<int> deldownclient()
        {
            JsonT<int> back = new JsonT<int>();
            back.code = 1;
            back.msg = "ok";
            back.result = 1;
            // code and result are set before the call, but an exception here propagates instead of
            // being returned.
            p2pShare.Int.DelDownClient();
            return back;
        }
        #endregion
        #region -- 本地美推开关,本组开发 -- 
        public JsonT<int> getopenmarkmls()
        {
            // result is 1 when the MLS function is on and 0 otherwise.
            return new JsonT<int>() { code = 1, msg = "ok", result = MLSManage.Int.IsFunMLS() ? 1 : 0 };
        }
        #endregion
    }
}
