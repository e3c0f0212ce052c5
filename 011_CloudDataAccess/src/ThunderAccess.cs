/*
 * Looks up a venue by dog name and a store by id and dog name through two remote services.
 * GetKtvInfoByDog builds its URL by hand, lets any exception reach the caller, and returns null on
 * a rejected or empty reply. GetStoreInfo_90 signs its parameters, catches and logs every
 * exception, and returns a new StoreInfo when nothing matches.
 */
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Common.com;
using System;
using System.Web.Script.Serialization;

namespace Cloud.DataAccess
{
    public class ThunderAccess
    {
        /// <summary>
        /// GetKTVInfoByDog
        /// </summary>
        public static KtvInfo GetKtvInfoByDog(string dogname)
        {
            KtvInfo ktvinfo = null;
            // dogname is URL-encoded because it goes straight into the query string; no appid or
            // signature is added here.
            string url = string.Format("{0}?op=getktvbydog&dogname={1}", EndPoint.OpenKtvAPI, HttpUtils.Ins.UrlEncode(dogname));
            //召唤URL访问
            var jr = HttpUtils.Ins.GET(url);
            var result = JsonHelper.DeserializeObject<JsonResult<KtvInfo>>(jr);
            if (result != null && result.code == 1 && result.result != null && result.result.matches != null && result.result.matches.Count > 0)
            {
                // Only the first match is returned when several come back.
                return result.result.matches[0];
            }
            return ktvinfo;
        }

        /// <summary>
        /// GetStoreInfo  
        /// </summary>
        public static Cloud.ShowModels.local.StoreInfo GetStoreInfo_90(string storeid, string dogname)
        {
            Cloud.ShowModels.local.StoreInfo sinfo = new Cloud.ShowModels.local.StoreInfo();
            var nvc = new System.Collections.Generic.List<Parameter>()
            {
                new Parameter("op", "getstorejson"),
                 new Parameter("dogname", dogname),
                new Parameter("storeid", storeid)
            };
            try
            {
                // An empty string is passed as the key instead of AuthApp.AppKey.
                var mStr = HttpUtils.Ins.ParamSign(nvc, "");
                var rq = HttpUtils.Ins.GET(EndPoint.StoreAddress, mStr);
                var result = JsonHelper.DeserializeObject<JsonResult<Cloud.ShowModels.local.StoreInfo>>(rq);
                if (result.code == 1 && result.result != null && result.result.matches != null && result.result.matches.Count > 0)
                {
                    sinfo = result.result.matches[0];
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller gets the default
                // StoreInfo created above.
                ClassLoger.Error("ThunderAccess", new string[] { "GetStoreInfo_90", (ex.Message) });
            }
            return sinfo;
        }
    }
}
