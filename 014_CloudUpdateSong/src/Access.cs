/*
 * Data access for a cloud song-sync service: one shared instance holds a SQL Server connection
 * string, loads name/value settings and the file-server list from the database, and exposes typed
 * settings derived from them. Callers set ConnectionString and then call ReadSetting before
 * reading any setting property or calling ChectSetting, because the properties read dict_set and
 * fall back to defaults while it is null. Query and ExecuteSql open a new connection for every
 * call, copy the parameters, swallow errors and report failure as null or -1. The other methods
 * are thin wrappers that use them, or their own commands, to select, insert or update song,
 * material, move, import, OS and content-log rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Cloud.UpdateSong
{
   public class Access
    {
        /// <summary>
        /// Holds the single instance, created on the first read of Instance; the constructor is
        /// private, so every caller shares one ConnectionString, dict_set and dict_server.
        /// </summary>
        static Access _instance = null;
        public static Access Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Access();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Must be set before ReadSetting or any query. When it is empty, ReadSetting skips the
        /// settings table, but GetFileServer still runs; Query then fails, returns null, and
        /// dict_server ends up empty.
        /// </summary>
        public string ConnectionString = string.Empty;
        /// <summary>
        /// Starts at 0 and is exposed read-only through GroupId.
        /// </summary>
        int _groupid = 0;//云服务器所属组

        private Access()
        {
        }

        /// <summary>
        /// 读取程序配置信息
        /// </summary>
        public void ReadSetting()
        {
            // Only the settings load is guarded here; GetFileServer below runs outside this try.
            try
            {
                // dict_set is replaced on every call, so a reload drops keys that are no longer in
                // the table. It must exist before GetSetting, which writes into it.
                dict_set = new Dictionary<string, string>();
                if (!string.IsNullOrEmpty(ConnectionString))
                {
                    GetSetting();
                }
            }
            catch (Exception ex)
            {
                // A failure while loading settings is only logged; dict_set keeps whatever rows
                // were added before the exception.
                ClassLog.Log(ex.Message); 
            }
            // Query errors come back as an empty dictionary, but a conversion error on a
            // FileServers row is not caught here and propagates to the caller of ReadSetting.
            dict_server = GetFileServer();
        }

        /// <summary>
        /// 数据库歌源服务器信息
        /// </summary>
        public Dictionary<string,VideoServer> dict_server { get; set; }

        /// <summary>
        /// 数据库的参数配置表
        /// </summary>
        public Dictionary<string, string> dict_set { get; set; }
        /// <summary>
        /// 云端支持的歌曲格式，.MPG .TS
        /// </summary>
        public List<string> MusicExtension
        {
            get
            {
                List<string> list = new List<string>();
                // Used when the settings are not loaded or the key is absent.
                string set = ".mpg|.ts";
                if (dict_set != null && dict_set.Keys.Contains("云端支持的歌曲格式"))
                {
                    set = dict_set["云端支持的歌曲格式"];
                }
                // Entries are kept exactly as written, with no trimming or case change. For
                // example, ".mpg|.ts" gives [".mpg", ".ts"], and a stored empty value gives one
                // empty string.
                string[] sets = set.Split('|');
                foreach (string item in sets)
                {
                    list.Add(item);
                }
                return list;
            }
        }
        /// <summary>
        /// 配置服务器所属组
        /// </summary>
        public int GroupId
        {
            get
            {
                return _groupid;
            }
        }
        /// <summary>
        /// 云服务器歌曲下载路径,不同云服务器需配置为不同路径(如d:\c1\,d:\c2)
        /// </summary>
        public string DownPath
        {
            get
            {
                // Returns "" when the key is absent, which makes ChectSetting fail.
                if (dict_set != null && dict_set.Keys.Contains("云服务器下载目录"))
                {
                    string path = dict_set["云服务器下载目录"];
                    // Adds a trailing backslash so callers can append file names directly; "d:\c1"
                    // becomes "d:\c1\". A stored empty value becomes "\", which is not empty.
                    if (!path.EndsWith(@"\"))
                    {
                        path += @"\";
                    }
                    return path;
                }
                return "";
            }
        }
        /// <summary>
        /// 云服务器内网IP,必需配置，格式为：192.168.2.2
        /// </summary>
        public string HostIp
        {
            get
            {
                // Returned exactly as stored; no address format is checked.
                if (dict_set != null && dict_set.Keys.Contains("云服务器内网IP"))
                {
                    return dict_set["云服务器内网IP"];
                }
                return "";
            }
        }
        /// <summary>
        /// 云服务器模式，0:转码模式，1：导入模式
        /// </summary>
        public string ServerModel
        {
            get
            {
                // Returned as the raw stored string; only emptiness is checked, in ChectSetting.
                if (dict_set != null && dict_set.Keys.Contains("服务器模式"))
                {
                    return dict_set["服务器模式"];
                }
                return "";
            }
        }
        /// <summary>
        /// 云服务器状态，0：同步云模式，1：同步视频服模式
        /// </summary>
        public string ServerType
        {
            get
            {
                // Also sent as @serverType by UpdateDirveInfo.
                if (dict_set != null && dict_set.Keys.Contains("服务器类型"))
                {
                    return dict_set["服务器类型"];
                }
                return "";
            }
        }
        /// <summary>
        /// 视频服主组自动加歌歌曲存放路径
        /// </summary>
        public string MainPath
        {
            get
            {
                if (dict_set != null && dict_set.Keys.Contains("主组加歌目录"))
                {
                    // Uses the same trailing-backslash rule as DownPath, but ChectSetting only
                    // logs this value and does not require it.
                    string path = dict_set["主组加歌目录"];
                    if (!path.EndsWith(@"\"))
                    {
                        path += @"\";
                    }
                    return path;
                }
                return "";
            }
        }
        /// <summary>
        /// 视频服从组自动加歌歌曲存放路径
        /// </summary>
        public string FromPath
        {
            get
            {
                if (dict_set != null && dict_set.Keys.Contains("从组加歌目录"))
                {
                    // Uses the same trailing-backslash rule as DownPath; ChectSetting neither logs
                    // nor requires this value.
                    string path = dict_set["从组加歌目录"];
                    if (!path.EndsWith(@"\"))
                    {
                        path += @"\";
                    }
                    return path;
                }
                return "";
            }
        }
        /// <summary>
        /// 云服务器每天同步歌曲开始时间
        /// </summary>
        public int StartTime
        {
            get
            {
                // Convert.ToInt32 throws on non-numeric or out-of-range text, and the empty catch
                // turns that into 0. For example, "3" gives 3, while "3:00" and a missing key both
                // give 0.
                try
                {
                    if (dict_set != null && dict_set.Keys.Contains("开始时间"))
                    {
                        return Convert.ToInt32(dict_set["开始时间"]);
                    }
                }
                catch { }
                return 0;
            }
        }

        /// <summary>
        /// 云服务器每天同步歌曲结束时间
        /// </summary>
        public int EndTime
        {
            get
            {
                // Uses the same parsing as StartTime, so a missing or unparsable value and a real
                // 0 look the same.
                try
                {
                    if (dict_set != null && dict_set.Keys.Contains("结束时间"))
                    {
                        return Convert.ToInt32(dict_set["结束时间"]);
                    }
                }
                catch { }
                return 0;
            }
        }

        /// <summary>
        /// 检查云服务器配置参数
        /// </summary>
        /// <returns></returns>
        public bool ChectSetting()
        {
            bool isTrue = true;
            // Logs the derived values before validation, which makes empty or defaulted settings
            // visible in the log.
            ClassLog.Log(string.Format("groupid:{0} downpath:{1} hostip:{2} servermodel:{3} servertype:{4} mainpath:{5}",GroupId,DownPath,HostIp,ServerModel,ServerType,MainPath));
            // Only these four values are required; GroupId, MainPath and FromPath may be empty or
            // 0 and the check still passes.
            if (string.IsNullOrEmpty(DownPath) || string.IsNullOrEmpty(HostIp) ||  string.IsNullOrEmpty(ServerModel) || string.IsNullOrEmpty(ServerType))
            {
                isTrue = false;
            }
            return isTrue;
        }

        /// <summary>
        /// 读取歌源服务器信息
        /// </summary>
        Dictionary<string,VideoServer> GetFileServer()
        {
            Dictionary<string,VideoServer> dict = new Dictionary<string,VideoServer>();
            // Query returns null on failure, so a database error and an empty table both give an
            // empty dictionary.
            string strSql = "select * from FileServers";
            DataTable dt = Query(strSql, CommandType.Text);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // The dictionary is keyed by IP address, so when two rows share an IP the
                    // later one wins. A NULL group or main flag turns into "" and makes
                    // Convert.ToInt32 throw. IsMain keeps the raw integer, which other methods
                    // compare with 1 and 0.
                    dict[dr["FileServer_IpAddress"].ToString()] = new VideoServer() { VideoIP = dr["FileServer_IpAddress"].ToString(), GroupId = Convert.ToInt32(dr["FileServer_Group_ID"].ToString()), IsMain = Convert.ToInt32(dr["FileServer_IsMainGroup"].ToString()) };
                }
            }
            return dict;
        }

        /// <summary>
        /// 读取云端配置
        /// </summary>
        public void GetSetting()
        {
            // The rows are not ordered, so if a Setting_Name appears twice, whichever row comes
            // last sets the value.
            DataTable dt = Query("select * from Cloud_AppSetting",CommandType.Text);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // A NULL Setting_Value is stored as "" because DBNull.ToString returns an
                    // empty string.
                    dict_set[dr["Setting_Name"].ToString()] = dr["Setting_Value"].ToString();
                }
            }
        }

        /// <summary>
        /// 获取可以下载的流行曲目
        /// </summary>
        /// <returns></returns>
        public List<MusicInfo> GetCanDownMusic(string ip)
        {
            List<MusicInfo> list = new List<MusicInfo>();
            // The stored procedure picks songs for this server IP. A failed query and an empty
            // result both give an empty list.
            DataTable dt = Query("Cloud_Sp_GetAllCanUpdateMusic", CommandType.StoredProcedure, new SqlParameter("@serverIp", ip));
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // isreplace is parsed from the string form of the column: "True" or "False"
                    // map to 1 or 0, and other text such as "1" throws. Any conversion error
                    // propagates out of this method.
                    MusicInfo info = new MusicInfo()
                    {
                        SongNumber = dr["musicno"].ToString(),
                        MusicId = Convert.ToInt32(dr["mid"].ToString()),
                        savepath = dr["savepath"].ToString(),
                        name = dr["name"].ToString(),
                        actor = dr["actor"].ToString(),
                        isreplace =Convert.ToBoolean(dr["isreplace"].ToString())?1:0,
                        groupid=Convert.ToInt32(dr["groupid"].ToString())
                    };
                    list.Add(info);
                }
            }
            return list;
        }

        /// <summary>
        /// 获取可以下载的素材
        /// </summary>
        /// <returns></returns>
        public List<MaterialInfo> GetCanDownMaterial(string ip)
        {
            List<MaterialInfo> list = new List<MaterialInfo>();
            DataTable dt = Query("Cloud_Sp_GetCanUpdateMaterial", CommandType.StoredProcedure, new SqlParameter("@serverIp", ip));
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // Date keeps the column's string form, so its format depends on the column
                    // type and the current culture. A non-numeric type or mid throws and
                    // propagates.
                    list.Add(new MaterialInfo() { Date = dr["Createdate"].ToString(), SavePath = dr["savePath"].ToString(), FileName = dr["FileName"].ToString(), Version = dr["Version"].ToString(), FileType = Convert.ToInt32(dr["type"].ToString()), ID = Convert.ToInt32(dr["mid"].ToString()) });
                }
            }
            return list;
        }

        /// <summary>
        /// 云服务器通过预入库移动歌曲
        /// </summary>
        /// <returns></returns>
        public DataTable GetCanMoveInfo(VideoServer video)
        {
            // Only rows still in state 0 are candidates; ImportMoveMusic sets state 1 once a move
            // succeeds.
            string strSql = "select  top 100 * from cloud_canmove where state=0  and type=@type";
            // Servers that are not main are limited to their own group, while a main server sees
            // every group.
            if (video.IsMain == 0)
            {
                strSql += " and groupid=@groupid";
            }
            // The top 100 rows are picked and ordered inside the subquery before the mids already
            // logged for this IP are excluded, so the result can hold fewer than 100 rows.
            strSql = string.Format("select *from ({0} order by [order] desc,mid asc) a where mid not in(select mid from cloud_Movelog where ip=@ip)",strSql);

            // A main server (IsMain 1) queries type 0 and any other server queries type 1.
            // @groupid is always passed even when the filter was not appended.
            SqlParameter[] param = {new SqlParameter("@type", video.IsMain == 1 ? 0 : 1),
                new SqlParameter("@ip", video.VideoIP),
                new SqlParameter("@groupid", video.GroupId)};
            return Query(strSql, CommandType.Text, param);
        }

        /// <summary>
        /// 获取云端删除歌曲
        /// </summary>
        /// <returns></returns>
        public DataTable GetDeleteMusic(int groupid)
        {
            // Returns only state-1 rows with a non-null FilePath for the given group; on error it
            // returns null, not an empty table.
            string strSql = "select * from Cloud_DeleteMusic where groupID=@groupid and FilePath is not null and [state]=1";
            return Query(strSql, CommandType.Text, new SqlParameter("@groupid", groupid));
        }

        /// <summary>
        /// 获取nas服务器下载记录
        /// </summary>
        /// <param name="mid"></param>
        /// <returns></returns>
        public Dictionary<string,string> GetDownAddLog(int mid)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // Only rows with Import_Type 0 are read, which are the rows AddDownLog writes.
            string strSql = "select distinct import_mid,import_no,import_ip from Cloud_ServerImport where Import_Mid=@mid and Import_Type=0";
            DataTable dt = Query(strSql, CommandType.Text, new SqlParameter("@mid", mid));
            // Only null is checked; an empty table just runs the loop zero times.
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    dict[dr["import_ip"].ToString()] = string.Format("mid:{0} no:{1} ip:{2}",dr["import_mid"].ToString(),dr["import_no"].ToString(),dr["import_ip"].ToString()); 
                }
            }
            return dict;
        }

        /// <summary>
        /// 更新下载配置表
        /// </summary>
        /// <param name="mid"></param>
        /// <param name="no"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public int UpdateDownInfo(int mid, string no, string path)
        {
            // Returns the number of rows updated, 0 when no row matches mid and number, and -1 on
            // error.
            string strSql = "update Cloud_DownLoad set savepath=@path where music_Id=@mid and Music_No=@no";
            SqlParameter[] param ={new SqlParameter("@path",path),
                new SqlParameter("@no",no),
                new SqlParameter("@mid",mid)};
            return ExecuteSql(strSql, CommandType.Text, param);
        }

        /// <summary>
        /// 更新nas服务器下载记录
        /// </summary>
        /// <param name="mid"></param>
        /// <param name="no"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public int AddDownLog(int mid, string no, string ip)
        {
            // Import_Type is fixed at 0 so GetDownAddLog will find the row.
            string strSql = "insert into Cloud_ServerImport  (Import_Mid,Import_no,Import_Ip,Import_Type) values(@mid,@no,@ip,0)";
            SqlParameter[] param = {new SqlParameter("@mid",mid),
                                    new SqlParameter("@no",no),
                                    new SqlParameter("@ip",ip)};
            return ExecuteSql(strSql, CommandType.Text, param);
        }

        /// <summary>
        /// 视频服移动歌曲
        /// </summary>
        /// <param name="mid">mid</param>
        /// <param name="ip">云服务器ip</param>
        /// <returns></returns>
        public int AddMoveLog(int mid, string no, string ip)
        {
            // The time comes from this machine's clock. A row here excludes the mid from later
            // GetCanMoveInfo results for this IP.
            string strSql = "insert into Cloud_MoveLog (ip,mid,mno,[time]) values(@ip,@mid,@mno,@time)";
            SqlParameter[] param ={new SqlParameter("@ip",ip),
                                      new SqlParameter("@mid",mid),
                                      new SqlParameter("@mno",no),
                                      new SqlParameter("@time",DateTime.Now)
                                  };
            return ExecuteSql(strSql, CommandType.Text, param);
        }

        /// <summary>
        /// 获取视频服移动歌曲记录
        /// </summary>
        /// <param name="mid"></param>
        /// <returns></returns>
        public Dictionary<string,string> GetMoveLog(int mid)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // Same shape as GetDownAddLog: one text entry per IP, with the last row winning when
            // an IP appears more than once.
            string strSql = "select distinct mid,mno,ip from Cloud_MoveLog where mid=@mid";
            DataTable dt = Query(strSql, CommandType.Text, new SqlParameter("@mid", mid));
            if (dt!=null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    dict[dr["ip"].ToString()] = string.Format("mid:{0} no:{1} ip:{2}",dr["mid"].ToString(),dr["mno"].ToString(),dr["ip"].ToString()); 
                }
            }
            return dict;
        }

        /// <summary>
        /// 更新库入库状态(预入库)
        /// </summary>
        /// <param name="mid"></param>
        /// <param name="no"></param>
        /// <param name="videoServer"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public int ImportMusic(int mid, string no, VideoServer videoServer,string path)
        {
            // Any failure returns 0, including a missing settings key, an uninitialized dict_set
            // or a database error, so callers cannot tell it apart from a procedure that returned
            // 0.
            using (SqlConnection con = new SqlConnection(ConnectionString))
            {
                try
                {
                    using (SqlCommand com = new SqlCommand("Cloud_Sp_ImportMusic", con))
                    {
                        com.Parameters.Add(new SqlParameter("@serverIp", videoServer.VideoIP));
                        com.Parameters.Add(new SqlParameter("@group_id", videoServer.GroupId));
                        com.Parameters.Add(new SqlParameter("@musicNo", no));
                        com.Parameters.Add(new SqlParameter("@mid", mid));
                        // Reads the setting directly, so a missing key throws KeyNotFoundException
                        // and ends in the 0 result.
                        com.Parameters.Add(new SqlParameter("@isnormal", dict_set["库文件类型"]));
                        com.Parameters.Add(new SqlParameter("@filepath", path));
                        // Receives the procedure's RETURN value, which is read back after
                        // execution.
                        com.Parameters.Add(new SqlParameter("ReturnValue", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, 0, 0, String.Empty, DataRowVersion.Default, null));
                        com.CommandType = CommandType.StoredProcedure;
                        com.CommandTimeout = 60;
                        con.Open();
                        com.ExecuteNonQuery();
                        return (int)com.Parameters["ReturnValue"].Value;
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // The surrounding using also disposes the connection; closing twice is
                    // harmless.
                    con.Close();
                    con.Dispose();
                }
            }
            return 0; 
        }

        /// <summary>
        /// 更新库入库状态(正式入库)
        /// </summary> 
        /// <returns></returns>
        public int ImportMoveMusic(int mid, string no, VideoServer videoServer,string path)
        {
            // Unlike ImportMusic, this rethrows errors to the caller.
            using (SqlConnection con = new SqlConnection(ConnectionString))
            {
                try
                {
                    SqlCommand cmd = new SqlCommand("cloud_sp_modifymediainfo", con)
                    {
                        Parameters = { new SqlParameter("@groupid",videoServer.GroupId),
                        new SqlParameter("@serialno",no),
                        new SqlParameter("@filepath",path),
                        new SqlParameter("ReturnValue", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, 0, 0, String.Empty, DataRowVersion.Default, null)},
                        CommandType = CommandType.StoredProcedure,
                        CommandTimeout = 60
                    };
                    con.Open();
                    cmd.ExecuteNonQuery();
                    // A return value of 1 means the procedure reported success, and only then is
                    // the move queue updated.
                    int nretValue = (int)cmd.Parameters["ReturnValue"].Value;
                    if (nretValue == 1)
                    {
                        // Marks every Cloud_CanMove row with this mid as state 1, whatever its
                        // type or number. That takes it out of GetCanMoveInfo and puts it into
                        // GetCanDelMove. The two commands share a connection but no transaction,
                        // so if this update fails after the procedure succeeded, the exception
                        // reaches the caller.
                        SqlCommand updateMove = new SqlCommand("Update Cloud_CanMove set [State]=1 where mid=@mediaId", con)
                        {
                            Parameters = { new SqlParameter("@mediaId", mid)}
                        };
                        updateMove.ExecuteNonQuery();
                    }
                    return nretValue;
                }
                catch (Exception ex)
                {
                    // Errors from either command reach the caller; the finally block still closes
                    // the connection.
                    throw ex;
                }
                finally
                {
                    con.Close();
                    con.Dispose();
                }
            }
        }

        /// <summary>
        /// 更新素材入库信息
        /// </summary>
        /// <param name="info"></param>
        /// <param name="serverip"></param>
        /// <returns></returns>
        public int ImportMaterialLog(MaterialInfo info, string serverip)
        {
            // The material's FileName is sent as @no.
            SqlParameter[] param = { new SqlParameter("@serverIp", serverip),
                                   new SqlParameter("@mid", info.ID),
                                   new SqlParameter("@no", info.FileName),
                                   new SqlParameter("@version", info.Version),
                                   new SqlParameter("@date", info.Date)
                                   };
            // Returns the affected-row count from ExecuteSql, or -1 on error.
            return ExecuteSql("Cloud_Sp_ImportMaterial", CommandType.StoredProcedure, param);
        }

        /// <summary>
        /// 更新云端存储状态
        /// </summary>
        /// <param name="Ip"></param>
        /// <param name="dirve"></param>
        /// <param name="spaceSize"></param>
        /// <returns></returns>
        public int UpdateDirveInfo(string Ip, string dirve, string spaceSize)
        {
            // ServerType comes from the loaded settings, so it is "" until ReadSetting has run.
            SqlParameter[] param = { new SqlParameter("@serverIp", Ip),
                                   new SqlParameter("@driveInfo", dirve),
                                   new SqlParameter("@spaceSize", spaceSize),
                                   new SqlParameter("@serverType",ServerType)};
            return ExecuteSql("Cloud_Sp_UpdateSpaceRemind", CommandType.StoredProcedure, param);
        }

        /// <summary>
        /// 更新操作系统信息
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="version"></param>
        /// <param name="plat"></param>
        /// <param name="addressWidth"></param>
        /// <returns></returns>
        public int UpdateServerOs(string ip, string version, int plat, string addressWidth)
        {
            // Updates or inserts the row for this IP, then deletes OS rows whose IP is not in
            // FileServers. A call for an IP missing from FileServers therefore inserts its row and
            // removes it again in the same batch.
            string strSql = "if exists(select 1 from Cloud_ServerOS where osip=@ip)"
                        + " begin "
                        + " update Cloud_ServerOS set osver=@ver,osaw=@aw,osplat=@plat where osip=@ip"
                        + " end else "
                        + " begin"
                        + " insert into Cloud_ServerOS(osip,osver,osaw,osplat) values(@ip,@ver,@aw,@plat)"
                        + " end"
                        + " delete Cloud_ServerOS where osip not in(select FileServer_IpAddress from FileServers)";
            SqlParameter[] param = {new SqlParameter("@ip",ip),
                                      new SqlParameter("@ver",version),
                                      new SqlParameter("@aw",addressWidth),
                                      new SqlParameter("@plat",plat)
                                  };
            return ExecuteSql(strSql, CommandType.Text, param);
        }

        /// <summary>
        /// 获取可删除歌曲
        /// </summary>
        /// <returns></returns>
        public DataTable GetCanDelMove(VideoServer video)
        {
            // Returns state-1 rows, the ones ImportMoveMusic marked, with the same IsMain-to-type
            // mapping as GetCanMoveInfo and no group or IP filter.
            string strSql = "select * from cloud_CanMove where [state]=1 and [type]=@type";
            return Query(strSql, CommandType.Text, new SqlParameter("@type", video.IsMain == 1 ? 0 : 1));
        }

        /// <summary>
        /// 删除预入库中的数据
        /// </summary>
        /// <param name="mid"></param>
        /// <returns></returns>
        public int DelCanMove(int mid, string no)
        {
            // Only the isdel flag is set; state is not changed.
            string strSql = "update cloud_canmove set isdel=1 where mid=@mid and no=@no";
            SqlParameter[] param = {new SqlParameter("@mid",mid),
                                      new SqlParameter("@no",no)};
            return ExecuteSql(strSql, CommandType.Text, param);
        }

        /// <summary>
        /// 获取网站配置信息
        /// </summary>
        /// <returns></returns>
        public Dictionary<string,string> GetSystemSettingInfo()
        {
            // Reads a different table from dict_set, and the result is returned rather than
            // cached.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            string strSql = "select *from systemsettinginfo";
            DataTable dt = Query(strSql,CommandType.Text);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    dict[dr["SettingInfo_Name"].ToString()] = dr["SettingInfo_Value"].ToString();
                }
            }
            return dict;
        }

        /// <summary>
        /// 云端是否存在表
        /// </summary>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public bool TableExists(string TableName)
        {
            // Counts user tables whose id matches object_id of the name.
            string strsql = "select count(*) from sysobjects where id = object_id(@tableName) and OBJECTPROPERTY(id, N'IsUserTable') = 1";
            object obj = null;
            int result;
            using (SqlConnection con = new SqlConnection(ConnectionString))
            {
                using (SqlCommand com = new SqlCommand(strsql, con))
                {
                    // The name is wrapped in brackets, so it resolves as one identifier; "a.b" is
                    // looked up as a single table named a.b, not as a table b in schema a.
                    com.Parameters.Add(new SqlParameter("@tableName", "[" + TableName + "]"));
                    try
                    {
                        con.Open();
                        obj = com.ExecuteScalar();
                    }
                    catch
                    {
                    }
                }
            }
            // A failed query leaves obj null, so false means either no such table or a database
            // error.
            if (object.Equals(obj, null) || object.Equals(obj, System.DBNull.Value))
            {
                result = 0;
            }
            else
            {
                result = int.Parse(obj.ToString());
            }
            return result > 0;
        }

        /// <summary>
        /// 获取同步文件
        /// </summary>
        /// <param name="video"></param>
        /// <returns></returns>
        public DataTable GetCloudContent(VideoServer video)
        {
            // Returns all content rows of type 2, newest first.
            string strSql = "select  * from ktvcloud_content where content_type=2 order by content_time desc";
            return Query(strSql, CommandType.Text, new SqlParameter("@ip", video.VideoIP));
        }

        /// <summary>
        /// 是否已添加记录
        /// </summary>
        /// <param name="serverip"></param>
        /// <param name="conid"></param>
        /// <returns></returns>
        public bool ContentLogExists(string serverip, int conid)
        {
            // A null serverip is sent as DBNull, and log_ip=NULL matches no row under standard
            // NULL comparison, so the result is false. Errors also give false.
            string strsql = "select count(1) from ktvcloud_contentlog where log_ip=@ip and log_conid=@conid";
            object obj = null;
            int result;
            using (SqlConnection con = new SqlConnection(ConnectionString))
            {
                using (SqlCommand com = new SqlCommand(strsql, con))
                {
                    com.Parameters.Add(new SqlParameter("@ip", (object)serverip ?? DBNull.Value));
                    com.Parameters.Add(new SqlParameter("@conid", conid));
                    try
                    {
                        con.Open();
                        obj = com.ExecuteScalar();
                    }
                    catch
                    {
                    }
                }
            }
            if (object.Equals(obj, null) || object.Equals(obj, System.DBNull.Value))
            {
                result = 0;
            }
            else
            {
                result = int.Parse(obj.ToString());
            }
            return result > 0;
        }

        /// <summary>
        /// 添加记录
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="conid"></param>
        /// <returns></returns>
        public int AddContentLog(string ip, int conid)
        {
            // The time comes from the database server's getdate(), unlike AddMoveLog, which uses
            // this machine's clock.
            string strSql = "insert into ktvcloud_contentlog (log_ip,log_time,log_conid) values(@ip,getdate(),@conid)";
            SqlParameter[] param = { new SqlParameter("@ip", ip),
                                 new SqlParameter("@conid", conid)
                                };
            return ExecuteSql(strSql, CommandType.Text, param);
        }

        /// <summary>
        /// 获取文件记录
        /// </summary>
        /// <param name="conid"></param>
        /// <returns></returns>
        public List<string> GetContentLog(int conid)
        {
            // Returns the IP of every log row for the content, duplicates included; an error gives
            // an empty list.
            List<string> list = new List<string>();
            string strSql = "select * from ktvcloud_contentlog where log_conid=@conid";
            DataTable dt = Query(strSql,CommandType.Text,new SqlParameter("@conid",conid));
            if(dt!=null && dt.Rows.Count>0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    list.Add(dr["log_ip"].ToString());
                }
            }
            return list;
        }

        /// <summary>
        /// Sets the downloaded flag on one content row; returns 1 when the row exists, 0 when it
        /// does not, and -1 on error.
        /// </summary>
        public int UpdateContent(int conid)
        {
            string strSql = "update ktvcloud_content set content_isdown=1 where content_id=@conid";
            return ExecuteSql(strSql, CommandType.Text, new SqlParameter("@conid", conid));
        }

        /// <summary>
        /// Shared query helper. It returns a filled table, or null on any error, and callers treat
        /// null as no rows. The connection is opened and disposed inside each call.
        /// </summary>
        DataTable Query(string sql,CommandType cmmType=CommandType.Text, params SqlParameter[] param)
        {
            using (SqlConnection con = new SqlConnection(ConnectionString))
            {
                try
                {
                    con.Open();
                    SqlDataAdapter sda = new SqlDataAdapter(sql, con);
                    if (param != null && param.Length > 0)
                    {
                        foreach (var item in param)
                        {
                            // Each parameter is copied by name and value because a SqlParameter
                            // can belong to only one command. The copy infers its type from the
                            // value and drops direction and size.
                            sda.SelectCommand.Parameters.Add(new SqlParameter(item.ParameterName, item.Value));
                        }
                    }
                    // Query timeout is 120 seconds, compared with 180 in ExecuteSql and 60 in the
                    // two import methods.
                    sda.SelectCommand.CommandTimeout = 120;
                    sda.SelectCommand.CommandType = cmmType;
                    DataTable dt = new DataTable();
                    sda.Fill(dt);
                    return dt;
                }
                catch { }
                finally
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// A call with only SQL and command type binds here rather than to the params overload.
        /// Passing null makes param null, which the helper's null check handles.
        /// </summary>
        DataTable Query(string sql, CommandType cmmType = CommandType.Text)
        {
            return Query(sql, cmmType, null);
        }

        /// <summary>
        /// Returns ExecuteNonQuery's count, or -1 on any error. ExecuteNonQuery itself returns -1
        /// for statements that report no row count, so -1 does not always mean an error.
        /// </summary>
        int ExecuteSql(string sql,CommandType cmmType=CommandType.Text, params SqlParameter[] param)
        {
            using (SqlConnection con = new SqlConnection(ConnectionString))
            {
                try
                {
                    SqlCommand cmm = new SqlCommand(sql, con);
                    cmm.CommandType = cmmType;
                    if (param!=null)
                    {
                        foreach (var item in param)
                        {
                            // Copies parameters the same way Query does, so the caller's parameter
                            // objects are never attached to this command.
                            cmm.Parameters.Add(new SqlParameter(item.ParameterName, item.Value));
                        }
                    }
                    cmm.CommandTimeout = 180;
                    con.Open();
                    return cmm.ExecuteNonQuery();
                }
                catch { }
                finally
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return -1;
        }
        /// <summary>
        /// Opens and then disposes a test connection, logs the outcome, and returns true only if
        /// the open succeeded.
        /// </summary>
        public bool OpenSql()
        {
            bool flag = false;
            
            try
            {
                using (SqlConnection sqlcon = new SqlConnection(ConnectionString))
                {
                    sqlcon.Open();
                    if (sqlcon.State == ConnectionState.Open)
                    {
                        flag = true;
                    }
                }
                if (flag)
                {
                    ClassLog.Log("链接数据库成功！");
                }
            }
            catch (Exception ex)
            { 
                ClassLog.Log("链接数据库失败！"+ex.Message); 
            }
            return flag;
        }

        /// <summary>
        /// Same binding rule as the two-argument Query overload: null reaches the helper as a null
        /// array, which it skips.
        /// </summary>
        int ExecuteSql(string sql, CommandType cmmType = CommandType.Text)
        {
            return ExecuteSql(sql, cmmType, null);
        }

    }
}
