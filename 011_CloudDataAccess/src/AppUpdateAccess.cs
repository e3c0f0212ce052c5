/*
 * Queries the update service at EndPoint.AppUpdateAddress with signed GET requests. GetVersion
 * sends the app id, the given version and the dog name, and returns the first matching AppVersion.
 * GetUpgradeModel reports the file versions of three local executables and returns the string the
 * service answers with. Neither method catches exceptions, so request or parsing errors reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cloud.ShowModels;
using Common.com;
using System.Diagnostics;

namespace Cloud.DataAccess
{
    public class AppUpdateAccess
    {
        public AppVersion GetVersion(string ver)
        {
            List<Parameter> listPara = new List<Parameter>{
                new Parameter("appid",AuthApp.AppID),
                new Parameter("op", "getappver"),
                new Parameter("ver", ver),
                new Parameter("dogname", Utils.DogName)
            };
            // The parameter list is signed with AuthApp.AppKey, and the signed query string is
            // then sent to the update address.
            string url = HttpUtils.Ins.ParamSign(listPara, AuthApp.AppKey);
            string result = HttpUtils.Ins.GET(EndPoint.AppUpdateAddress, url);
            if (!string.IsNullOrEmpty(result))
            {
                var apiResult = JsonHelper.DeserializeObject<ShowModels.Json.JsonResult<AppVersion>>(result);
                // Null is returned unless the code is 1 and at least one match exists; when there
                // are several matches, only the first is used.
                if (apiResult.code == 1 && apiResult.result != null && apiResult.result.matches != null && apiResult.result.matches.Count > 0)
                {
                    return (apiResult.result.matches[0]);
                }
            }

            return null;
        }
        /// <summary>
        /// 获取升级引擎
        /// </summary>
        /// <returns></returns>
        public string GetUpgradeModel()
        {
            // Versions are read from files beside the running application;
            // FileVersionInfo.GetVersionInfo throws FileNotFoundException if any of the three is
            // missing.
            string cver = FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudClient.exe")).FileVersion;
            string iisver = FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudIISService.exe")).FileVersion;
            string aiver = FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudEngine.exe")).FileVersion;
            string address = EndPoint.AppUpdateAddress;
            List<Parameter> listPara = new List<Parameter>{
                new Parameter("op", "getupgrade"),
                new Parameter("clientver", cver),
                 new Parameter("iisver", iisver),
                  new Parameter("engver", aiver),
                  new Parameter("dogname", Utils.DogName)
            };
            string url = HttpUtils.Ins.ParamSign(listPara, AuthApp.AppKey);
            string result = HttpUtils.Ins.GET(address, url);
            if (!string.IsNullOrEmpty(result))
            {
                var apiResult = JsonHelper.DeserializeObject<ShowModels.Json.JsonT<string>>(result);
                // An empty response or any code other than 1 yields an empty string rather than
                // null.
                if (apiResult.code == 1)
                {
                    return apiResult.result;
                }
            }
            return "";
        }
    }
}
