/*
 * Records and lists songs uploaded by users, reports counts from the local song database, and
 * sends log entries to a message service. The upload methods share one pattern: a Parameter list
 * with appid, an op code and user and store ids is signed with AuthApp.AppKey and sent by GET to
 * EndPoint.UploadMusicAddress. The JSON reply counts as successful only when code is 1.
 * GetMusicInfoCount instead runs SQL through DataBaseCommon, and UploadLogCon posts a JSON body
 * and logs any error without rethrowing it.
 */
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Common.com;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Text;
using System.Web.Script.Serialization;

namespace Cloud.DataAccess
{
    public class UploadMusicAccess
    {
        /// <summary>
        /// 添加上传歌曲记录
        /// </summary>
        public bool AddUploadMusic(ShowUploadMusic um,int storeid)
        {
            List<Parameter> nvc = new List<Parameter> { };
            nvc.Add(new Parameter("appid", AuthApp.AppID));
            nvc.Add(new Parameter("op", "adduploadmusic"));
            nvc.Add(new Parameter("name", um.Upload_Name));
            nvc.Add(new Parameter("singer", um.Upload_Singer));
            nvc.Add(new Parameter("path", um.Upload_Path));
            nvc.Add(new Parameter("theme", um.Upload_Theme));
            nvc.Add(new Parameter("language", um.Upload_Language));
            nvc.Add(new Parameter("size", um.Upload_Size));
            nvc.Add(new Parameter("userid", um.Upload_Uid));
            nvc.Add(new Parameter("storeid", storeid));
            var mStr = HttpUtils.Ins.ParamSign(nvc, AuthApp.AppKey);
            var json = HttpUtils.Ins.GET(EndPoint.UploadMusicAddress, mStr);
            // The reply carries an integer result; success needs code 1 and a result above zero,
            // so code 1 with result 0 still returns false.
            var jt = JsonHelper.DeserializeObject<JsonT<Int32>>(json);
            return jt.code == 1 && jt.result > 0;
        }
        /// <summary>
        /// 获取上传记录
        /// </summary>
        /// <param name="uid">用户id</param>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="pageSize">每页记录条数</param>
        /// <param name="state">状态  0（点播中） 1  播放中 2 播放完毕 3 审核通过 4 未通过</param>
        /// <param name="pageCount">返回记录条数</param>
        public ObservableCollection<ShowUploadMusic> GetUploadMusic(int uid,int storeid,int pageIndex, int pageSize, int state, out int pageCount)
        {
            List<Parameter> nvc = new List<Parameter> { };
            nvc.Add(new Parameter("appid", AuthApp.AppID));
            nvc.Add(new Parameter("op", "getuploadmusicbyuser"));
            nvc.Add(new Parameter("pageindex", pageIndex));
            nvc.Add(new Parameter("pagesize", pageSize));
            nvc.Add(new Parameter("state", state));
            nvc.Add(new Parameter("userid", uid));
            nvc.Add(new Parameter("storeid", storeid));
            var mStr = HttpUtils.Ins.ParamSign(nvc, AuthApp.AppKey);
            ObservableCollection<ShowUploadMusic> showlist = new ObservableCollection<ShowUploadMusic>();
            pageCount = 0;
            var rq = HttpUtils.Ins.GET(EndPoint.UploadMusicAddress, mStr);
            // A null or empty reply skips parsing and leaves an empty list with pageCount 0.
            if (!string.IsNullOrEmpty(rq))
            {
                JsonResult<UploadMusic> jresult = JsonHelper.DeserializeObject<JsonResult<UploadMusic>>(rq);
                if (jresult.code == 1 && jresult.result != null && jresult.result.matches != null)
                {
                    // pageCount receives the reply's total field.
                    pageCount = jresult.result.total;
                    // Numbering continues across pages: pageIndex 3 with pageSize 20 gives a start
                    // of 41, so rows read 41 to 60. pageIndex is taken as starting at 1; pageIndex
                    // 0 with pageSize 20 would start at -19.
                    int index = (pageIndex - 1) * pageSize + 1;
                    foreach (var item in jresult.result.matches)
                    {
                        // Upload_Date is converted to local time; the other fields are copied as
                        // received.
                        showlist.Add(
                            new ShowUploadMusic
                            {
                                No = index,
                                Upload_Date = item.Upload_Date.ToLocalTime(),
                                Upload_Id = item.Upload_Id,
                                Upload_Language = item.Upload_Language,
                                Upload_Name = item.Upload_Name,
                                Upload_Record = item.Upload_Record,
                                Upload_Singer = item.Upload_Singer,
                                Upload_Size = item.Upload_Size,
                                Upload_State = item.Upload_State,
                                Upload_Theme = item.Upload_Theme,
                                Upload_Uid = item.Upload_Uid
                            }
                            );
                        index++;
                    }
                }
            }
            return showlist;
        }
        /// <summary>
        /// 获取上传文件存储路志
        /// </summary>
        public string GetUploadPath(int uid,int storeid)
        {
            List<Parameter> nvc = new List<Parameter> { };
            nvc.Add(new Parameter("appid", AuthApp.AppID));
            nvc.Add(new Parameter("op", "getuploadpath"));
            nvc.Add(new Parameter("userid", uid));
            nvc.Add(new Parameter("storeid", storeid));
            var mStr = HttpUtils.Ins.ParamSign(nvc, AuthApp.AppKey);
            var json = HttpUtils.Ins.GET(EndPoint.UploadMusicAddress, mStr);
            var jt = JsonHelper.DeserializeObject<JsonT<string>>(json);
            // Any code other than 1 yields an empty string.
            if (jt.code == 1)
                return jt.result;
            return "";
        }
        /// <summary>
        /// 获取曲库信息统计
        /// </summary>
        public string GetMusicInfoCount()
        {
            // Three scalar subqueries give one row holding the total count, the rows with
            // Music_Operation 2 and the rows with Music_Operation 1; the message labels these as
            // total, downloaded and replaced songs.
            string sql = "select (select count(*) from cloud_musicinfo) as musicount,(select COUNT(*) from Cloud_MusicInfo where Music_Operation=2) as down,(select  COUNT(*) from Cloud_MusicInfo where Music_Operation=1) as repace";
            // Only the first row of the first table is read, and this query without a FROM clause
            // always returns exactly one row.
            DataTable dt = DataBaseCommon.Int.Query(sql).Tables[0];
            return String.Format("本地曲库总数：{0},已下载：{1} 替换歌曲：{2}", ValidHelper.ToStr(dt.Rows[0]["musicount"]), ValidHelper.ToStr(dt.Rows[0]["down"]), ValidHelper.ToStr(dt.Rows[0]["repace"]));
        }
        /// <summary>
        /// 上传日志
        /// </summary>
        public void UploadLogCon(string dogname, List<UploadLogModel> list)
        {
            try
            {
                List<Parameter> nvc = new List<Parameter> { };
                nvc.Add(new Parameter("op", "uploadlogcon"));
                nvc.Add(new Parameter("dogname", dogname));
                // The list travels as a UTF-8 JSON body, while op and dogname go in the signed
                // query string, here signed with an empty string as the key.
                string str = JsonHelper.SerializeObject(list);
                byte[] bs = Encoding.UTF8.GetBytes(str);
                var mStr = HttpUtils.Ins.ParamSign(nvc, "");
                //召唤URL访问
                string rq = HttpUtils.Ins.POST(EndPoint.MessageAddress, mStr, bs);
            }
            catch (Exception ex)
            {
                // Every exception is caught and logged, so callers never see a failed log upload.
                ClassLoger.Error("CloudIISServer", new string[] { "UploadLog", (ex.Message) });
            }
        }
    }
}
