using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Cloud.ShowModels.local;
using Common.cache;
using Common.com;
using MySql.Data.MySqlClient;

namespace Cloud.DataAccess
{
    /// <summary>
    /// 服务端(引擎/IIS服务)用到的数据: 卡拉OK版本, 媒体表, 加歌记录表 Cloud_MusicRecord,
    /// 时时下载的 Redis 队列, 云端推送歌曲列表, 导入歌曲的存储过程。
    /// </summary>
    public class IISAccess
    {
        RedisList Redis_list = new RedisList(2);
        RedisString Redis_str = new RedisString(2);

        /// <summary>
        /// 正在下载的列表, 每项的下载信息(json)存在 "AlwayDown:{no}" 下
        /// </summary>
        string AlwayDownKey = "AlwayDown";

        /// <summary>
        /// 需要处理的编号: 队列 0 等待下载, 队列 1 下载完成等待移动
        /// </summary>
        string NeedDownKey = "AlwayNeedDown:{0}";

        #region 卡拉OK版本

        /// <summary>
        /// 卡拉OK(机顶盒)版本, 读不到或不是版本号时返回 defaultVer
        /// </summary>
        public string ShowKaraokVer(string defaultVer)
        {
            try
            {
                DataSet ds = DataBaseCommon.Int.RunProcedure("sp_ReadNewKaraokVersion", null, "ds");
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    string ver = ValidHelper.ToStr(ds.Tables[0].Rows[0]["KaraokVersion"]).Trim();
                    Version v;
                    if (Version.TryParse(ver, out v))
                    {
                        return ver;
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.DEBUG("CloudDataAccess", "IISAccess.ShowKaraokVer", ex.Message);
            }
            return defaultVer;
        }

        /// <summary>
        /// 卡拉OK版本是否不低于 ver; 读不到版本时返回 unknown
        /// </summary>
        public bool GetKaraokVersions(string ver, bool unknown)
        {
            string karaokver = ShowKaraokVer("");
            if (ValidHelper.IsNull(karaokver))
            {
                return unknown;
            }
            return new Version(karaokver).CompareTo(new Version(ver)) >= 0;
        }

        /// <summary>
        /// 点播皮肤是否带电影: 卡拉OK库里有 movie 表
        /// </summary>
        public bool GetSkinBool()
        {
            try
            {
                return DataBaseCommon.Int.TabExists("movie");
            }
            catch (Exception ex)
            {
                ClassLoger.DEBUG("CloudDataAccess", "IISAccess.GetSkinBool", ex.Message);
            }
            return false;
        }

        #endregion

        #region 媒体表

        /// <summary>
        /// 媒体表中是否已有该编号
        /// </summary>
        public bool BoolMediasInfo(string no)
        {
            string sql = "select count(1) from medias where Media_SerialNo=@no";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                return DataBaseCommon.Int.Exists(sql, new SqlParameter("@no", no));
            }
            else
            {
                return DataBaseCommon.Int.Exists(sql, new MySqlParameter("@no", no));
            }
        }

        /// <summary>
        /// 媒体表中已加载的歌曲编号
        /// </summary>
        public List<int> GetLocalMediasNo()
        {
            List<int> list = new List<int>();
            DataTable dt = DataBaseCommon.Int.Query("select Media_SerialNo from medias").Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                int no = ValidHelper.TryToInt(dr[0], 0);
                if (no > 0)
                {
                    list.Add(no);
                }
            }
            return list;
        }

        #endregion

        #region 加歌记录 Cloud_MusicRecord

        /// <summary>
        /// 记录表: 编号 → 保存路径
        /// </summary>
        public Dictionary<string, string> GetMusicRecordList()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            DataTable dt = DataBaseCommon.Int.Query("select R_No,R_MusicSavePath from Cloud_MusicRecord").Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                dic[ValidHelper.ToStr(dr["R_No"])] = ValidHelper.ToStr(dr["R_MusicSavePath"]);
            }
            return dic;
        }

        public int InsertMusicRecord(MusicRecord model)
        {
            string sql = "insert into Cloud_MusicRecord(R_No,R_State,R_MusicSavePath,R_GroupId) values(@no,@state,@path,@groupid)";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                return DataBaseCommon.Int.ExecuteSql(sql, new SqlParameter[]{
                    new SqlParameter("@no",model.R_No),
                    new SqlParameter("@state",model.R_State),
                    new SqlParameter("@path",model.R_MusicSavePath),
                    new SqlParameter("@groupid",model.R_GroupId)
                });
            }
            else
            {
                return DataBaseCommon.Int.ExecuteSql(sql, new MySqlParameter[]{
                    new MySqlParameter("@no",model.R_No),
                    new MySqlParameter("@state",model.R_State),
                    new MySqlParameter("@path",model.R_MusicSavePath),
                    new MySqlParameter("@groupid",model.R_GroupId)
                });
            }
        }

        public int DeleteMusicRecord(string no)
        {
            string sql = "delete from Cloud_MusicRecord where R_No=@no";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                return DataBaseCommon.Int.ExecuteSql(sql, new SqlParameter("@no", no));
            }
            else
            {
                return DataBaseCommon.Int.ExecuteSql(sql, new MySqlParameter("@no", no));
            }
        }

        #endregion

        #region 时时下载队列 (Redis)

        /// <summary>
        /// 记下正在下载的歌曲和它的下载信息, 同一编号只留一项
        /// </summary>
        public void AddDown(string no, string json)
        {
            try
            {
                Redis_list.LRem(AlwayDownKey, AlwayDownKey + ":" + no);
                Redis_list.LPush(AlwayDownKey, AlwayDownKey + ":" + no);
                Redis_str.set(AlwayDownKey + ":" + no, json);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudDataAccess", "IISAccess.AddDown", ex.Message);
            }
        }

        public void RemoveDown(string no)
        {
            try
            {
                Redis_list.LRem(AlwayDownKey, AlwayDownKey + ":" + no);
                Redis_str.Del(AlwayDownKey + ":" + no);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudDataAccess", "IISAccess.RemoveDown", ex.Message);
            }
        }

        /// <summary>
        /// 正在下载的歌曲的下载信息(json)
        /// </summary>
        public List<string> GetDownList()
        {
            List<string> list = new List<string>();
            try
            {
                foreach (string key in Redis_list.LRange(AlwayDownKey, 0, -1))
                {
                    string json = Redis_str.get(key);
                    if (!ValidHelper.IsNull(json))
                    {
                        list.Add(json);
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudDataAccess", "IISAccess.GetDownList", ex.Message);
            }
            return list;
        }

        /// <summary>
        /// 加入队列 (0 等待下载, 1 等待移动), 同一编号只留一项
        /// </summary>
        public void AddNeedDown(string no, int type)
        {
            try
            {
                Redis_list.LRem(string.Format(NeedDownKey, type), no);
                Redis_list.LPush(string.Format(NeedDownKey, type), no);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudDataAccess", "IISAccess.AddNeedDown", ex.Message);
            }
        }

        public void RemoveNeedDown(string no, int type)
        {
            try
            {
                Redis_list.LRem(string.Format(NeedDownKey, type), no);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudDataAccess", "IISAccess.RemoveNeedDown", ex.Message);
            }
        }

        /// <summary>
        /// 队列中的编号, 先加入的在前
        /// </summary>
        public List<string> GetNeedDownList(int type)
        {
            try
            {
                List<string> list = Redis_list.LRange(string.Format(NeedDownKey, type), 0, -1);
                list.Reverse();
                return list;
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudDataAccess", "IISAccess.GetNeedDownList", ex.Message);
            }
            return new List<string>();
        }

        /// <summary>
        /// 引擎启动时清空等待下载队列: 请求信息只在内存里, 重启后已不存在;
        /// 正在下载的列表和等待移动的队列保留
        /// </summary>
        public void DelAlwaykey()
        {
            try
            {
                Redis_list.Del(string.Format(NeedDownKey, 0));
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudDataAccess", "IISAccess.DelAlwaykey", ex.Message);
            }
        }

        #endregion

        #region 云端推送列表

        /// <summary>
        /// 某天推送的空记录歌曲编号, 失败返回 null
        /// </summary>
        public List<string> PushMusicList(int depot, string dogname, string date)
        {
            List<Parameter> plist = new List<Parameter>();
            plist.Add(new Parameter("appid", AuthApp.AppID));
            plist.Add(new Parameter("op", "getpushmusiclist"));
            plist.Add(new Parameter("depot", depot));
            plist.Add(new Parameter("dogname", dogname));
            plist.Add(new Parameter("date", date));
            return GetPushList(plist);
        }

        /// <summary>
        /// 某天推送下载的歌曲编号, 失败返回 null
        /// </summary>
        public List<string> PushDownMusicNoList(int depot, string dogname, string date)
        {
            List<Parameter> plist = new List<Parameter>();
            plist.Add(new Parameter("appid", AuthApp.AppID));
            plist.Add(new Parameter("op", "getpushdownmusicnolist"));
            plist.Add(new Parameter("depot", depot));
            plist.Add(new Parameter("dogname", dogname));
            plist.Add(new Parameter("date", date));
            return GetPushList(plist);
        }

        /// <summary>
        /// 推送给门店下载的歌曲编号, 失败返回 null
        /// </summary>
        public List<string> PushDownMusicList(int storeid, string dogname)
        {
            List<Parameter> plist = new List<Parameter>();
            plist.Add(new Parameter("appid", AuthApp.AppID));
            plist.Add(new Parameter("op", "getpushdownmusiclist"));
            plist.Add(new Parameter("storeid", storeid));
            plist.Add(new Parameter("dogname", dogname));
            return GetPushList(plist);
        }

        private List<string> GetPushList(List<Parameter> plist)
        {
            try
            {
                string p = HttpUtils.Ins.ParamSign(plist, AuthApp.AppKey);
                string ret = HttpUtils.Ins.GET(EndPoint.MusicAddress, p, 5000 * 2, null);
                if (!ValidHelper.IsNull(ret))
                {
                    JsonT<List<string>> jr = JsonHelper.DeserializeObject<JsonT<List<string>>>(ret);
                    if (jr.code == 1)
                    {
                        return jr.result ?? new List<string>();
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudDataAccess", "IISAccess.GetPushList", ex.Message);
            }
            return null;
        }

        #endregion

        #region 存储过程

        /// <summary>
        /// 把文件路径登记到媒体 (cloud_sp_modifymediainfo)
        /// </summary>
        public int ModifymeidiaInfo(int groupid, int no, string path)
        {
            int rows = 0;
            try
            {
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    SqlParameter[] p ={
                                 new SqlParameter("@groupid",groupid),
                                 new SqlParameter("@serialno",no),
                                 new SqlParameter("@filepath",path)
                             };
                    DataBaseCommon.Int.RunProcedure("cloud_sp_modifymediainfo", p, out rows);
                }
                else
                {
                    MySqlParameter[] p ={
                                 new MySqlParameter("@groupid",groupid),
                                 new MySqlParameter("@serialno",no),
                                 new MySqlParameter("@filepath",path)
                             };
                    DataBaseCommon.Int.RunProcedure("cloud_sp_modifymediainfo", p, out rows);
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudDataAccess", "IISAccess.ModifymeidiaInfo", ex.Message);
            }
            return rows;
        }

        /// <summary>
        /// 导入歌曲到卡拉OK库 (Cloud_Sp_ImportMusic, 只有 SQL Server; MySQL 走 LinuxMediaAccess)
        /// </summary>
        public void CloudSpImportMusic(int mid, string musicNo, string serverIp, int groupid, string path, int isnormal)
        {
            try
            {
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    SqlParameter[] p = new SqlParameter[]{
                                new SqlParameter("@serverIp",serverIp),
                                new SqlParameter("@mid",mid),
                                new SqlParameter("@group_id",groupid),
                                new SqlParameter("@filepath",path),
                                new SqlParameter("@musicNo",musicNo),
                                new SqlParameter("@isnormal",isnormal),
                            };
                    int rows;
                    DataBaseCommon.Int.RunProcedure("Cloud_Sp_ImportMusic", p, out rows);
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudDataAccess", "IISAccess.CloudSpImportMusic", ex.Message);
            }
        }

        #endregion
    }
}
