/*
 * Wraps the cloud HTTP API for password and token login, logout, handshake, captcha image
 * download, and settings and song-library queries. Most calls build a list of Parameter values and
 * pass it with AuthApp.AppKey to HttpUtils.Ins.ParamSign. The resulting string goes by GET to
 * EndPoint.OpenAddress, and the JSON reply is deserialized. LoginOut and SayHello share the static
 * UserValidateInfo.ValidInfo: both send only when it holds a positive uid and a non-empty
 * validkey. SayHello replaces it with the server's key on success, and LoginOut resets it on every
 * path. SupportDownMp3 builds on settings, while getstbtypes and getdownspeed call
 * EndPoint.ktv_90API with an unsigned URL.
 */
namespace Cloud.DataAccess
{
    using Cloud.Foundations;
    using Cloud.ShowModels;
    using Cloud.ShowModels.Json;
    using Common.com;
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    /// <summary>
    /// 外部访问方式，用hTTP接口
    /// </summary>
    public class OpenAccess
    {
        /// <summary>
        /// 用户登录
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="res_code">返回结果码</param>
        /// <param name="res_msg">返回结果消息</param>
        /// <returns></returns>
        public LoginInfo UserLogin(string userName, string password, string softdog, string Ip, string version, int type, string codekey, string coderes, out  int res_code, out string res_msg)
        {
            // The outputs start as 0 and empty, and that is what the caller sees when the reply is
            // empty.
            res_code = 0;
            res_msg = "";
            //返回加密数据
            password = DESEncrypt.Encrypt(password);
            List<Parameter> parama = new List<Parameter>()
            { 
                new Parameter("appid",AuthApp.AppID),
                new Parameter("op","userlogin"),
                new Parameter("username",userName),
                new Parameter("password",password),
                new Parameter("dogname",softdog),
                new Parameter("appver",version),
                new Parameter("utime",Utils.GetUnixTime()),
                new Parameter("codekey",codekey),
                new Parameter("coderes",coderes),
            };
            // ParamSign turns the parameter list and AppKey into the query string that GET sends,
            // with a 5000 ms timeout.
            string purl = EndPoint.OpenAddress;
            string postDataStr = HttpUtils.Ins.ParamSign(parama, AuthApp.AppKey);
            string back = HttpUtils.Ins.GET(purl, postDataStr, 5000, null);
            if (string.IsNullOrEmpty(back))
            {
                return null;
            }
            else
            {
                // Once a reply arrives, the server's code and msg are copied to the outputs, even
                // when no LoginInfo is returned.
                var result = JsonHelper.DeserializeObject<JsonResult<LoginInfo>>(back);
                res_code = result.code;
                res_msg = result.msg;
                // Only code 2 counts as a successful login here, and then only the first entry of
                // result.matches is returned. Any other code, or an empty matches list, falls
                // through to null.
                if (result.code == 2)
                {
                    if (result.result != null && result.result.matches != null && result.result.matches.Count > 0)
                    {
                        return result.result.matches[0];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 退出
        /// </summary>
        public bool LoginOut(string appver, int storeid)
        {
            // isok stays false unless the server answers with code 1. Any exception is swallowed,
            // including a uid that Convert.ToInt32 cannot parse.
            bool isok = false;
            try
            {
                // The request needs a stored key with a uid that parses to a number above 0 and a
                // non-empty validkey; otherwise nothing is sent.
                if (UserValidateInfo.ValidInfo != null && Convert.ToInt32(UserValidateInfo.ValidInfo.uid) > 0
                    && !string.IsNullOrEmpty(UserValidateInfo.ValidInfo.validkey))
                {

                    List<Parameter> parama = new List<Parameter>()
                    { 
                        new Parameter("appid",AuthApp.AppID),
                        new Parameter("op","logout"),
                        new Parameter("dogname",Utils.DogName),
                        new Parameter("storeid",storeid),
                        new Parameter("appver",appver),
                        new Parameter("userid",UserValidateInfo.ValidInfo.uid),
                        new Parameter("utime",Utils.GetUnixTime()),
                        new Parameter("username",UserValidateInfo.ValidInfo.uname),
                        new Parameter("validkey",UserValidateInfo.ValidInfo.validkey),
                    };
                    string purl = EndPoint.OpenAddress;
                    string postDataStr = HttpUtils.Ins.ParamSign(parama, AuthApp.AppKey);
                    string back = HttpUtils.Ins.GET(purl, postDataStr, 5000, null);
                    if (string.IsNullOrEmpty(back))
                    {
                        isok = false;
                    }
                    else
                    {
                        var result = JsonHelper.DeserializeObject<JsonResult<UserValidKey>>(back);
                        if (result.code == 1)
                        {
                            isok = true;
                        }
                    }
                }
            }
            catch
            {
            }
            // The stored key is replaced with a new, empty UserValidKey after success, failure or
            // exception alike, so the old validkey is not reused by later calls.
            UserValidateInfo.ValidInfo = new UserValidKey();
            return isok;
        }

        /// <summary>
        /// 握手
        /// </summary>
        /// <returns></returns>
        public bool SayHello(string appver, int storeid)
        {
            bool isok = false;
            try
            {
                // Same precondition as LoginOut: without a positive uid and a validkey, the method
                // returns false without a request.
                if (UserValidateInfo.ValidInfo != null && Convert.ToInt32(UserValidateInfo.ValidInfo.uid) > 0
                    && !string.IsNullOrEmpty(UserValidateInfo.ValidInfo.validkey))
                {

                    string dogname = Utils.DogName;
                    List<Parameter> parama = new List<Parameter>()
                    { 
                        new Parameter("appid",AuthApp.AppID),
                        new Parameter("op","hello"),
                        new Parameter("dogname",dogname),
                        new Parameter("storeid",storeid),
                        new Parameter("appver",appver),
                        new Parameter("userid",UserValidateInfo.ValidInfo.uid),
                        new Parameter("utime",Utils.GetUnixTime()),
                        new Parameter("username",UserValidateInfo.ValidInfo.uname),
                        new Parameter("validkey",UserValidateInfo.ValidInfo.validkey),
                    };
                    string purl = EndPoint.OpenAddress;
                    string postDataStr = HttpUtils.Ins.ParamSign(parama, AuthApp.AppKey);
                    string back = HttpUtils.Ins.GET(purl, postDataStr, 5000, null);
                    if (!string.IsNullOrEmpty(back))
                    {
                        var result = JsonHelper.DeserializeObject<JsonResult<UserValidKey>>(back);
                        // On code 1 with at least one match, the first match becomes the new
                        // ValidInfo, so the next request sends the validkey from this reply.
                        // Otherwise the previous key stays in place.
                        if (result.code == 1 && result.result != null && result.result.matches != null && result.result.matches.Count > 0)
                        {
                            UserValidateInfo.ValidInfo = result.result.matches[0];
                            isok = true;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Failures are logged under the CloudIISService category with the operation name,
                // and the method returns false.
                ClassLoger.Error("CloudIISService", new[] { "sayhello", exc.Message });
            }
            return isok;
        }
        /// <summary>
        /// 用户登录
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="token">令牌</param>
        /// <param name="res_code">返回结果码</param>
        /// <param name="res_msg">返回结果消息</param>
        /// <returns></returns>
        public LoginInfo UserLogin(string userName, string token, string softdog, string version, out  int res_code, out string res_msg)
        {
            try
            {
                // The token variant sends op autologin with the token in place of a password and
                // no captcha fields.
                List<Parameter> parama = new List<Parameter>()
                { 
                    new Parameter("appid",AuthApp.AppID),
                    new Parameter("op","autologin"),
                    new Parameter("username",userName),
                    new Parameter("token",token),
                    new Parameter("dogname",softdog),
                    new Parameter("appver",version),
                    new Parameter("utime",Utils.GetUnixTime()),
                };
                string purl = EndPoint.OpenAddress;
                string postDataStr = HttpUtils.Ins.ParamSign(parama, AuthApp.AppKey);
                string back = HttpUtils.Ins.GET(purl, postDataStr, 5000, null);
                // The outputs are set only after the request returns. If GET throws, the catch
                // block sets them instead.
                res_code = 0;
                res_msg = "";
                if (!string.IsNullOrEmpty(back))
                {
                    var result = JsonHelper.DeserializeObject<JsonResult<LoginInfo>>(back);
                    res_code = result.code;
                    res_msg = result.msg;
                    // As in the password login, only code 2 with a non-empty matches list yields
                    // the first LoginInfo.
                    if (result.code == 2 && result.result != null && result.result.matches != null && result.result.matches.Count > 0)
                    {
                        return result.result.matches[0];
                    }

                }
                return null;
            }
            catch (Exception ex)
            {

                // On any exception the outputs go back to 0 and empty, the message is logged and
                // null is returned.
                res_code = 0;
                res_msg = "";
                ClassLoger.Error("CloudIISService", new[] { "UserLogin", ex.Message });
                return null;
            }
        }

        /// <summary>
        /// 取验证码
        /// </summary>
        /// <param name="validkey"></param>
        /// <returns></returns>
        public Image GetValidCode(out string validkey)
        {
            // The current Unix time, sent as op, makes each request URL different. Common.DownPic
            // supplies both the image and, through the out parameter, the validkey.
            return Common.DownPic(EndPoint.ValidCodeAddress + "?op=" + Utils.GetUnixTime(), out validkey);
        }
        /// <summary>
        /// 获取设置
        /// </summary>
        /// <param name="dogname">加密锁号</param>
        /// <param name="dict">要更新的数据</param>
        /// <returns></returns>
        public Dictionary<string, object> settings(string dogname, Dictionary<string, object> dict = null)
        {
            try
            {
                //&data={"key":1}
                List<Parameter> parama;
                // A non-empty dict is serialized to JSON and sent as the data parameter. A null or
                // empty dict sends only op, appid and dog.
                if (dict != null && dict.Count > 0)
                {
                    parama = new List<Parameter>()
                    { 
                        new Parameter("op","settingsnew")
                        ,new Parameter("appid",AuthApp.AppID)
                        ,new Parameter("dog", dogname)
                        ,new Parameter("data",JsonHelper.SerializeObject(dict))
                    };
                }
                else
                {
                    parama = new List<Parameter>()
                    { 
                        new Parameter("op","settingsnew")
                        ,new Parameter("appid",AuthApp.AppID)
                        ,new Parameter("dog", dogname)
                    };
                }

                string purl = EndPoint.OpenAddress;
                string postDataStr = HttpUtils.Ins.ParamSign(parama, AuthApp.AppKey);
                // This call allows 10000 ms, twice the timeout of the login and handshake calls.
                string back = HttpUtils.Ins.GET(purl, postDataStr, 10000, null);
                if (!string.IsNullOrEmpty(back))
                {
                    Dictionary<string, object> ee = JsonHelper.DeserializeObject(back);
                    // A reply without a code or result key throws KeyNotFoundException. That
                    // exception, like a failed cast of result, is logged in the catch and ends in
                    // null.
                    if (ValidHelper.TryToInt(ee["code"], -1) == 1)
                    {
                        if (ee["result"] != null)
                        {
                            return (Dictionary<string, object>)ee["result"];
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ClassLoger.Error("OpenAccess", new[] { "DataAccess:settings", exc.Message });
            }
            return null;
        }

        /// <summary>
        /// 判断是否支持下载MP3
        /// </summary>
        /// <param name="dogname">加密锁号</param>
        /// <returns></returns>
        public int SupportDownMp3(string dogname)
        {
            try
            {
                IISAccess iisAccess = new IISAccess();
                Version ver1 = new Version(iisAccess.ShowKaraokVer("5.0.0.35"));
                Version ver2 = new Version("5.0.0.72");
                if (ver1.CompareTo(ver2) < 0)
                {
                    return 0;
                }

                // settings is called without data, so only the read form is sent. isdownmp3 comes
                // back as an int, or -1 if it cannot be parsed. The method returns 0 when the key
                // is absent or on any exception.
                Dictionary<string, object> ee = settings(dogname, null);
                if (ee != null && ee.Keys.Count > 0 && ee.ContainsKey("isdownmp3"))
                {
                    return ValidHelper.TryToInt(ee["isdownmp3"], -1);
                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// 从接口获得ktv可用的曲库类型
        /// </summary>
        /// <returns></returns>
        public List<StbType> getstbtypes()
        {
            // The URL is built directly, without ParamSign, and waits up to 10 seconds. The method
            // returns null for an empty reply, a code other than 1, or a null list.
            string pUrl = string.Format("{0}/stb/stbtype", EndPoint.ktv_90API);
            string pback = HttpUtils.Ins.GET(pUrl, 10 * 1000, null);
            if (!string.IsNullOrEmpty(pback))
            {
                Dictionary<string, object> pdict = JsonHelper.DeserializeObject(pback);
                if (ValidHelper.TryToInt(pdict["code"], -1) == 1)
                {
                    List<StbType> listret = new List<StbType>();
                    object[] oplist = (object[])pdict["list"];
                    if (oplist != null)
                    {
                        // Each list entry is cast to a dictionary. An unparseable typeid becomes
                        // 0, and unparseable ish265 or isdownmp3 become -1.
                        foreach (System.Collections.Generic.Dictionary<string, object> onestb in oplist)
                        {
                            listret.Add(new StbType
                            {
                                typeid = ValidHelper.TryToInt(onestb["typeid"], 0),
                                typename = ValidHelper.ToStr(onestb["typename"]),
                                #region 新增字段，ish265和isdownmp3
                                ish265 = ValidHelper.TryToInt(onestb["ish265"], -1),
                                isdownmp3 = ValidHelper.TryToInt(onestb["isdownmp3"], -1),
                                #endregion
                            });
                        }
                        return listret;
                    }
                }
            }
            return null;
        }
        public static Dictionary<string, object> getdownspeed(string ver)
        {
            try
            {
                string dogname = Utils.DogName;
                // The version and the process-wide Utils.DogName go straight into the query string
                // without signing.
                string pUrl = string.Format("{0}/cdn/downspeed?ver={1}&dogname={2}", EndPoint.ktv_90API, ver, dogname);
                string pback = HttpUtils.Ins.GET(pUrl, 10 * 1000, null);
                if (!string.IsNullOrEmpty(pback))
                {
                    Dictionary<string, object> dic = JsonHelper.DeserializeObject(pback);
                    if (ValidHelper.TryToInt(dic["code"], -1) == 1)
                    {
                        Dictionary<string, object> dicdata = (Dictionary<string, object>)dic["data"];
                        // Only a non-empty data dictionary is returned. An empty one, a code other
                        // than 1, or an exception, which is logged, gives null.
                        if (dicdata != null && dicdata.Count > 0)
                        {
                            return dicdata;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ClassLoger.Error("OpenAccess", new[] { "getdownspeed", exc.Message });
            }
            return null;
        }
    }
}
