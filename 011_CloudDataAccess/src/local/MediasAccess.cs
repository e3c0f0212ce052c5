/*
 * Reads and checks karaoke song data, file locations and play counts through the shared
 * DataBaseCommon.Int helper. Each method builds one query and, when it takes parameters, sends
 * them as SqlParameter if DataBaseCommon.Int.dbtype is 1 and as MySqlParameter otherwise. Queries
 * using TOP get a LIMIT form for the MySQL side. Results come back as booleans, single strings,
 * Medias objects or dictionaries keyed by serial number or media id. The methods share no state
 * and need no call order beyond the helper already pointing at a database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.ShowModels.local;
using Common.com;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data;
using MySql.Data.MySqlClient;

namespace Cloud.DataAccess.local
{
    /// <summary>
    /// 卡拉OK的数据库访问类。
    /// </summary>
    public class MediasAccess
    {
        /// <summary>
        /// 判断音乐是否存在
        /// </summary>
        /// <param name="musicno"></param>
        /// <returns></returns>
        public bool MusicExists(string musicno)
        {
            // Only rows with Music_State 1 and Music_Operation 2 are counted, so a song that
            // exists in any other state reports false.
            string sql = "select  count(1) from Cloud_MusicInfo where Music_State=1 and Music_Operation=2 and Music_No=@no";
            // A dbtype of 1 takes the SqlParameter branch; every other value, not just 2, takes
            // the MySqlParameter branch with the same SQL text.
            if (DataBaseCommon.Int.dbtype == 1)
            {
                return DataBaseCommon.Int.Exists(sql, new SqlParameter[] { new SqlParameter("@no", musicno) });
            }
            else
            {
                return DataBaseCommon.Int.Exists(sql, new MySqlParameter[] { new MySqlParameter("@no", musicno) });
            }
        } 
         /// <summary>
        /// 判断音乐是否存在
        /// </summary>
        /// <param name="musicno"></param>
        /// <returns></returns>
        public bool CloudMusicExists(string musicno)
        {
            // Unlike MusicExists, this checks the cloud_music table with no state filter, so any
            // row with the number counts.
            string sql = "select count(1) from cloud_music where music_no=@no";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                return DataBaseCommon.Int.Exists(sql, new SqlParameter[] { new SqlParameter("@no", musicno) });
            }
            else
            {
                return DataBaseCommon.Int.Exists(sql, new MySqlParameter[] { new MySqlParameter("@no", musicno) });
            }
        }
        /// <summary>
        /// 判断音乐当前版本是否为最新版本
        /// </summary>
        /// <param name="musicno"></param>
        /// <returns></returns>
        public bool GetMusicVersion(string musicno)
        {
            // The left join keeps the song row even when Cloud_MusicVerison has no entry for it,
            // so Music_Version can come back empty. Only the first row is read.
            string sql = "select m.Music_No,m.Music_LastVersion,v.Music_Version from Cloud_music m left join Cloud_MusicVerison  v on m.Music_No=v.Music_No where m.music_no=@no";
            DataTable dt = new DataTable();
            if (DataBaseCommon.Int.dbtype == 1)
            {
                dt = DataBaseCommon.Int.Query(sql, new SqlParameter[] { new SqlParameter("@no", musicno) }).Tables[0];
            }
            else
            {
                dt = DataBaseCommon.Int.Query(sql, new MySqlParameter[] { new MySqlParameter("@no", musicno) }).Tables[0];
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                string versioncode = ValidHelper.ToStr(dt.Rows[0]["Music_LastVersion"]);
                string curversion = ValidHelper.ToStr(dt.Rows[0]["Music_Version"]);
                // A missing value on either side ends in false rather than an exception from the
                // Version constructor.
                if (!ValidHelper.IsNull(curversion) && !ValidHelper.IsNull(versioncode))
                {
                    // Appending ".0" turns "1.2" into "1.2.0" and a bare "3" into "3.0", which
                    // Version can parse; the same suffix on both sides keeps the comparison fair.
                    // For example, "1.2" against "1.2" gives 1.2.0 == 1.2.0 and returns true.
                    Version version = new Version(versioncode + ".0");
                    Version currents = new Version(curversion + ".0");
                    // Only exact equality counts as current; a local version newer or older than
                    // Music_LastVersion both return false.
                    if (currents.CompareTo(version) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public string GetMusicDownPath(int musicId)
        {
            // The integer argument is bound to @id and compared against Music_No; an empty string
            // is returned when no row matches.
            string sql = "select Music_DownPath from Cloud_Music where Music_No=@id";
            DataTable dt = new DataTable();
            if (DataBaseCommon.Int.dbtype == 1)
            {
                dt = DataBaseCommon.Int.Query(sql, new SqlParameter[] {new SqlParameter("@id",musicId) }).Tables[0];
            }
            else
            {
                dt = DataBaseCommon.Int.Query(sql, new MySqlParameter[] {new MySqlParameter("@id",musicId) }).Tables[0];
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                return ValidHelper.ToStr(dt.Rows[0]["Music_DownPath"]);
            }
            return "";
        }
        /// <summary>
        /// 获取指定歌曲
        /// </summary>
        /// <param name="mediaserialno"></param>
        /// <returns></returns>
        public Medias GetMedias(string mediaserialno)
        {
            // Only the first matching row is used if the serial number appears more than once.
            string sql = "select Media_IsReserved4,Media_Manage_Id, Media_Id, Media_SerialNo, Media_Name from medias where media_serialno=@no";
            DataTable dt = new DataTable();
            if (DataBaseCommon.Int.dbtype == 1)
            {
                dt = DataBaseCommon.Int.Query(sql, new SqlParameter[] { new SqlParameter("@no", mediaserialno) }).Tables[0];
            }
            else
            {
                dt = DataBaseCommon.Int.Query(sql, new MySqlParameter[] { new MySqlParameter("@no", mediaserialno) }).Tables[0];
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                // Each numeric field falls back to -1 when TryToInt cannot convert it. groupid is
                // read from the Media_IsReserved4 column.
                return new Medias()
                {
                    groupid = ValidHelper.TryToInt(dr["Media_IsReserved4"], -1),
                    manageid = ValidHelper.TryToInt(dr["Media_Manage_Id"], -1),
                    mediaid = ValidHelper.TryToInt(dr["Media_Id"], -1),
                    mediano = ValidHelper.ToStr(dr["Media_SerialNo"]),
                    medianame = ValidHelper.ToStr(dr["Media_Name"])
                };
            }
            else
            {
                // Callers must handle null for an unknown serial number.
                return null;
            }
        }
        /// <summary>
        /// 获取歌曲对应的FileName
        /// </summary>
        /// <param name="manageid"></param>
        /// <returns></returns>
        public string GetMediaFileName(int manageid)
        {
            // One manage id can have several file rows; the first row the database returns is
            // used, with no ORDER BY to fix which.
            string sql = "select MediaFile_Name from MediaFiles where MediaFile_MediaManage_ID=@id";
            DataTable dt = new DataTable();
            if (DataBaseCommon.Int.dbtype == 1)
            {
                dt = DataBaseCommon.Int.Query(sql, new SqlParameter[] { new SqlParameter("@id", manageid) }).Tables[0];
            }
            else
            {
                dt = DataBaseCommon.Int.Query(sql, new MySqlParameter[] { new MySqlParameter("@id", manageid) }).Tables[0];
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0]["MediaFile_Name"].ToString();
            }
            return "";
        }
        /// <summary>
        /// 获取线上歌曲
        /// </summary>
        /// <param name="isMain">是否是主机组</param>
        /// <returns></returns>
        public List<MediaFiles> GetServerMediasFile(int isMain)
        {
            List<MediaFiles> filelist = new List<MediaFiles>();
            // Joins songs to their files and the servers holding them. It keeps karaoke songs
            // only, on servers whose main-group flag equals isMain, with files registered before
            // the cutoff.
            string sql = "select distinct Media_ID,Media_SerialNo,Media_Name,MediaFile_Name,FileServer_Group_ID from medias inner join MediaFiles on Media_Manage_ID= MediaFile_MediaManage_ID inner join fileservers on mediafile_serverid=fileserver_ID where media_iskaraok=1 and FileServer_IsMainGroup=@ismain  and MediaFile_RegisterTime<@time";
            DataTable dt = new DataTable();
            if (DataBaseCommon.Int.dbtype == 1)
            {
                // The cutoff is five days before now, so files registered in the last five days
                // are left out.
                dt = DataBaseCommon.Int.Query(sql, new SqlParameter[] { new SqlParameter("@ismain", isMain),new SqlParameter("@time",System.DateTime.Now.AddDays(-5)) }).Tables[0];
            }
            else
            {
                dt = DataBaseCommon.Int.Query(sql, new MySqlParameter[] { new MySqlParameter("@ismain", isMain), new MySqlParameter("@time", System.DateTime.Now.AddDays(-5)) }).Tables[0];
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // MediaNo is parsed from Media_SerialNo as an integer and becomes -1 for a
                    // serial that is not numeric. A missing group id becomes 0.
                    filelist.Add(new MediaFiles
                    {
                        MediaID = ValidHelper.TryToInt(dr["Media_ID"], -1),
                        MediaNo = ValidHelper.TryToInt(dr["Media_SerialNo"], -1),
                        MediaName = ValidHelper.ToStr(dr["Media_Name"]),
                        MediaFileName = ValidHelper.ToStr(dr["MediaFile_Name"]),
                        GroupId = ValidHelper.TryToInt(dr["FileServer_Group_ID"],0)
                    });
                }
            }
            return filelist;
        }
        /// <summary>
        /// 获取线上歌曲
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetServerMedias()
        {
            // The query has no parameters, so the same SQL text goes to either database type.
            string sql = "select distinct Media_serialNo from medias";
            DataTable dt = DataBaseCommon.Int.Query(sql).Tables[0];
            Dictionary<string,string> dic = new Dictionary<string,string>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // The dictionary serves as a set of serial numbers. Values are always empty
                    // strings, and duplicate serials collapse onto one key.
                    dic[ValidHelper.ToStr(dr["Media_serialNo"])] = "";
                }
            }
            return dic;
        }

        /// <summary>
        /// 获取线上歌曲
        /// </summary>
        /// <param name="groupid"></param>
        /// <returns></returns>
        public Dictionary<string,MediaFiles> GetServerMediaFileByGroup(int groupid)
        {
            Dictionary<string,MediaFiles> dic = new Dictionary<string,MediaFiles>();
            // Uses only the first file server of the group that TOP 1 returns. It keeps files
            // registered more than ten days ago whose serial lies between '6000000' and '9000000'.
            // That bound compares strings character by character, which matches numeric order only
            // for seven-digit serials.
            string sql = "select distinct Media_ID,Media_SerialNo,Media_Name,MediaFile_Name,MediaFile_RegisterTime from medias inner join MediaFiles on Media_Manage_ID= MediaFile_MediaManage_ID where Media_iskaraok=1 and MediaFile_serverID in(select top 1 FileServer_Id from FileServers where FileServer_Group_ID=@groupid)  and MediaFile_RegisterTime<@time and Media_SerialNo between '6000000' and '9000000'";
            DataTable dt = new DataTable();
            if (DataBaseCommon.Int.dbtype == 1)
            {
                dt = DataBaseCommon.Int.Query(sql, new SqlParameter[] { new SqlParameter("@groupid", groupid), new SqlParameter("@time", System.DateTime.Now.AddDays(-10)) }).Tables[0];
            }
            else
            {
                // MySQL rejects LIMIT directly inside an IN subquery, so the LIMIT 1 is wrapped in
                // a derived table named t.
                sql = "select distinct Media_ID,Media_SerialNo,Media_Name,MediaFile_Name,MediaFile_RegisterTime from medias inner join MediaFiles on Media_Manage_ID= MediaFile_MediaManage_ID where Media_iskaraok=1 and MediaFile_serverID in ( select t.FileServer_Id from (select  FileServer_Id from FileServers where FileServer_Group_ID=@groupid limit 1) as t) and MediaFile_RegisterTime<@time and Media_SerialNo between '6000000' and '9000000'";
                dt = DataBaseCommon.Int.Query(sql, new MySqlParameter[] {new MySqlParameter("@groupid",groupid), new MySqlParameter("@time", System.DateTime.Now.AddDays(-10)) }).Tables[0];
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // DISTINCT still returns one row per file name and register time, so a serial
                    // can appear several times. Each later row overwrites the earlier entry, and
                    // the last row returned wins.
                    dic[ValidHelper.ToStr(dr["Media_SerialNo"])]=new MediaFiles
                    {
                        MediaID = ValidHelper.TryToInt(dr["Media_ID"], -1),
                        MediaNo = ValidHelper.TryToInt(dr["Media_SerialNo"], -1),
                        MediaName = ValidHelper.ToStr(dr["Media_Name"]),
                        MediaFileName = ValidHelper.ToStr(dr["MediaFile_Name"]),
                        MediaFiles_RegisterTime = ValidHelper.TryToDateTime(dr["MediaFile_RegisterTime"])
                    };
                }
            }
            return dic;
        }

        /// <summary>
        /// 获取线上歌曲菜单顺序{type 0单日，1总量}
        /// </summary>
        /// <param name="day"></param>
        /// <returns></returns>
        public Dictionary<int, int> GetMediaOrder(int day,int deltype=0)
        {
            Dictionary<int, int> dic = new Dictionary<int, int>();
            // Only zero or negative day values are queried; any positive value returns an empty
            // dictionary at once.
            if (day >0)
            {
                return dic;
            }
            // Sums the order counts per media id over the window from now plus day (a past time
            // for negative day) up to now.
            string sql = "select MediaOrder_Media_ID,SUM(MediasOrder_MediasOrderCount) MediasOrder_MediasOrderCount ,COUNT(1) days from MediasOrder where  MediaOrder_Time between @b and @e  group by MediaOrder_Media_ID";
            DataTable dt = new DataTable();
            if (DataBaseCommon.Int.dbtype == 1)
            {
                dt = DataBaseCommon.Int.Query(sql, new SqlParameter[] { new SqlParameter("@b", System.DateTime.Now.AddDays(day)), new SqlParameter("@e", System.DateTime.Now) }).Tables[0];
            }
            else
            {
                dt = DataBaseCommon.Int.Query(sql, new MySqlParameter[] { new MySqlParameter("@b", System.DateTime.Now.AddDays(day)), new MySqlParameter("@e", System.DateTime.Now) }).Tables[0];
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // Integer division gives a per-day average that rounds down. For example, day
                    // -7 with a summed count of 140 gives 20, and a sum of 15 gives 2.
                    // Convert.ToInt32 throws if the count text is not a number.
                    int temCounts = Convert.ToInt32(dr["MediasOrder_MediasOrderCount"].ToString())/Math.Abs(day);
                    // A deltype of 1 replaces the average with the plain total, so 140 stays 140.
                    if (deltype == 1)
                        temCounts = Convert.ToInt32(dr["MediasOrder_MediasOrderCount"].ToString());
                    dic[Convert.ToInt32(dr["MediaOrder_Media_ID"].ToString())] = temCounts;
                }
            }
            return dic;
        }

        /// <summary>
        /// 历史纪录应播放量
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, int> GetMediasOrderHistory()
        {
            Dictionary<int, int> dic = new Dictionary<int, int>();
            // No time filter is applied: this sums every history row per media id and returns
            // totals, not per-day averages.
            string sql = "select MediaOrder_Media_ID,SUM(MediasOrder_MediasOrderCount) MediasOrder_MediasOrderCount ,COUNT(1) days from MediasOrderHistory    group by MediaOrder_Media_ID";
            DataTable dt = DataBaseCommon.Int.Query(sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    int temCounts = Convert.ToInt32(dr["MediasOrder_MediasOrderCount"].ToString());
                    dic[Convert.ToInt32(dr["MediaOrder_Media_ID"].ToString())] = temCounts;
                }
            }
            return dic;
        }


        public bool GetZhuMove()
        {

            // Fetches only the oldest MediasOrder time; the dbtype 2 branch uses LIMIT 1 in place
            // of TOP 1.
            string sql = "select top 1 MediaOrder_Time from MediasOrder order by MediaOrder_Time asc";
            if (DataBaseCommon.Int.dbtype == 2)
            {
                sql = "select  MediaOrder_Time from MediasOrder order by MediaOrder_Time asc limit 1";
            }
            DataTable dt = DataBaseCommon.Int.Query(sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                DateTime today = DateTime.Now;
                // Wrapping Ticks in TimeSpan and subtracting gives the same span as subtracting
                // the DateTimes. Duration makes it positive, so a stored time in the future is
                // measured the same way.
                TimeSpan ts_today = new TimeSpan(today.Ticks);
                DateTime before_day = Common.com.ValidHelper.TryToDateTime(dt.Rows[0][0]);
                TimeSpan ts_before_day = new TimeSpan(before_day.Ticks);
                TimeSpan ts_result = ts_today.Subtract(ts_before_day).Duration();
                // Days counts whole days only. An oldest record 10 days and 23 hours old gives 10
                // and returns false; it must be at least 11 full days old. An empty table also
                // returns false.
                if (ts_result.Days > 10)
                    return true;

            }
            return false;
        }
        /// <summary>
        /// 获取线上歌曲 
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, MediaClick> GetMediaOrderList()
        {
            Dictionary<int, MediaClick> dic = new Dictionary<int, MediaClick>();
            // Takes the 200 highest-count order rows for yesterday. The 200 limit applies before
            // rows are merged by serial, so the result can hold fewer than 200 songs.
            string sql = " select top 200  Media_SerialNo,MediaOrder_Time,MediasOrder_mediasOrderCount from Mediadetails inner join MediasOrder on MediaOrder_Media_ID=Media_ID  where MediaOrder_Time between @btime and @etime   order by MediasOrder_MediasOrderCount desc";
            DataTable dt = new DataTable();
            if (DataBaseCommon.Int.dbtype == 1)
            {
                // The bounds are yesterday's date at midnight and the same date at 23:59:59, sent
                // as strings, so the window covers exactly one calendar day.
                dt = DataBaseCommon.Int.Query(sql, new SqlParameter[] { new SqlParameter("@btime", System.DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd")), new SqlParameter("@etime", System.DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 23:59:59")) }).Tables[0];
            }
            else
            {
                sql = " select   Media_SerialNo,MediaOrder_Time,MediasOrder_mediasOrderCount from Mediadetails inner join MediasOrder on MediaOrder_Media_ID=Media_ID  where MediaOrder_Time between @btime and @etime   order by MediasOrder_MediasOrderCount desc limit 200";
                dt = DataBaseCommon.Int.Query(sql, new MySqlParameter[] { new MySqlParameter("@btime", System.DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd")), new MySqlParameter("@etime", System.DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 23:59:59")) }).Tables[0];
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    DateTime time =Common.com.ValidHelper.TryToDateTime(dr["MediaOrder_Time"]);
                    int count =Common.com.ValidHelper.TryToInt(dr["MediasOrder_mediasOrderCount"],-1);
                    // A serial that is not numeric becomes -1, so all such rows merge into one
                    // entry keyed -1.
                    int mediano=Common.com.ValidHelper.TryToInt(dr["Media_SerialNo"],-1);
                    // The first row for a serial sets click_times. Rows arrive in descending count
                    // order, so that time comes from its highest-count row.
                    if (!dic.Keys.Contains(mediano))
                    {
                        dic[mediano]=new MediaClick
                        {
                            click_times=time,
                            click_mediano=mediano,
                            click_count=count
                        };
                    }
                    else
                    {
                        MediaClick clicker = dic[mediano];
                        clicker.click_count += count;
                        // Writing the entry back keeps the added count whether MediaClick is a
                        // class or a struct.
                        dic[mediano] = clicker;
                    }
                }
            }
            return dic;
        }
        /// <summary>
        /// 获取线上歌曲数目
        /// </summary>
        /// <returns></returns>
        public int GetMediasCount()
        {
            string sql = "select COUNT(*) from Medias";
            // Counts every row in Medias with no karaoke or state filter. -1 is the fallback
            // passed to TryToInt when the result cannot be read as an integer.
            return Common.com.ValidHelper.TryToInt(DataBaseCommon.Int.GetSingle(sql), -1);
        }
    }
}
