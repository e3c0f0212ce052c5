/*
 * Fetches singer data from a remote service and shapes it for display. Each public method builds a
 * Parameter list with appid, an op code and its own query values. HttpUtils.Ins.ParamSign signs
 * the list with AuthApp.AppKey, and the result goes by GET to EndPoint.SingerAddress. The two list
 * methods pass the JSON reply to GetList, which turns Singer records into numbered ShowSinger
 * rows, while GetSingerInfoById returns the Singer records as parsed. A private helper turns a
 * DataTable of singer types into a list headed by a catch-all entry.
 */
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Common.com;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Web.Script.Serialization;

namespace Cloud.DataAccess
{
    public class SingerAccess
    {
        /// <summary>
        /// Reads SingerType_Id and SingerType_Name from each row; int.Parse throws on a row whose
        /// id text is not an integer.
        /// </summary>
        private ObservableCollection<ShowSingerType> GetSingerTypeList( DataTable dt)
        {
            ObservableCollection<ShowSingerType> showlist = new ObservableCollection<ShowSingerType>();
            // The entry with id 0 and name "全部" always comes first, so a DataTable with no rows
            // still yields a one-item list.
            showlist.Add(new ShowSingerType { SingerType_Id = 0, SingerType_Name = "全部" });

            foreach (DataRow dr in dt.Rows)
            {
                showlist.Add(new ShowSingerType
                {
                    SingerType_Id = int.Parse(dr["SingerType_Id"].ToString()),
                    SingerType_Name = dr["SingerType_Name"].ToString()
                });
            }
            return showlist;
        }
        /// <summary>
        ///  获取歌星列表
        /// </summary>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="keyword">查询关键字</param>
        /// <param name="typename">歌星类型</param>
        public ObservableCollection<ShowSinger> Karaok_GetSinger(int pageIndex, int pageSize, string keyword, string typename, int depot, out int pageCount)
        {
            // Set first so the out value is 0 whenever the reply is empty or GetList rejects it.
            pageCount = 0;
            List<Parameter> nvc = new List<Parameter> { };
            nvc.Add(new Parameter("appid", AuthApp.AppID));
            nvc.Add(new Parameter("op", "getsingerlist_new"));
            nvc.Add(new Parameter("depot", depot));
            nvc.Add(new Parameter("pageindex", pageIndex));
            nvc.Add(new Parameter("pagesize", pageSize));
            nvc.Add(new Parameter("keyword", keyword));
            nvc.Add(new Parameter("type", typename));
            // Only mStr is passed to GET, so a parameter added to nvc after this call would not be
            // sent.
            var mStr = HttpUtils.Ins.ParamSign(nvc, AuthApp.AppKey);
            ObservableCollection<ShowSinger> showlist = new ObservableCollection<ShowSinger>();
            //召唤URL访问
            string rq = HttpUtils.Ins.GET(EndPoint.SingerAddress, mStr);
            if (!ValidHelper.IsNull(rq))
            {
                // pageCount receives the reply's total field as GetList reads it, not a computed
                // number of pages.
                showlist = this.GetList(rq, out pageCount);
            }
            return showlist;
        }

        /// <summary>
        /// Accepts the reply only when code is 1 and both result and result.matches are present;
        /// otherwise it returns an empty list with count 0.
        /// </summary>
        private  ObservableCollection<ShowSinger> GetList(string json, out int count)
        {
            count = 0;
            ObservableCollection<ShowSinger> showlist = new ObservableCollection<ShowSinger>();
            JsonResult<Singer> jresult = JsonHelper.DeserializeObject<JsonResult<Singer>>(json);
            if (jresult.code == 1 && jresult.result != null&&jresult.result.matches!=null)
            {
                count = jresult.result.total;
                // No restarts at 1 on every call, so rows on page 2 are again numbered 1, 2, 3
                // rather than continuing from the previous page.
                int index = 0;
                foreach (var item in jresult.result.matches)
                {
                    index++;
                    // Singer_CreateDate is converted to local time and stored as a year-month-day
                    // hour:minute:second string.
                    showlist.Add(new ShowSinger
                    {
                        No = index,
                        Singer_Id = item.Singer_Id,
                        Singer_Head = item.Singer_Head,
                        Singer_DelFlag = item.Singer_DelFlag,
                        Singer_Name = item.Singer_Name,
                        Singer_CreateDate = item.Singer_CreateDate.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"),
                        Singer_JianPin = item.Singer_JianPin,
                        Singer_PinYin = item.Singer_PinYin,
                        Singer_TypeName = item.Singer_TypeName
                    });
                }
            }
            return showlist;
        }

        /// <summary>
        ///  获取热门歌星列表
        /// </summary>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="pageSize">页大小</param>
        public ObservableCollection<ShowSinger> Karaok_GetHotSinger(int pageIndex, int pageSize,int depot,out int pageCount)
        {
            pageCount = 0;
            List<Parameter> nvc = new List<Parameter> { };
            nvc.Add(new Parameter("appid", AuthApp.AppID));
            nvc.Add(new Parameter("op", "gethotsingerlist"));
            nvc.Add(new Parameter("depot", depot));
            nvc.Add(new Parameter("pageindex", pageIndex));
            nvc.Add(new Parameter("pagesize", pageSize));
            var mStr = HttpUtils.Ins.ParamSign(nvc, AuthApp.AppKey);
            ObservableCollection<ShowSinger> showlist = new ObservableCollection<ShowSinger>();
            //召唤URL访问
            string rq =HttpUtils.Ins.GET(EndPoint.SingerAddress, mStr);
            if (!ValidHelper.IsNull(rq))
            {
                showlist = this.GetList(rq, out pageCount);
            }
            return showlist;
        }
        /// <summary>
        /// 根据id获取歌星信息
        /// </summary>
        /// <param name="ids">歌星ids</param>
        public List<Singer> GetSingerInfoById(string ids,int depot)
        {
            // An empty ids value returns null without any request, whereas a rejected or empty
            // reply returns an empty list, so callers can tell the two apart.
            if (ValidHelper.IsNull(ids))
            {
                return null;
            }
            List<Parameter> nvc = new List<Parameter> { };
            nvc.Add(new Parameter("appid", AuthApp.AppID));
            nvc.Add(new Parameter("op", "getsingerinfobyid"));
            nvc.Add(new Parameter("depot",depot));
            // ids is sent unchanged as the single id parameter.
            nvc.Add(new Parameter("id", ids));
            var mStr = HttpUtils.Ins.ParamSign(nvc,AuthApp.AppKey);
            //召唤URL访问
            string rq = HttpUtils.Ins.GET(EndPoint.SingerAddress, mStr);
            if (!ValidHelper.IsNull(rq))
            {
                JsonResult<Singer> jresult = JsonHelper.DeserializeObject<JsonResult<Singer>>(rq);
                if (jresult.code == 1 && jresult.result != null && jresult.result.matches != null)
                {
                    // The Singer models are returned as parsed, without the local-time formatting
                    // and numbering that GetList applies.
                    return jresult.result.matches;
                }
            }
            return new List<Singer> { };
        }
    }
}
