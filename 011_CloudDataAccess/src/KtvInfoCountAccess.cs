using System;
using System.Collections.Generic;
using System.Text;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Common.com;

namespace Cloud.DataAccess
{
    /// <summary>
    /// KTV 信息统计 (EndPoint.KtvInfoCountAddress)
    /// </summary>
    public class KtvInfoCountAccess
    {
        /// <summary>
        /// 上报门店计算机信息 (json 放在 POST 正文), 云端返回 code 1 为成功
        /// </summary>
        public bool KtvComputerInfo(string json)
        {
            try
            {
                List<Parameter> ps = new List<Parameter>();
                ps.Add(new Parameter("appid", AuthApp.AppID));
                ps.Add(new Parameter("op", "addcomputerinfo"));
                string p = HttpUtils.Ins.ParamSign(ps, AuthApp.AppKey);
                string re = HttpUtils.Ins.POST(EndPoint.KtvInfoCountAddress, p, Encoding.UTF8.GetBytes(json), 5000, null);
                if (!ValidHelper.IsNull(re))
                {
                    JsonT<object> jr = JsonHelper.DeserializeObject<JsonT<object>>(re);
                    return jr.code == 1;
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudDataAccess", "KtvInfoCountAccess.KtvComputerInfo", ex.Message);
            }
            return false;
        }
    }
}
