/*
 * Calls the lost-song HTTP service at EndPoint.MusicLostAddress. Each method lists its parameters
 * (appid, an op name, then call-specific values), signs them with AuthApp.AppKey, sends a GET with
 * timeout argument 5000, and parses the JSON reply. Listing turns one page of results into
 * numbered ShowMusicLost rows and reports the server's total; adding returns the server's boolean.
 */
using Common.com;
using Common.db;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;

namespace Cloud.DataAccess
{
    public class MusicLostAccess
    {
        /// <summary>
        /// 获取缺歌列表
        /// </summary>
        /// <param name="uid">用户ID</param>
        /// <param name="storeid">门店ID</param>
        /// <param name="state">状态 （0=未处理 1=处理中 2=未录制 3=已完成 4=已忽略  5=已导出）</param>
        /// <param name="type">0云端 1本地</param>
        /// <returns></returns>
        public ObservableCollection<ShowMusicLost> GetLostMusicList(int pageIndex, int pageSize, int uid, int storeid, int state, int type, out int count)
        {
            List<Parameter> pas = new List<Parameter>                
                { 
                    new Parameter("appid", AuthApp.AppID), 
                    new Parameter("op", "getlostmusiclist"), 
                    new Parameter("userid", uid),
                    new Parameter("storeid", storeid), 
                    new Parameter("pageindex", pageIndex),
                    new Parameter("pagesize", pageSize), 
                    new Parameter("state",state),
                    new Parameter("type",type)
                };
            // Signing covers the whole list, so every parameter must be added before this call.
            var param = HttpUtils.Ins.ParamSign(pas, AuthApp.AppKey);

            ObservableCollection<ShowMusicLost> list = new ObservableCollection<ShowMusicLost>();
            string str = HttpUtils.Ins.GET(EndPoint.MusicLostAddress, param, 5000, null);
            // Stays 0 unless the reply is non-empty, has code 1, and carries a result with
            // matches.
            count = 0;
            if (!string.IsNullOrEmpty(str))
            {
                JsonResult<MusicLost> ja = JsonHelper.DeserializeObject<JsonResult<MusicLost>>(str);
                // Code 1 means success; any other code, or a null result or match list, leaves an
                // empty list.
                if (ja.code == 1 && ja.result != null && ja.result.matches != null)
                {
                    // The total is across all pages, not the length of this page.
                    count = ja.result.total;
                    // Numbering continues across pages: pageIndex 3 with pageSize 20 starts at 41.
                    int num = (pageIndex - 1) * pageSize + 1;
                    foreach (var j in ja.result.matches)
                    {
                        var modellostmusic = new ShowMusicLost
                        {
                            No = num,
                            ID = j.ID,
                            Music_Name = j.Music_Name,
                            Music_Singer = j.Music_Singer,
                            Music_Language = j.Music_Language,
                            Music_Theme = j.Music_Theme,
                            CreateDate = j.CreateDate.ToLocalTime(),
                            Other = j.Other,
                            UserName = "",
                            Music_State = j.Music_State,
                            HandleInfo = j.HandleInfo
                        };
                        list.Add(modellostmusic);
                        num++;
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// 添加缺歌
        /// </summary>
        /// <param name="ml"></param>
        /// <param name="type">类型 0 = 云端 1=本地</param>
        public bool AddMusicLost(ShowMusicLost ml, int type, int storeid)
        {
            var pas = new List<Parameter>                
                {   
                    new Parameter("appid", AuthApp.AppID), 
                    new Parameter("op", "addmusiclost"), 
                    new Parameter("userid", ml.CreateUser),
                    new Parameter("storeid", storeid), 
                    new Parameter("language", ml.Music_Language),
                    new Parameter("Name", ml.Music_Name), 
                    new Parameter("Singer", ml.Music_Singer), 
                    new Parameter("Theme", ml.Music_Theme), 
                    new Parameter("Other", ml.Other), 
                    new Parameter("type", type)
                };
            var param = HttpUtils.Ins.ParamSign(pas, AuthApp.AppKey);
            string str = HttpUtils.Ins.GET(EndPoint.MusicLostAddress, param, 5000, null);
            int i = 0;
            if (!string.IsNullOrEmpty(str))
            {
                // The reply's result is a plain boolean.
                var ja = JsonHelper.DeserializeObject<JsonT<bool>>(str);
                if (ja.code == 1)
                {
                    return ja.result;
                }
            }
            // i is never changed, so an empty reply or a non-1 code returns false.
            return i > 0;
        }
    }
}
