/*
 * Talks to remote message and control services over HTTP. Each call gathers name-value Parameters,
 * signs them with HttpUtils.Ins.ParamSign, sends the request with a 5000 timeout argument and
 * parses the JSON reply, treating code 1 as success. GetMsgHis lets exceptions reach the caller,
 * while the send methods and getcontrol catch them and log them through ClassLoger. Only GetMsgHis
 * and getcontrol return data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common.com;
using Cloud.ShowModels.Json;
using Cloud.ShowModels;

namespace Cloud.DataAccess
{
    public class MessageAccess
    {
        /// <summary>
        /// Returns the message history for the user, store and dog name. It returns null when the
        /// reply is empty, when code isn't 1, or when result or its matches list is missing.
        /// Deserialization errors are not caught here.
        /// </summary>
        public List<MessageInfo> GetMsgHis(int userid,int storeid,string dogname)
        {
            List<Parameter> ps = new List<Parameter>();
            ps.Add(new Parameter("appid", AuthApp.AppID));
            ps.Add(new Parameter("op", "getmsghisbyuser"));
            ps.Add(new Parameter("userid", userid));
              ps.Add(new Parameter("storeid", storeid));
            ps.Add(new Parameter("dogname", dogname));
            string path = HttpUtils.Ins.ParamSign(ps, AuthApp.AppKey);
            string re = HttpUtils.Ins.GET(EndPoint.MessageAddress, path, 5000, null);
            if (!string.IsNullOrEmpty(re))
            {
                JsonResult<MessageInfo> jr =  JsonHelper.DeserializeObject<JsonResult<MessageInfo>>(re);
                if (jr.code == 1)
                {
                    if (jr.result != null)
                    {
                        if (jr.result.matches != null)
                        {
                            return jr.result.matches;
                        }
                    }
                }
            }
            return null;
        }
        
        public void SendMsg(string id,string content)
        {
            try
            {
                string dogname = Utils.DogName;
                // Without a dog name nothing is sent; the error is logged and the method returns.
                if (ValidHelper.IsNull(dogname))
                {
                    ClassLoger.Error("CloudRecovery/SendMsgInfo", "无法获取加密狗");
                    return;
                }
                long time = Utils.GetUnixTime();
                List<Parameter> ps = new List<Parameter>();
                ps.Add(new Parameter("op", "sendmsgtoktv"));
                ps.Add(new Parameter("appid",AuthApp.AppID));
                ps.Add(new Parameter("content", content));
                ps.Add(new Parameter("dogname", dogname));
                ps.Add(new Parameter("msgid", id));
        
                ps.Add(new Parameter("time", time));
               
                string path = HttpUtils.Ins.ParamSign(ps, AuthApp.AppKey);

                string re = HttpUtils.Ins.POST(EndPoint.MessageAddress.Replace("http", "https"), path, 5000, null);
                JsonT<int> jr = JsonHelper.DeserializeObject<JsonT<int>>(re);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudRecovery/SendMsgInfo", ex.ToString());
            }
        }
        /// <summary>
        /// 发送告警信息
        /// </summary>
        /// <param name="Wmodel"></param>
        /// <param name="storeid"></param>
        public void SendMsgNew(ktv_warningsms Wmodel, int storeid)
        {
            try
            {
                // Unlike SendMsg, this makes no dog-name check and signs with an empty key instead
                // of AuthApp.AppKey.
                string dogname = Utils.DogName;
                Random ran = new Random();
                List<Parameter> ps = new List<Parameter>();
                ps.Add(new Parameter("op", "addwarningsms"));
                ps.Add(new Parameter("ktvid", storeid));
                ps.Add(new Parameter("dogname", dogname));
                ps.Add(new Parameter("time", Utils.GetUnixTime()));
                // Random.Next excludes the upper bound, so random is a value from 1000 to 9998.
                ps.Add(new Parameter("random", ran.Next(1000,9999)));

                
                // The model is stamped with the store, dog name and current time before it is
                // serialized, so these overwrite any values the caller set.
                Wmodel.ktvid = storeid;
                Wmodel.dogname = dogname;
                Wmodel.indate = System.DateTime.Now;

                string path = HttpUtils.Ins.ParamSign(ps, "");
                string url = EndPoint.WaringMsgAddress;

                // The warning itself travels as a UTF-8 JSON body, while the signed parameters go
                // in path.
                byte[] bdata = System.Text.Encoding.UTF8.GetBytes(JsonHelper.SerializeObject(Wmodel));
                string re = HttpUtils.Ins.POST(url, path, bdata, 5000, null);

                JsonT<int> jr = JsonHelper.DeserializeObject<JsonT<int>>(re);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudRecovery/SendMsgInfo", ex.ToString());
            }
        }

        public ControlInfo getcontrol()
        {
            try
            {
                // op=control is added as a query string to the music address and fetched through
                // the GET overload that takes no separate path.
                string url = string.Format("{0}?op=control",EndPoint.MusicAddress);

                string re = HttpUtils.Ins.GET(url, 5000, null);
                JsonT<ControlInfo> jr = JsonHelper.DeserializeObject<JsonT<ControlInfo>>(re);

                // Only a code of 1 returns the result; other codes and caught exceptions give
                // null.
                if (jr.code == 1)
                {
                    return jr.result;
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("Cloud.DataAccess.MessageAccess/getcontrol", ex.ToString());
            }
            return null;
        }
    }
}
