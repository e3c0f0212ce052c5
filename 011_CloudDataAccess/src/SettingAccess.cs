/*
 * Stores the cloud server's configuration as name/value rows in Cloud_AppSetting and reads them
 * back into a ShowCloudSettingInfo. Both Karaok_EditSetting overloads write each field through
 * EditSetting. EditSetting upserts in one SQL Server batch, or as a check followed by an update or
 * insert on MySQL, chosen by DataBaseCommon.Int.dbtype. After writing, both overloads drop the
 * older Cloud_Setting table that Karaok_GetOldSetting reads, so that table must be read before any
 * edit. Karaok_GetSetting maps known names back to fields through a switch. The file also
 * defragments indexes on SQL Server, reads a stored number by name, and fetches P2P settings over
 * HTTP with fixed fallbacks.
 */
namespace Cloud.DataAccess
{
    using Cloud.FileTransmit.DownManage;
    using Cloud.ShowModels;
    using Cloud.ShowModels.Json;
    using Common.com;
    using System;
    using System.Data;

    /// <summary>
    /// 访问服务器中云端配置数据的类
    /// </summary>
    public class SettingAccess
    {
        /// <summary>
        /// 修改保存配置数据信息
        /// </summary>
        /// <returns></returns>
        public bool Karaok_EditSetting(string ip, int? startTime, int? endTime, string filePath, string serverPath, string serverPath2, string serverModel, string serverType, int? isnormal, int? depot, string version, int? downbtime, int? downetime)
        {
            // Only arguments that carry a value are written. Null or empty strings and null ints
            // leave the stored row as it was, so a caller can update any subset.
            if (!string.IsNullOrEmpty(ip))
            {
                this.EditSetting("云服务器内网IP", ip);
            }
            if (startTime.HasValue)
            {
                this.EditSetting("开始时间", startTime);
            }
            if (endTime.HasValue)
            {
                this.EditSetting("结束时间", endTime);
            }
            if (downbtime.HasValue)
            {
                this.EditSetting("下载开始时间", downbtime);
            }
            if (downetime.HasValue)
            {
                this.EditSetting("下载结束时间", downetime);
            }
            if (!string.IsNullOrEmpty(filePath))
            {
                this.EditSetting("云服务器下载目录", filePath);
            }
            if (!string.IsNullOrEmpty(serverPath))
            {
                this.EditSetting("主组加歌目录", serverPath);
            }
            if (!string.IsNullOrEmpty(serverPath2))
            {
                this.EditSetting("从组加歌目录", serverPath2);
            }
            if (!string.IsNullOrEmpty(serverModel))
            {
                this.EditSetting("服务器模式", serverModel);
            }
            if (!string.IsNullOrEmpty(serverType))
            {
                this.EditSetting("服务器类型", serverType);
            }
            if (isnormal.HasValue)
            {
                this.EditSetting("库文件类型", isnormal);
            }
            if (depot.HasValue)
            {
                this.EditSetting("曲库类型", depot);
            }
            if (!string.IsNullOrEmpty(version))
            {
                this.EditSetting("云端软件版本", version);
            }
            //如果旧的配置数据表存在，则删除
            if (this.TableExists())
            {
                // TableExists returns false for every dbtype other than 1, so this drop only ever
                // runs on SQL Server.
                string strSql = "drop table cloud_setting";
                DataBaseCommon.Int.ExecuteSql(strSql);
            }
            // The result is true whatever the individual EditSetting calls returned.
            return true;
        }

        /// <summary>
        /// 保存配置文件信息
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        public bool Karaok_EditSetting(ShowCloudSettingInfo setting)
        {
            // Strings are written only when non-empty and most numbers only when zero or above, so
            // a negative value keeps the stored one.
            if (!string.IsNullOrEmpty(setting.HostIp))
            {
                this.EditSetting("云服务器内网IP", setting.HostIp);
            }
            if (setting.StartTime >= 0)
            {
                this.EditSetting("开始时间", setting.StartTime);
            }
            if (setting.EndTime >= 0)
            {
                this.EditSetting("结束时间", setting.EndTime);
            }
            if (!string.IsNullOrEmpty(setting.DownLoadPath))
            {
                this.EditSetting("云服务器下载目录", setting.DownLoadPath);
            }
            if (!string.IsNullOrEmpty(setting.MainPath))
            {
                this.EditSetting("主组加歌目录", setting.MainPath);
            }
            if (!string.IsNullOrEmpty(setting.FromPath))
            {
                this.EditSetting("从组加歌目录", setting.FromPath);
            }
            if (!string.IsNullOrEmpty(setting.ServerModel))
            {
                this.EditSetting("服务器模式", setting.ServerModel);
            }
            if (!string.IsNullOrEmpty(setting.ServerType))
            {
                this.EditSetting("服务器类型", setting.ServerType);
            }
            // These two are always written. IsNormal is stored as 1 or 0, and Karaok_GetSetting
            // reads it back as true for any value above 0.
            this.EditSetting("库文件类型", setting.IsNormal ? 1 : 0);
            this.EditSetting("曲库类型", setting.DepotType);
            if (!string.IsNullOrEmpty(setting.Version))
            {
                this.EditSetting("云端软件版本", setting.Version);
            }

            if (setting.DownSpeed >= 0) //下载最大速度
            {
                this.EditSetting("最大下载速度", setting.DownSpeed);
            }
            if (setting.STBID >= 0) //曲库ID
            {
                this.EditSetting("曲库名称ID", setting.STBID);
            }
            if (!ValidHelper.IsNull(setting.STBName))
            {
                this.EditSetting("曲库名称", setting.STBName);
            }
            // Both flags are always stored as 1 or 0. On reading, only 1 gives true, and text that
            // cannot be parsed also counts as 1.
            this.EditSetting("是否自动分配目录", setting.IsAutoPath ? 1 : 0);
            this.EditSetting("是否时时下载", setting.IsAlwayDown ? 1 : 0);
            // Download times are always written, with fallbacks for negatives. For example,
            // DownBTime -1 and DownETime 23 store 0 and 23, while DownETime -5 stores 20.
            if (setting.DownBTime >= 0) //下载开始时间
            {
                this.EditSetting("下载开始时间", setting.DownBTime);
            }
            else
            {
                this.EditSetting("下载开始时间", 0);
            }
            if (setting.DownETime >= 0) //下载结束时间
            {
                this.EditSetting("下载结束时间", setting.DownETime);
            }
            else
            {
                this.EditSetting("下载结束时间", 20);
            }
            if (!string.IsNullOrEmpty(setting.MoviePath))
            {
                this.EditSetting("电影文件目录", setting.MoviePath);
            }
            //如果旧的配置数据表存在，则删除
            if (this.TableExists())
            {
                string strSql = "drop table cloud_setting";
                DataBaseCommon.Int.ExecuteSql(strSql);
            }
            return true;
        }

        /// <summary>
        /// 保存设置
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool EditSetting(string name, object value)
        {
            // On SQL Server one batch checks for the name, then updates the row or inserts it, so
            // each name keeps a single row.
            string sqlupdateorinsert = @"if exists(select 1 from Cloud_AppSetting where Setting_Name=@name)
                                            BEGIN
	                                            update Cloud_AppSetting set Setting_Value=@value  where Setting_Name=@name
                                            END
                                            else
                                            BEGIN
                                                INSERT INTO Cloud_AppSetting(Setting_Name,Setting_Value) values(@name,@value)
                                            END";

            // dbtype 1 selects the SqlClient path; any other value takes the MySQL path.
            if (DataBaseCommon.Int.dbtype == 1)
            {
                System.Data.SqlClient.SqlParameter[] p = {
				                        new System.Data.SqlClient.SqlParameter ("@name", name),
				                        new System.Data.SqlClient.SqlParameter ("@value", value.ToString())};
                // Every value is stored as value.ToString(). The call reports true only when
                // ExecuteSql returns a count above 0.
                return DataBaseCommon.Int.ExecuteSql(sqlupdateorinsert, p) > 0;
            }
            else
            {
                // MySQL runs the existence check and the update or insert as separate calls,
                // reusing the same parameter array for both.
                sqlupdateorinsert = "select 1 from Cloud_AppSetting where Setting_Name=@name";
                MySql.Data.MySqlClient.MySqlParameter[] p = {
				                        new MySql.Data.MySqlClient.MySqlParameter ("@name", name),
				                        new MySql.Data.MySqlClient.MySqlParameter ("@value", value.ToString())};
                if (DataBaseCommon.Int.Exists(sqlupdateorinsert, p))
                {
                    sqlupdateorinsert = "update Cloud_AppSetting set Setting_Value=@value  where Setting_Name=@name";
                    return DataBaseCommon.Int.ExecuteSql(sqlupdateorinsert, p) > 0;
                }
                else
                {
                    sqlupdateorinsert = "INSERT INTO Cloud_AppSetting(Setting_Name,Setting_Value) values(@name,@value)";
                    return DataBaseCommon.Int.ExecuteSql(sqlupdateorinsert, p) > 0;
                }
            }
        }

        /// <summary>
        /// 获取以前所有配置的数据表中的信息
        /// </summary>
        /// <returns></returns>
        public ShowCloudSettingInfo Karaok_GetOldSetting()
        {
            string sqlgetAlllist = "select * from Cloud_Setting";
            // Each row replaces setting, so the values returned come from the last row read. A
            // table with no rows gives null. Convert throws out of this method on malformed text.
            DataSet ds = DataBaseCommon.Int.Query(sqlgetAlllist);
            if (ds != null && ds.Tables.Count > 0)
            {
                ShowCloudSettingInfo setting = null;
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    setting = new ShowCloudSettingInfo();
                    setting.MainPath = dr["Serverpath"].ToString();
                    setting.DownLoadPath = dr["filePath"].ToString();
                    setting.StartTime = Convert.ToInt32(dr["startTime"].ToString());
                    setting.EndTime = Convert.ToInt32(dr["endTime"].ToString());
                    setting.HostIp = dr["AppAddress"].ToString();
                    setting.ServerType = dr["serverType"].ToString();
                    // Convert.ToBoolean on text accepts only forms such as True or False, unlike
                    // the 1/0 stored for this flag in Cloud_AppSetting.
                    setting.IsNormal = Convert.ToBoolean(dr["isnormal"].ToString());
                    setting.DepotType = Convert.ToInt32(dr["depot"].ToString());
                    setting.Version = dr["version"].ToString();

                }
                return setting;
            }
            return null;
        }

        /// <summary>
        /// 获取配置信息
        /// </summary>
        /// <returns></returns>
        public ShowCloudSettingInfo Karaok_GetSetting()
        {
            string sqlgetAlllist = "select * from Cloud_AppSetting";
            // When the query yields a table, a ShowCloudSettingInfo is returned even if it has no
            // rows, with fields left at their defaults. Null comes back only when no table is
            // returned.
            DataSet ds = DataBaseCommon.Int.Query(sqlgetAlllist);
            if (ds != null && ds.Tables.Count > 0)
            {
                ShowCloudSettingInfo setting = new ShowCloudSettingInfo();
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    string cValue = dr["Setting_Value"].ToString();
                    // Names not listed are ignored. If a name appears twice, the later row wins.
                    switch (dr["Setting_Name"].ToString())
                    {
                        case "云服务器内网IP":
                            setting.HostIp = cValue;
                            break;
                        case "开始时间":
                            // Keys read with Convert.ToInt32 throw on non-numeric text. Keys read
                            // with ValidHelper.TryToInt fall back to the given default instead.
                            setting.StartTime = Convert.ToInt32(cValue);
                            break;
                        case "结束时间":
                            setting.EndTime = Convert.ToInt32(cValue);
                            break;
                        case "云服务器下载目录":
                            setting.DownLoadPath = cValue;
                            break;
                        case "主组加歌目录":
                            setting.MainPath = cValue;
                            break;
                        case "从组加歌目录":
                            setting.FromPath = cValue;
                            break;
                        case "服务器模式":
                            setting.ServerModel = cValue;
                            break;
                        case "服务器类型":
                            setting.ServerType = cValue;
                            break;
                        case "曲库类型":
                            setting.DepotType = Convert.ToInt32(cValue);
                            break;
                        case "库文件类型":
                            setting.IsNormal = Convert.ToInt32(cValue) > 0;
                            break;
                        case "云端软件版本":
                            setting.Version = cValue;
                            break;
                        case "是否记住密码":
                            // Neither Karaok_EditSetting overload writes this key, and it is
                            // parsed with Convert.ToBoolean rather than as 1/0.
                            setting.IsMemoryUser = Convert.ToBoolean(cValue);
                            break;
                        case "最大下载速度":
                            setting.DownSpeed = Convert.ToInt32(cValue);
                            break;
                        case "曲库名称":
                            setting.STBName = cValue;
                            break;
                        case "曲库名称ID":
                            // For example, a stored value of abc gives an STBID of -1.
                            setting.STBID = ValidHelper.TryToInt(cValue, -1);
                            break;
                        case "是否自动分配目录":
                            // A row that cannot be parsed falls back to 1 and so reads as true. A
                            // missing row leaves the class default.
                            setting.IsAutoPath = ValidHelper.TryToInt(cValue, 1) == 1 ? true : false;
                            break;
                        case "是否时时下载":
                            setting.IsAlwayDown = ValidHelper.TryToInt(cValue, 1) == 1 ? true : false;
                            break;
                        case "下载开始时间":
                            setting.DownBTime = ValidHelper.TryToInt(cValue, 0);
                            break;
                        case "下载结束时间":
                            setting.DownETime = ValidHelper.TryToInt(cValue, 0);
                            break;
                        case "电影文件目录":
                            setting.MoviePath = cValue;
                            break;
                        case "同步常唱歌曲时间":
                            setting.SyncOftenSong = cValue;
                            break;
                        case "推送下载时间":
                            setting.PushMusicList = cValue;
                            break;
                    }
                }
                return setting;
            }
            return null;
        }

        /// <summary>
        /// 判断表是否存在
        /// </summary>
        /// <returns></returns>
        public bool TableExists()
        {
            // The old table is looked up only on SQL Server; any other database reports it absent.
            if (DataBaseCommon.Int.dbtype != 1)
            {
                return false;
            }
            return DataBaseCommon.Int.TabExists("Cloud_Setting");
        }

        /// <summary>
        /// 获取最后一次索引检索时间
        /// </summary>
        /// <returns></returns>
        public long GetLastIndexDefrag(string name)
        {
            string sql = "select * from cloud_appsetting where Setting_Name=@name";
            // dbtype 1 uses an SqlClient parameter and dbtype 2 a MySQL one. Any other value keeps
            // the empty array.
            IDataParameter[] p = new IDataParameter[0];
            if (DataBaseCommon.Int.dbtype == 1)
            {
                p = new System.Data.SqlClient.SqlParameter[]{
				                        new System.Data.SqlClient.SqlParameter ("@name", name)
				                     };
            }
            if (DataBaseCommon.Int.dbtype == 2)
            {
                p = new MySql.Data.MySqlClient.MySqlParameter[]{
				                        new MySql.Data.MySqlClient.MySqlParameter ("@name", name)
				                     };
            }
            DataSet ds = DataBaseCommon.Int.Query(sql, p);

            // The method returns 0 when no row matches, -1 when setting_value cannot be parsed as
            // a long, and the stored number otherwise.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return ValidHelper.TryToLong(ds.Tables[0].Rows[0]["setting_value"], -1);
            }
            return 0;
        }

        /// <summary>
        /// 索引检索碎片系性
        /// </summary>
        public void indexdefrag()
        {

            // Nothing runs unless dbtype is 1.
            if (DataBaseCommon.Int.dbtype == 1) //只在sqlserver中，做索引检索
            {
                //首先检索SQLServer的所有用户表
                string sql = @"select name from sysobjects where xtype='U' and name like 'cloud_%'";
                // The query lists user tables whose names start with cloud_. Each one gets its own
                // DBCC INDEXDEFRAG call against the karaok database.
                DataSet ds = DataBaseCommon.Int.Query(sql);
                if (ds != null && ds.Tables.Count > 0)
                {
                    foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
                    {
                        string tbname = ValidHelper.ToStr(dr["name"]) ?? "";
                        // Single quotes in the table name are doubled before quoting, so a name
                        // o'x becomes 'o''x'.
                        string sqlDefrag = "DBCC INDEXDEFRAG (karaok, '" + tbname.Replace("'", "''") + "');";
                        DataBaseCommon.Int.ExecuteSql(sqlDefrag);
                    }
                }


            }
        }


        /// <summary>
        /// 获取P2PShareSetting
        /// </summary>
        /// <returns></returns>
        public p2pShareSetting GetP2PShareSetting()
        {

            try
            {
                string URL = EndPoint.P2PServicesAPI;
                // The P2P endpoint gets op=p2psetting with a 5000 ms timeout, unsigned.
                JsonT<p2pShareSetting> result = JsonHelper.DeserializeObject<JsonT<p2pShareSetting>>(
                    HttpUtils.Ins.GET(URL, "op=p2psetting", 5000, null));
                if (result.code == 1)
                {
                    return result.result;
                }
            }
            catch
            {
            }
            // A code other than 1, or any exception, returns a setting with Openp2p 0 instead of
            // null.
            return new p2pShareSetting()
            {
                Openp2p = 0
            };
        }

        /// <summary>
        /// 获取Getp2pDownControl
        /// </summary>
        /// <returns></returns>
        public p2pDownControlModel Getp2pDownControl()
        {
            try
            {
                string URL = EndPoint.P2PServicesAPI;
                // The request is the same as for the share setting, with op=p2pdowncontrol.
                JsonT<p2pDownControlModel> result = JsonHelper.DeserializeObject<JsonT<p2pDownControlModel>>(
                    HttpUtils.Ins.GET(URL, "op=p2pdowncontrol", 5000, null));
                if (result.code == 1)
                {
                    return result.result;
                }
            }
            catch
            {
            }


            // When the request fails or the code is not 1, these fixed values are returned, so
            // callers always get a model.
            return new p2pDownControlModel()
            {
                CDNNumber = 5,
                DownMeamSpeed = 100,
                NowDownRate = 200,
                SeepLoadTime = 10,
                P2PDown = 0
            };
        }
    }
}
