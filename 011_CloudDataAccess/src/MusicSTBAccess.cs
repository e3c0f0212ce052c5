/*
 * Fetches the accompaniment depot list from EndPoint.MusicDepotAddress using a signed GET (op
 * getallmusicdepot, timeout argument 10000) and turns each match into a ShowStb.
 */
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Common.com;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Cloud.DataAccess
{
    public class MusicSTBAccess
    {
        /// <summary>
        /// 获取伴奏库
        /// </summary>
        /// <returns></returns>
        public List<ShowStb> GetAllMusicDepot()
        {
            List<Parameter> pas = new List<Parameter> { new Parameter("appid", AuthApp.AppID), new Parameter("op", "getallmusicdepot") };
            List<ShowStb> list = new List<ShowStb>();
            var param = HttpUtils.Ins.ParamSign(pas, AuthApp.AppKey);
            string str = HttpUtils.Ins.GET(EndPoint.MusicDepotAddress, param, 10000, null);
            if (!string.IsNullOrEmpty(str))
            {
                JsonResult<CustomType> ja = JsonHelper.DeserializeObject<JsonResult<CustomType>>(str);
                if (ja.code == 1 && ja.result != null && ja.result.matches != null)
                {
                    // Numbering starts at 0 here, whereas the language and theme lists start at 1.
                    int num = 0;
                    foreach (var j in ja.result.matches)
                    {
                        // The type is converted to a string with ValidHelper.ToStr.
                        list.Add(new ShowStb { Id = j.id, Name = j.name, MusicType = ValidHelper.ToStr(j.type), No = num });
                        num++;
                    }
                }
            }
            return list;
        }
    }
}
