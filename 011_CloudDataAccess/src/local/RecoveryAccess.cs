/*
 * Records media files that went missing from file servers, in two tables: cloud_alllose (wholly
 * lost) and cloud_partlose (partly lost, with a download path). GetAllFile and GetFileServer read
 * the media catalogue and server groups. InsertAllLoseFile and InsertPartLoseFile add single rows,
 * and ImportAllLost and ImportPastLost add whole tables. AllLostFile and PartLoseFile then fetch
 * pending rows (mediafile_state 0), and UpdateLoseState or EngineDelAllLose close or drop them.
 * Each method checks DataBaseCommon.Int.dbtype and issues SQL Server or MySQL syntax and parameter
 * types to match.
 */
using Cloud.ShowModels.local;
using Common.com;
using Common.db;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace Cloud.DataAccess.local
{
    /// <summary>
    /// Holds no state of its own; every call goes through the shared DataBaseCommon.Int connection
    /// helper, so instances are interchangeable.
    /// </summary>
    public class RecoveryAccess
    {
        /// <summary>
        /// 得到服务器上所有媒体文件
        /// </summary>
        public Dictionary<string, LocalFileInfo> GetAllFile()
        {
            // Joins each media file to its server (for the group id) and to its media record (for
            // the serial number). DISTINCT removes rows repeated by the joins, and ordering by
            // file name decides which row wins when the rows are keyed by serial number.
            string sql = "select Distinct Medias.Media_ID ,Media_SerialNo,MediaFile_Name,FileServer_Group_ID from mediafiles inner join fileservers  on MediaFile_ServerID=fileserver_id  inner join medias on Media_Manage_ID = MediaFile_MediaManage_ID  order by MediaFile_Name";
            // Passes 300 as the query's second argument, the same figure the bulk copies below use
            // as their timeout, because this reads the whole media catalogue.
            DataSet ds = DataBaseCommon.Int.Query(sql, 300);
            if (ds != null && ds.Tables.Count > 0)
            {
                return GetLoseFileInfo(ds.Tables[0]);
            }
            return new Dictionary<string, LocalFileInfo>();
        }
        /// <summary>
        /// 获取出表Id偏移
        /// </summary>
        public void GetALLLostID(out int alllost, out int partlost)
        {
            // Defaults of 1 stand when a table is empty or the query returns no DataSet.
            alllost = 1;
            partlost = 1;
            // Two statements in one batch give two result tables: the highest mediafile_Id in the
            // all-lost table, then the highest in the part-lost table.
            string sql = "select mediafile_Id from Cloud_AllLose order by mediafile_Id desc limit 1;select mediafile_Id from Cloud_PartLose order by mediafile_Id desc limit 1";
            DataSet ds = DataBaseCommon.Int.Query(sql);
            if (ds != null)
            {
                // An id that cannot be read as an int also falls back to 1, so callers always get
                // a positive value.
                alllost = ds.Tables[0].Rows.Count > 0 ? ValidHelper.TryToInt(ds.Tables[0].Rows[0][0], 1) : 1;
                partlost = ds.Tables[1].Rows.Count > 0 ? ValidHelper.TryToInt(ds.Tables[1].Rows[0][0], 1) : 1;
            }
        }

        /// <summary>
        /// 从表里得到ID编号和文件名
        /// </summary>
        private Dictionary<string, LocalFileInfo> GetLoseFileInfo(DataTable dt)
        {
            Dictionary<string, LocalFileInfo> dictionary = new Dictionary<string, LocalFileInfo>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    LocalFileInfo locafileinfo = new LocalFileInfo();
                    // Unreadable id or group values become -1 rather than throwing.
                    locafileinfo.Id = ValidHelper.TryToInt(dr["media_Id"], -1);
                    locafileinfo.No = ValidHelper.ToStr(dr["Media_SerialNo"]);
                    // Collapses doubled backslashes in stored paths, e.g. "songs\\a.mpg" becomes
                    // "songs\a.mpg".
                    locafileinfo.FileName = ValidHelper.ToStr(dr["MediaFile_Name"]).Replace(@"\\", @"\");
                    locafileinfo.GroupId = ValidHelper.TryToInt(dr["FileServer_Group_ID"], -1);
                    // Keyed by serial number with assignment, not Add, so duplicates overwrite
                    // instead of throwing. Since rows arrive sorted by file name, a serial number
                    // with files "a.mpg" and "b.mpg" keeps the "b.mpg" entry.
                    dictionary[locafileinfo.No] = locafileinfo;
                }
            }
            return dictionary;
        }
        /// <summary>
        /// 根据组ID得到服务器
        /// </summary>
        public List<FileServer> GetFileServer(int groupid)
        {
            string sql = "select fileserver_IpAddress,fileserver_group_id,fileserver_ismaingroup from FileServers where FileServer_Group_ID=@groupid";
            DataSet ds = new DataSet();
            // The parameter class must match the provider, so the same SQL text is bound with
            // SqlParameter or MySqlParameter.
            if (DataBaseCommon.Int.dbtype == (int)Common.Contants.DBType.SQLSERVER)
            {
                ds = DataBaseCommon.Int.Query(sql, new SqlParameter("@groupid", groupid));
            }
            else
            {
                ds = DataBaseCommon.Int.Query(sql, new MySqlParameter("@groupid", groupid));
            }
            // Any group id with no servers yields an empty list rather than null.
            if (!ValidHelper.IsNull(ds) && !ValidHelper.IsNull(ds.Tables))
            {
                return GetList(ds.Tables[0]);
            }
            return new List<FileServer>();
        }
        /// <summary>
        /// 从DT得到服务器实体集合
        /// </summary>
        private List<FileServer> GetList(DataTable dt)
        {
            List<FileServer> fileservers = new List<FileServer>();
            if (!ValidHelper.IsNull(dt.Rows) && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    FileServer fileserver = new FileServer();
                    fileserver.groupid = ValidHelper.TryToInt(dr["fileserver_group_id"], -1);
                    fileserver.ip = ValidHelper.ToStr(dr["fileserver_IpAddress"]);
                    // -1 marks a value that could not be parsed, distinct from any stored flag.
                    fileserver.ismain = ValidHelper.TryToInt(dr["fileserver_ismaingroup"], -1);

                    fileservers.Add(fileserver);
                }
            }
            return fileservers;
        }

        /// <summary>
        /// 插入部分丢失文件
        /// </summary>
        public int InsertPartLoseFile(string no, string filename, string downpath, int groupid)
        {
            // A T-SQL IF block performs the existence check and the insert in one statement, so a
            // serial number already pending (state 0) is not inserted again.
            string sql = "if (select COUNT(1) from cloud_partlose where mediafile_no=@no and mediafile_state=0)=0 " +
                            "begin " +
                            " insert into cloud_partlose(mediafile_no,mediafile_filename,mediafile_filedownpath,mediafile_servergroupid,mediafile_state) values(@no,@filename,@filedownpath,@groupid,0) " +
                            " end";
            if (DataBaseCommon.Int.dbtype == (int)Common.Contants.DBType.SQLSERVER)
            {
                SqlParameter[] sqlps = new SqlParameter[] { new SqlParameter("@no", no), new SqlParameter("@filename", filename)
                                , new SqlParameter("@filedownpath", downpath), new SqlParameter("@groupid", groupid) };
                return DataBaseCommon.Int.ExecuteSql(sql, sqlps);
            }
            else
            {
                // MySQL takes a separate existence query first, then the insert, because the IF
                // block above is T-SQL only.
                sql = "select COUNT(1) from cloud_partlose where mediafile_no=@no and mediafile_state=0";
                // One parameter array serves both the check and the insert; the check only
                // references @no.
                MySqlParameter[] msqlps = new MySqlParameter[] { new MySqlParameter("@no", no), new MySqlParameter("@filename", filename)
                                , new MySqlParameter("@filedownpath", downpath), new MySqlParameter("@groupid", groupid) };
                if (!DataBaseCommon.Int.Exists(sql, msqlps))
                {
                    sql = "insert into cloud_partlose(mediafile_no,mediafile_filename,mediafile_filedownpath,mediafile_servergroupid,mediafile_state) " +
                                                "values(@no,@filename,@filedownpath,@groupid,0) ";
                    return DataBaseCommon.Int.ExecuteSql(sql, msqlps);
                }
            }
            // Reached only on MySQL when a pending row already exists, so 0 means nothing was
            // inserted.
            return 0;
        }

        /// <summary>
        /// 插入全部丢失文件
        /// </summary>
        public int InsertAllLoseFile(string no, string filename, int groupid)
        {
            // Same guard as the part-lost insert, except the add time is stamped by the server
            // with GETDATE() and there is no download path.
            string sql = "if " +
                        "(select COUNT (1) from cloud_alllose where mediafile_no=@no  and mediafile_state=0)=0 " +
                        "begin " +
                        "insert into cloud_alllose(mediafile_no,mediafile_filename,mediafile_addtime,mediafile_servergroupid,mediafile_state) " +
                        "values(@no,@filename,GETDATE(),@groupid,0); " +
                        "end";
            if (DataBaseCommon.Int.dbtype == (int)Common.Contants.DBType.SQLSERVER)
            {
                SqlParameter[] sqlps = new SqlParameter[] { new SqlParameter("@no", no), new SqlParameter("@filename", filename), new SqlParameter("@groupid", groupid) };
                return DataBaseCommon.Int.ExecuteSql(sql, sqlps);
            }
            else
            {
                sql = "select COUNT(1) from cloud_alllose where mediafile_no=@no  and mediafile_state=0";
                MySqlParameter[] msqlps = new MySqlParameter[] { new MySqlParameter("@no", no), new MySqlParameter("@filename", filename), new MySqlParameter("@groupid", groupid) };
                if (!DataBaseCommon.Int.Exists(sql, msqlps))
                {
                    sql = "insert into cloud_alllose(mediafile_no,mediafile_filename,mediafile_addtime,mediafile_servergroupid,mediafile_state) " +
                                "values(@no,@filename,now(),@groupid,0);";
                    return DataBaseCommon.Int.ExecuteSql(sql, msqlps);
                }
            }
            return 0;
        }

        /// <summary>
        /// 插入全丢失表
        /// </summary>
        public int ImportAllLost(DataTable dt)
        {
            // A null or empty table does nothing and returns 0.
            if (dt != null && dt.Rows.Count > 0)
            {
                if (DataBaseCommon.Int.dbtype == (int)Common.Contants.DBType.SQLSERVER)
                {
                    // SqlBulkCopy opens its own connection from Thunder.Ins.Karaok.connstring
                    // instead of going through DataBaseCommon.Int.
                    SqlBulkCopy bulk = new SqlBulkCopy(Thunder.Ins.Karaok.connstring);
                    bulk.DestinationTableName = "cloud_alllose";
                    foreach (DataColumn c in dt.Columns)
                        bulk.ColumnMappings.Add(c.ColumnName, c.ColumnName);
                    bulk.BulkCopyTimeout = 300;
                    bulk.WriteToServer(dt);
                    // Bulk copy skips the per-row duplicate guard, so this cleans up afterwards.
                    // For each serial number with more than one pending row, the row with the
                    // smallest id is deleted. With pending ids 5, 9 and 12 for one number, only 5
                    // is removed in one pass.
                    string sql = "delete from  Cloud_AllLose where mediafile_id in(select distinct MIN(mediafile_id) from Cloud_AllLose where mediafile_state=0 group by mediafile_no having count(1)>1)";
                    DataBaseCommon.Int.ExecuteSql(sql);
                    return 1;
                }
                else
                {
                    // The MySQL path skips the duplicate cleanup and leaves the method returning
                    // 0, so a return of 1 appears only on SQL Server.
                    DataBaseCommon.Int.BulkCopy_MySql("cloud_alllose", dt);
                }
            }
            return 0;
        }

        /// <summary>
        /// 插入部分丢失表
        /// </summary>
        public int ImportPastLost(DataTable dt)
        {
            if (dt != null && dt.Rows.Count > 0)
            {
                if (DataBaseCommon.Int.dbtype == (int)Common.Contants.DBType.SQLSERVER)
                {
                    SqlBulkCopy bulk = new SqlBulkCopy(Thunder.Ins.Karaok.connstring);
                    bulk.DestinationTableName = "cloud_partlose";
                    foreach (DataColumn c in dt.Columns)
                        bulk.ColumnMappings.Add(c.ColumnName, c.ColumnName);
                    bulk.BulkCopyTimeout = 300;
                    bulk.WriteToServer(dt);
                    // Duplicates here are grouped by serial number and server group together, so
                    // the same file missing in two groups keeps both rows.
                    string sql = "delete from cloud_partlose where mediafile_id in( select distinct min(mediafile_Id) as mediafile_id from cloud_partlose where mediafile_state=0 group by mediafile_no,mediafile_servergroupid having COUNT(1)>1)";
                    DataBaseCommon.Int.ExecuteSql(sql);
                    return 1;
                }
                else
                {
                    DataBaseCommon.Int.BulkCopy_MySql("cloud_partlose", dt);
                }
            }
            return 0;
        }

        /// <summary>
        /// 更新丢失表状态
        /// </summary>
        public int UpdateLoseState(string no, int table)
        {
            // Only table == 0 picks cloud_partlose; 1 or any other value updates cloud_alllose.
            string tablename = "cloud_alllose";
            if (table == 0)
                tablename = "cloud_partlose";
            // The table name is formatted into the text because it cannot be a parameter; it only
            // ever comes from the two literals above.
            string sql = "update {0} set mediafile_state=1 where mediafile_no=@no";
            sql = string.Format(sql, tablename);
            if (DataBaseCommon.Int.dbtype == (int)Common.Contants.DBType.SQLSERVER)
            {
                return DataBaseCommon.Int.ExecuteSql(sql, new SqlParameter("@no", no));
            }
            else
            {
                return DataBaseCommon.Int.ExecuteSql(sql, new MySqlParameter("@no", no));
            }
        }

        /// <summary>
        /// 得到全部丢失的文件
        /// </summary>
        public Dictionary<string, Cloud_AllLostFile> AllLostFile()
        {
            Dictionary<string, Cloud_AllLostFile> dic = new Dictionary<string, Cloud_AllLostFile>();
            // The delete runs first and removes pending rows whose serial number no longer exists
            // in Medias, so the select that follows reads only rows still backed by media. The
            // select takes up to 1000 rows, highest mediafile_order first.
            string sql = "delete from cloud_alllose where mediafile_state=0 and mediafile_no not in(select media_serialno from Medias);" +
                "select top 1000 * from cloud_alllose where mediafile_state=0 order by mediafile_order desc";
            // MySQL has no TOP, so its version ends the select with LIMIT 1000 instead.
            if (DataBaseCommon.Int.dbtype == (int)Common.Contants.DBType.MYSQL)
            {
                sql = "delete from cloud_alllose where mediafile_state=0 and mediafile_no not in(select media_serialno from Medias);" +
                    "select  * from cloud_alllose where mediafile_state=0 order by mediafile_order desc limit 1000";
            }
            DataSet ds = DataBaseCommon.Int.Query(sql);
            if (!ValidHelper.IsNull(ds) && ds.Tables.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    Cloud_AllLostFile clallfile = new Cloud_AllLostFile();
                    clallfile.MediaFile_Id = ValidHelper.TryToInt(dr["mediafile_id"], -1);
                    clallfile.MediaFile_No = ValidHelper.ToStr(dr["mediafile_no"]);
                    clallfile.MediaFile_FileName = ValidHelper.ToStr(dr["mediafile_filename"]);
                    clallfile.MediaFile_ServerGroupId = ValidHelper.TryToInt(dr["mediafile_servergroupid"], -1);
                    clallfile.MediaFile_AddTime = ValidHelper.TryToDateTime(dr["mediafile_addtime"]);
                    clallfile.MediaFile_State = ValidHelper.TryToInt(dr["mediafile_state"], -1);
                    // Keyed by serial number, so among duplicate pending rows the one read later
                    // in mediafile_order sequence wins.
                    dic[clallfile.MediaFile_No] = clallfile;
                }
            }
            return dic;
        }
        /// <summary>
        /// 得到部分丢失的文件
        /// </summary>
        public Dictionary<string, Cloud_PartLoseFile> PartLoseFile()
        {
            Dictionary<string, Cloud_PartLoseFile> dic = new Dictionary<string, Cloud_PartLoseFile>();
            // On SQL Server, orphaned pending rows are deleted before the up-to-1000 select, as in
            // AllLostFile.
            string sql = "delete from Cloud_PartLose where mediafile_state=0 and mediafile_no not in(select media_serialno from Medias);" +
                "select top 1000 * from cloud_partlose where mediafile_state=0  order by mediafile_order desc";
            if (DataBaseCommon.Int.dbtype == (int)Common.Contants.DBType.MYSQL)
            {
                // The MySQL text here is the select alone, with LIMIT 1000.
                sql = "select  * from cloud_partlose where mediafile_state=0  order by mediafile_order desc limit 1000";
            }
            DataSet ds = DataBaseCommon.Int.Query(sql);
            if (!ValidHelper.IsNull(ds) && ds.Tables.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    Cloud_PartLoseFile cloudpartfile = new Cloud_PartLoseFile();
                    cloudpartfile.MediaFile_No = ValidHelper.ToStr(dr["mediafile_no"]);
                    cloudpartfile.MediaFile_FileName = ValidHelper.ToStr(dr["mediafile_filename"]);
                    cloudpartfile.MediaFile_ServerGroupId = ValidHelper.TryToInt(dr["mediafile_servergroupid"], -1);
                    cloudpartfile.MediaFile_FileDownPath = ValidHelper.ToStr(dr["mediafile_filedownpath"]);
                    cloudpartfile.MediaFile_State = ValidHelper.TryToInt(dr["mediafile_state"], -1);
                    // Keyed by serial number only, so if one number is pending in several server
                    // groups, one entry remains per number.
                    dic[cloudpartfile.MediaFile_No] = cloudpartfile;
                }
            }
            return dic;
        }

        /// <summary>
        /// Deletes pending rows for one serial number; type 1 targets Cloud_PartLose and any other
        /// value Cloud_AllLose. Rows already marked state 1 are kept.
        /// </summary>
        public void EngineDelAllLose(string mediano, int type = 0)
        {
            string sql = "delete from Cloud_AllLose where mediafile_no=@no and mediafile_state=0";
            if (type == 1)
                sql = "delete from Cloud_PartLose where mediafile_no=@no and mediafile_state=0";
            // This SqlParameter array is used only on the SQL Server path; MySQL binds a new
            // MySqlParameter.
            SqlParameter[] ps = new SqlParameter[] { new SqlParameter("@no", mediano) };
            if (DataBaseCommon.Int.dbtype == (int)Common.Contants.DBType.SQLSERVER)
            {
                DataBaseCommon.Int.ExecuteSql(sql, ps);
            }
            else
            {
                DataBaseCommon.Int.ExecuteSql(sql, new MySqlParameter("@no", mediano));
            }
        }

        /// <summary>
        /// 清空表
        /// </summary>
        public void ClearTable(string Table)
        {
            // Only letters, digits and underscores are accepted, so a name such as "cloud_alllose"
            // runs while "cloud alllose" or null returns without executing anything.
            if (Table == null || !Regex.IsMatch(Table, @"^[A-Za-z0-9_]+$"))
                return;
            // TRUNCATE removes every row in the table at once, not just pending ones.
            string sql = "truncate table " + Table;
            DataBaseCommon.Int.ExecuteSql(sql);
        }
    }
}
