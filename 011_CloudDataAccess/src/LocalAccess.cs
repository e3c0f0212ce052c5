/*
 * Reads and writes a local karaoke song database: the public song table Cloud_MusicInfo, screen
 * materials, version and sync markers, import staging tables, settings, downloadable content and
 * the song and singer blacklist. Every method runs its own SQL through the shared
 * DataBaseCommon.Int helper, and a few call DbHelper, MysqlDbHelper or SqlBulkCopy directly. Most
 * methods branch on DataBaseCommon.Int.dbtype: value 1 builds System.Data.SqlClient parameters and
 * sometimes T-SQL-only batches, while other values build MySql.Data parameters and often split the
 * work into separate statements. The class keeps no state of its own, so every result comes from
 * the database at call time. Some methods depend on one another: Karaok_Import stages rows through
 * Karaok_ImportTable before running the import procedures, and AddBackList(string) looks up the
 * song or singer and then calls AddBackList(ShowMusic), or AddBackSinger with a number from
 * BlackSingerno.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using Common.db;
using Common.com;
using System.Data;
using Cloud.DataAccess;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;

namespace Cloud.DataAccess
{
    /// <summary>
    /// 本地库访问类
    /// </summary>
    public class LocalAccess
    {
        #region 公众歌曲转曲库

        /// <summary>
        /// 公共歌曲变曲库歌曲
        /// </summary>
        /// <param name="music"></param>
        /// <returns></returns>
        public int SyncMusic(AnsyMusic music, int operation)
        {
            // A single T-SQL batch keyed on Music_No: if no row with that number exists it inserts
            // every column, otherwise it updates them all in place. Music_Id appears only in the
            // insert list, so an existing row keeps its original Music_Id even when music carries
            // a different one.
            var sql = " if not exists(select * from Cloud_MusicInfo WHERE Music_No=@musicno) " +
            "Begin " +
            "insert into Cloud_MusicInfo([Music_3D1],[Music_3D2],Music_Id,Music_DownLoadCount,Music_ISHD,Music_IsNew,Music_isoften,Music_IsReplace,Music_State,Music_LastVersion,Music_Lname,Music_Normal1,Music_Normal2,Music_Operation,Music_No,Music_LastVersionDate,Music_Name,Music_Singer,Music_UnixTime)" +
            " values(@3d1,@3d2,@musicid,@musicdownloadcount,@musicishd,@musicisnew,@musicisoften,@musicisreplace,@musicstate,@musiclastversion,@lname,@normal1,@normal2,@musicoperation,@musicno,@date,@musicname,@musicsname,@unixtime)" +
            "End else begin " +
            "Update Cloud_MusicInfo Set [Music_3D1]=@3d1,[Music_3D2]=@3d2,Music_DownLoadCount=@musicdownloadcount,Music_ISHD=@musicishd,Music_IsNew=@musicisnew,Music_isoften=@musicisoften,Music_IsReplace=@musicisreplace,Music_LastVersion=@musiclastversion,Music_Lname=@lname,Music_Normal1=@normal1,Music_Normal2=@normal2,Music_State=@musicstate,Music_Operation=@musicoperation,Music_No=@musicno,Music_LastVersionDate=@date,Music_Name=@musicname,Music_Singer=@musicsname,Music_Unixtime=@unixtime  WHERE Music_No=@musicno   " +
            "end";
            // The dbtype 1 branch sends the one-batch upsert above with SqlClient parameters. Any
            // other dbtype replaces sql with a count query and then runs a separate UPDATE or
            // INSERT chosen from that count.
            if (DataBaseCommon.Int.dbtype == 1)
            {
                // The operation argument, not a field of music, fills @musicoperation. The caller
                // therefore decides which Music_Operation value the row is left with after every
                // sync.
                SqlParameter[] parameters = new SqlParameter[] { 
                    new SqlParameter("@3d1",music.Music_3d1),
                    new SqlParameter("@3d2",music.Music_3d2),
                    new SqlParameter("@musicid",music.Music_Id),
                    new SqlParameter("@musicdownloadcount",music.Music_DownLoadCount),
                    new SqlParameter("@musicishd",music.Music_IsHD),
                    new SqlParameter("@musicisnew",music.Music_IsNew),
                    new SqlParameter("@musicstate",music.Music_State),
                    new SqlParameter("@musicisreplace",music.Music_IsReplace),
                    new SqlParameter("@musicisoften",music.Music_IsOften),
                    new SqlParameter("@musiclastversion",music.Music_LastVersion),
                    new SqlParameter("@lname",music.Music_Lname),
                    new SqlParameter("@normal1",music.Music_Normal1),
                    new SqlParameter("@normal2",music.Music_Normal2),
                    new SqlParameter("@musicoperation",operation),
                    new SqlParameter("@musicno",music.Music_No),
                    new SqlParameter("@date",music.Music_LastVersionDate),
                    new SqlParameter("@musicname",music.Music_Name),
                      new SqlParameter("@musicsname",music.Music_Singer),
                      new SqlParameter("@unixtime",music.Music_Unixtime) };
                // Returns whatever ExecuteSql reports for the whole IF/ELSE batch, whichever
                // branch of it ran.
                return DataBaseCommon.Int.ExecuteSql(sql, parameters);
            }
            else
            {
                // The variable sql is overwritten with an existence check. The same 19-entry
                // parameter array is passed to the check and then reused for the write that
                // follows, even though the check only refers to @musicno.
                sql = "select count(*) from Cloud_MusicInfo where music_no=@musicno";
                MySqlParameter[] parameters = new MySqlParameter[] { 
                    new MySqlParameter("@3d1",music.Music_3d1),
                    new MySqlParameter("@3d2",music.Music_3d2),
                    new MySqlParameter("@musicid",music.Music_Id),
                    new MySqlParameter("@musicdownloadcount",music.Music_DownLoadCount),
                    new MySqlParameter("@musicishd",music.Music_IsHD),
                    new MySqlParameter("@musicisnew",music.Music_IsNew),
                    new MySqlParameter("@musicstate",music.Music_State),
                    new MySqlParameter("@musicisreplace",music.Music_IsReplace),
                    new MySqlParameter("@musicisoften",music.Music_IsOften),
                    new MySqlParameter("@musiclastversion",music.Music_LastVersion),
                    new MySqlParameter("@lname",music.Music_Lname),
                    new MySqlParameter("@normal1",music.Music_Normal1),
                    new MySqlParameter("@normal2",music.Music_Normal2),
                    new MySqlParameter("@musicoperation",operation),
                    new MySqlParameter("@musicno",music.Music_No),
                    new MySqlParameter("@date",music.Music_LastVersionDate),
                    new MySqlParameter("@musicname",music.Music_Name),
                      new MySqlParameter("@musicsname",music.Music_Singer),
                      new MySqlParameter("@unixtime",music.Music_Unixtime) };
                // The check and the write are two separate statements. A row that is present takes
                // the UPDATE path and a missing row takes the INSERT path, which matches the two
                // halves of the T-SQL batch.
                if (DataBaseCommon.Int.Exists(sql, parameters))
                {
                    // Same column list as the SQL Server update, written without square brackets.
                    // Music_Id is again left untouched for existing rows.
                    sql = " Update Cloud_MusicInfo Set Music_3D1=@3d1,Music_3D2=@3d2,Music_DownLoadCount=@musicdownloadcount,Music_ISHD=@musicishd,Music_IsNew=@musicisnew,Music_isoften=@musicisoften,Music_IsReplace=@musicisreplace,Music_LastVersion=@musiclastversion,Music_Lname=@lname,Music_Normal1=@normal1,Music_Normal2=@normal2,Music_State=@musicstate,Music_Operation=@musicoperation,Music_No=@musicno,Music_LastVersionDate=@date,Music_Name=@musicname,Music_Singer=@musicsname,Music_Unixtime=@unixtime  WHERE Music_No=@musicno ";
                    return DataBaseCommon.Int.ExecuteSql(sql, parameters);
                }
                else
                {
                    // New rows receive all 19 columns, including Music_Id and the caller's
                    // operation value.
                    sql = "Insert into Cloud_MusicInfo (Music_3D1,Music_3D2,Music_Id,Music_DownLoadCount,Music_ISHD,Music_IsNew,Music_isoften,Music_IsReplace,Music_State,Music_LastVersion,Music_Lname,Music_Normal1,Music_Normal2,Music_Operation,Music_No,Music_LastVersionDate,Music_Name,Music_Singer,Music_UnixTime) values(@3d1,@3d2,@musicid,@musicdownloadcount,@musicishd,@musicisnew,@musicisoften,@musicisreplace,@musicstate,@musiclastversion,@lname,@normal1,@normal2,@musicoperation,@musicno,@date,@musicname,@musicsname,@unixtime)";
                    return DataBaseCommon.Int.ExecuteSql(sql, parameters);
                }
            }
        }

        /// <summary>
        /// 批量插入公共歌曲
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public int SyncMusic(DataTable dt, string TableName = "Cloud_MusicInfo")
        {
            // For dbtype 1 the rows are streamed with SqlBulkCopy over
            // Thunder.Ins.Karaok.connstring instead of going through DataBaseCommon, so that
            // connection string must point at the same database the other methods use.
            if (DataBaseCommon.Int.dbtype == 1)
            {
                using (SqlBulkCopy bulk = new SqlBulkCopy(Thunder.Ins.Karaok.connstring))
                {
                    bulk.DestinationTableName = TableName;
                    // Every DataTable column is mapped to a destination column of the same name.
                    // dt must therefore use the table's exact column names, and a column with no
                    // counterpart makes WriteToServer fail.
                    foreach (DataColumn item in dt.Columns)
                    {
                        bulk.ColumnMappings.Add(item.ColumnName, item.ColumnName);
                    }
                    // An exception from the bulk copy is not caught here, so it reaches the caller
                    // and the fixed return value below is never produced.
                    bulk.WriteToServer(dt);
                }
            }
            else
            {
                // For other database types the result comes straight from the helper's MySQL bulk
                // routine, so its meaning is whatever BulkCopy_MySql returns.
                return DataBaseCommon.Int.BulkCopy_MySql(TableName, dt);

            } 
            // The SQL Server path returns 1 after a completed copy, whatever the row count was. An
            // empty DataTable also yields 1.
            return 1;
        }

        /// <summary>
        /// 清空公共歌库数据
        /// </summary>
        /// <returns></returns>
        public int ClearSyncMusic()
        {
            // TRUNCATE is the default statement; dbtype 2 swaps in a plain DELETE of all rows.
            // Either way the public song table is emptied, and the result is what ExecuteSql
            // returns.
            var sql = "truncate table Cloud_MusicInfo;";
            if (DataBaseCommon.Int.dbtype == 2)
            {
                sql = "delete from Cloud_MusicInfo;";
            }
            return DataBaseCommon.Int.ExecuteSql(sql);
        }
        #endregion

        #region 新的修改点歌的方式

        /// <summary>
        ///点歌屏素材同步转本地素
        /// </summary>
        /// <returns></returns>
        public int Karaok_SyncMaterial(ShowMaterial info)
        {
            // Two statements run in order. First, every row of the same material type currently in
            // state 1 is set to state 0. Then the new material is inserted with Operation fixed at
            // 3 and its state taken from info.State. karaok_GetMaterial later reads only the rows
            // left in state 1.
            var sql = "update Cloud_Material set state=0 where type=@type and state=1;insert into Cloud_Material (mid,filename,name,savePath,sourcePath,version,type,createdate,state,operation)values(@id,@filename,@name,@savePath,@sourcePath,@version,@type,@createdate,@state,3)  ";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                SqlParameter[] parameters = new SqlParameter[]{
                    new SqlParameter("@id",info.Id),
                    new SqlParameter("@name",info.Name),
                    new SqlParameter("@savePath",info.SavePath),
                    new SqlParameter("@sourcePath",info.SourcePath),
                    new SqlParameter("@version",info.Version),
                    new SqlParameter("@type",info.FileType),
                    new SqlParameter("@createdate",info.CreateDate),
                    new SqlParameter("@state",info.State),
                    new SqlParameter("@fileName",info.FileName)
                };
                return DataBaseCommon.Int.ExecuteSql(sql, parameters);
            }
            else
            {
                MySqlParameter[] parameters = new MySqlParameter[]{
                    new MySqlParameter("@id",info.Id),
                    new MySqlParameter("@name",info.Name),
                    new MySqlParameter("@savePath",info.SavePath),
                    new MySqlParameter("@sourcePath",info.SourcePath),
                    new MySqlParameter("@version",info.Version),
                    new MySqlParameter("@type",info.FileType),
                    new MySqlParameter("@createdate",info.CreateDate),
                    new MySqlParameter("@state",info.State),
                    new MySqlParameter("@fileName",info.FileName)
                };
                return DataBaseCommon.Int.ExecuteSql(sql, parameters);
            }
        }

        /// <summary>
        /// 得到本地歌曲版本信息
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, SyncMediaDetails> Karaok_GetMediasVersion()
        {
            // Keyed by Media_SerialNo parsed as int. The loop below keeps one entry per serial
            // number and prefers the highest Music_Version.
            var result = new Dictionary<int, SyncMediaDetails>();
            // medias is left-joined to Cloud_MusicVerison on serial number, so media with no
            // version row still appear with null version columns. The comma join with configures
            // pairs every media row with every configures row, and that is where Configure_Version
            // comes from.
            var sql = "select m.Media_Name,m.Media_SerialNo,v.Music_No,v.Music_Version,v.Music_VersionDate,Configure_Version from medias as m left join Cloud_MusicVerison as v on m.Media_SerialNo=v.Music_No,configures";
            var mediaList = DataBaseCommon.Int.Query(sql);
            if (mediaList != null && mediaList.Tables.Count > 0)
            {
                foreach (DataRow item in mediaList.Tables[0].Rows)
                {
                    // A serial number that does not parse falls back to key 0, so all such rows
                    // compete for the same entry.
                    var key = ValidHelper.TryToInt(item["Media_SerialNo"], 0);
                    var media = new SyncMediaDetails();
                    media.Media_Name = item["Media_Name"].ToString();
                    media.Music_No = item["Music_No"].ToString();
                    media.Music_Version = ValidHelper.TryToFloat(item["Music_Version"]);
                    media.Music_VersionDate = ValidHelper.TryToDateTime(item["Music_VersionDate"]);
                    // A DBNull Configure_Version becomes an empty string through ToString, and the
                    // check below turns empty into "0".
                    string configureVersion = item["Configure_Version"].ToString();
                    if(string.IsNullOrEmpty(configureVersion))
                    {
                        configureVersion = "0";
                    }
                    // Versions with more than two dot-separated parts lose their last part before
                    // parsing. For example, "2.1.5" gives 3 parts and is cut to "2.1", which
                    // parses to 2.1. "3.4" has two parts and is parsed as it is.
                    if (configureVersion.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Length > 2)
                    {
                        media.LocalVersion = ValidHelper.TryToFloat(configureVersion.Substring(0,configureVersion.LastIndexOf(".")));
                    }
                    else
                    {

                        media.LocalVersion = ValidHelper.TryToFloat(configureVersion);
                    }
                    // Duplicate serials arise when several version rows join to one media. A newer
                    // row replaces the stored one only if its Music_Version is strictly larger;
                    // for example, 1.2 replaces 1.0, while an equal 1.0 keeps the first row seen.
                    if (result.Keys.Contains(key))
                    {
                        if (result[key].Music_Version < media.Music_Version)
                        {
                            result[key] = media;
                        }
                    }
                    else
                        result[key] = media;
                }
            }
            return result;
        }

        /// <summary>
        /// 得到本地歌曲表服务器端的最大关键字
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, long> Karaok_GetSyncMaxId()
        {
            var result = new Dictionary<int, long>();
            // Returns two rows: type 1 holds the largest music_unixtime in Cloud_MusicInfo and
            // type 3 holds the largest id in Cloud_DeleteMusic. isnull turns an empty table's NULL
            // maximum into 0.
            var sql = "select 1 [type],isnull(Max(music_unixtime),0) opid from Cloud_MusicInfo union all select 3,isNull(max(id),0) from Cloud_DeleteMusic";
            if (DataBaseCommon.Int.dbtype == 2)
            {
                // MySQL form of the same query, with ifnull in place of isnull and an unbracketed
                // alias.
                sql = "select 1 type,ifnull(Max(music_unixtime),0) opid from Cloud_MusicInfo union all select 3,ifNull(max(id),0) from Cloud_DeleteMusic";
            }
            var mediaList = DataBaseCommon.Int.Query(sql);
            if (mediaList != null && mediaList.Tables.Count > 0)
            {
                foreach (DataRow item in mediaList.Tables[0].Rows)
                {
                    // The type column must hold an integer, because Convert.ToInt32 throws
                    // otherwise. An opid that does not parse is stored as -1.
                    result[Convert.ToInt32(item["type"].ToString())] = ValidHelper.TryToLong(item["opid"], -1);
                }
            }
            // Keys 1 and 3 are always present on return, set to 0 when the query gave no dataset
            // or no row for them, so callers can index both without checking.
            if (!result.Keys.Contains(1))
            {
                result[1] = 0L;
            }
            if (!result.Keys.Contains(3))
            {
                result[3] = 0L;
            }
            return result;
        }

        /// <summary>
        /// 得到修改与增加的歌曲
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, SyncMediaDetails> Karaok_GetHandMediasVersion()
        {
            var items = new Dictionary<int, SyncMediaDetails>();
            // Only rows in Music_State 1 are returned.
            var sql = "select cm.Music_Id, cm.Music_No,cm.Music_LastVersion,cm.Music_LastVersionDate,Music_Operation,Music_IsReplace from Cloud_MusicInfo cm where cm.Music_State=1";
            var mediaList = DataBaseCommon.Int.Query(sql);
            if (mediaList != null && mediaList.Tables.Count > 0)
            {
                foreach (DataRow item in mediaList.Tables[0].Rows)
                {
                    var media = new SyncMediaDetails();
                    media.Music_No = item["Music_No"].ToString();
                    media.Music_Version = ValidHelper.TryToFloat(item["Music_LastVersion"]);
                    media.Music_VersionDate = ValidHelper.TryToDateTime(item["Music_LastVersionDate"]);
                    media.Operation = ValidHelper.TryToInt(item["Music_Operation"], -1);
                    media.Music_IsReplace = ValidHelper.TryToBoolean(item["Music_IsReplace"]);
                    // Entries are keyed by Music_No converted to int, with 0 when it is not
                    // numeric. A later row with the same key overwrites an earlier one.
                    items[Common.com.ValidHelper.TryToInt(media.Music_No, 0)] = media;
                }
            }
            return items;
        }

        #endregion

        /// <summary>
        /// 更新歌曲操作状态
        /// </summary>
        /// <param name="Music_No"></param>
        /// <returns></returns>
        public int Karaok_UpdateMusicOpeating(string Music_No, int operation)
        {
            // Sets Music_Operation for every row with this Music_No and returns ExecuteSql's
            // result. The parameter order differs between the array and the SQL, but they are
            // matched by name.
            var sql = "update Cloud_MusicInfo set Music_Operation=@operation where Music_No=@no ";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                SqlParameter[] parameters = new SqlParameter[] { 
                            new SqlParameter("@no",Music_No),
                             new SqlParameter("@operation",operation)
                        };
                return DataBaseCommon.Int.ExecuteSql(sql, parameters);
            }
            else
            {
                MySqlParameter[] parameters = new MySqlParameter[] { 
                            new MySqlParameter("@no",Music_No),
                             new MySqlParameter("@operation",operation)
                        };
                return DataBaseCommon.Int.ExecuteSql(sql, parameters);
            }
        }


        /// <summary>
        /// 获得在点歌屏素材添加但未同步的歌曲
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, SyncMediaDetails> Karaok_GetDownLoad()
        {
            var nosynclist = new Dictionary<int, SyncMediaDetails>();
            // Only rows whose Addtime is still null are read.
            var sql = "select Music_Id,Music_No,Music_Version,Music_VersionDate from Cloud_DownLoad where Addtime is null";
            var dt = DataBaseCommon.Int.Query(sql);
            if (dt != null && dt.Tables.Count > 0)
            {
                var noSync = dt.Tables[0];
                if (noSync != null && noSync.Rows.Count > 0)
                {
                    foreach (DataRow item in noSync.Rows)
                    {
                        // Rows are grouped by Music_Id, and an id that does not parse becomes 0.
                        var Music_ID = Common.com.ValidHelper.TryToInt(item["Music_Id"], 0);
                        var Music_No = Common.com.ValidHelper.ToStr(item["music_No"]);
                        var Music_Version = Common.com.ValidHelper.TryToFloat(item["Music_Version"]);
                        var Music_VersionDate = Common.com.ValidHelper.TryToDateTime(item["Music_VersionDate"]);
                        if (nosynclist.Keys.Contains(Music_ID))
                        {
                            // A repeated id is replaced when the stored entry has a higher version
                            // or a later date than the new row, so the lowest or earliest entry
                            // wins. For example, a stored 2.0 is replaced by a 1.5 row, but a
                            // stored 1.5 with an older date stays when a 2.0 row arrives.
                            if (nosynclist[Music_ID].Music_Version > Music_Version || nosynclist[Music_ID].Music_VersionDate > Music_VersionDate)
                            {
                                nosynclist[Music_ID].Music_Version = Music_Version;
                                nosynclist[Music_ID].Music_VersionDate = Music_VersionDate;
                                nosynclist[Music_ID].Music_No = Music_No;
                            }
                            else
                            {
                                continue;
                            }

                        }
                        else
                        {
                            // The first row for an id is stored as it is. Only these three fields
                            // are filled.
                            nosynclist[Music_ID] = new SyncMediaDetails() { Music_VersionDate = Music_VersionDate, Music_Version = Music_Version, Music_No = Music_No };
                        }
                    }
                }
            }
            return nosynclist;
        }

        /// <summary>
        /// 获取点击历史记录
        /// </summary>
        /// <returns></returns>
        public List<int> Karaok_GetMusicRecord()
        {
            var MusicRecords = new List<int>();
            var sql = "select R_No from Cloud_MusicRecord";
            var dt = DataBaseCommon.Int.Query(sql);
            if (dt != null && dt.Tables.Count > 0)
            {
                var dr = dt.Tables[0];
                if (dr != null && dr.Rows.Count > 0)
                {
                    foreach (DataRow item in dr.Rows)
                    {
                        // Reads the first column by position. Values that do not parse become 0,
                        // and duplicates are kept because the result is a list.
                        MusicRecords.Add(ValidHelper.TryToInt(item[0], 0));

                    }
                }
            }
            return MusicRecords;
        }

        /// <summary>
        /// 同步剩余空间
        /// </summary>
        /// <returns></returns>
        public DataTable Karaok_GetSpaceRemind()
        {
            var sql = "select DriveInfo,ServerIp,SpaceSize from Cloud_SpaceRemind";
            var dataTable = DataBaseCommon.Int.Query(sql);
            // There is no null or table-count check here. The first table of the returned dataset
            // is handed back directly, and the three columns are read by the caller.
            return dataTable.Tables[0];
        }

        /// <summary>
        /// 新增和修改点歌屏素材的修改点歌屏素材 
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, ShowMaterial> karaok_GetMaterial()
        {
            Dictionary<int, ShowMaterial> materailDic = new Dictionary<int, ShowMaterial>();
            // Only materials in state 1 are loaded, which is the state Karaok_SyncMaterial leaves
            // its newest row in.
            var sql = "select * from Cloud_Material where State=1";
            var dt = DataBaseCommon.Int.Query(sql);
            if (dt != null && dt.Tables.Count > 0)
            {

                int counter = 0;
                foreach (DataRow item in dt.Tables[0].Rows)
                {
                    // Operation and OldOperation both start from the stored Operation column. The
                    // Convert calls for type, CreateDate and State throw on DBNull or unparsable
                    // text, which ends the whole method with an exception.
                    ShowMaterial material = new ShowMaterial()
                    {
                        FileName = item["filename"].ToString(),
                        Name = item["Name"].ToString(),
                        SavePath = item["SavePath"].ToString(),
                        SourcePath = item["SourcePath"].ToString(),
                        Version = item["Version"].ToString(),
                        Id = ValidHelper.TryToInt(item["mId"], -1),
                        FileType = Convert.ToInt32(item["type"].ToString()),
                        Operation = item["Operation"].ToString(),
                        OldOperation = item["Operation"].ToString(),
                        CreateDate = Convert.ToDateTime(item["CreateDate"].ToString()),
                        State = Convert.ToInt32(item["State"].ToString())
                    };
                    // Keyed by mid, with -1 when it does not parse. A later row with the same mid
                    // overwrites the earlier one.
                    materailDic[material.Id] = material;
                    counter++;
                }
            }
            return materailDic;
        }

        /// <summary>
        /// 修改本地修改点歌屏素材状态
        /// </summary>
        /// <param name="mid">素材ID</param>
        /// <param name="type">操作状态</param>
        public int karaok_UpdateMaterial(int mid, int type)
        {
            // Both values are ints written into the SQL text, so the same statement runs on either
            // database type without provider-specific parameters. Every row with this mid gets the
            // new Operation.
            var sql = "update Cloud_Material set Operation=" + type + " where mid=" + mid;
            return DataBaseCommon.Int.ExecuteSql(sql);
        }

        #region 导入

        /// <summary>
        /// 得到本地当前mediafiles中地歌曲信息
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, KaraokMedias> karaok_GetLocalMedia()
        {
            Dictionary<string, KaraokMedias> mediaSet = new Dictionary<string, KaraokMedias>();
            // Selects media flagged Media_IsReserved4 = 1 together with their file. A file matches
            // when its serial equals the media serial followed by "00", so media "1234567" matches
            // file "123456700". The comma join with fileservers is narrowed to main-group servers,
            // and DISTINCT removes repeated combinations.
            string sqlscript = ""
                + " SELECT distinct Media_SerialNo,Media_Lyric, Media_ID"
                + ",MediaFile_Name,Fileserver_Group_Id,"
                + "Media_Manage_ID FROM medias inner join mediafiles on media_serialno+'00'=mediaFile_SerialNo ,fileservers "
                + "WHERE Media_IsReserved4 = 1 and FileServer_IsMainGroup=1 ORDER BY Media_SerialNo ASC;";

            DataSet dataSet = DataBaseCommon.Int.Query(sqlscript);
            if (dataSet != null && dataSet.Tables.Count > 0)
            {
                foreach (DataRow dr in dataSet.Tables[0].Rows)
                {
                    KaraokMedias media = new KaraokMedias()
                    {
                        MediaNo = dr["Media_SerialNo"].ToString(),
                        MediaId = dr["Media_Id"].ToString(),
                        MediaFilePath = dr["MediaFile_Name"].ToString(),
                        GroupId = dr["Fileserver_Group_Id"].ToString(),
                        ManageID = dr["Media_Manage_ID"].ToString(),
                        Lyric = dr["Media_Lyric"].ToString()
                    };
                    // Keyed by the media serial string. When one serial yields several rows, for
                    // example one per main-group file server, the last row in serial order is
                    // kept.
                    mediaSet[media.MediaNo] = media;
                }

            }
            return mediaSet;
        }


        /// <summary>
        /// 得到本地的歌手信息
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, KaraokActor> karaok_GetLocalActor()
        {
            Dictionary<string, KaraokActor> actorSet = new Dictionary<string, KaraokActor>();
            string sqlscript = "select Actor_name,Actor_PictureFilePath from actors ";
            DataSet dataSet = DataBaseCommon.Int.Query(sqlscript);
            if (dataSet != null && dataSet.Tables.Count > 0)
            {
                foreach (DataRow dr in dataSet.Tables[0].Rows)
                {
                    KaraokActor actor = new KaraokActor()
                    {
                        Actor_name = ValidHelper.ToStr(dr["Actor_name"]),
                        Actor_photo = ValidHelper.ToStr(dr["Actor_PictureFilePath"])
                    };
                    // Dictionary.Add throws on a repeated Actor_name, so two actors with the same
                    // name end the method with an exception instead of returning a result.
                    actorSet.Add(actor.Actor_name, actor);
                }
            }
            return actorSet;
        }


        /// <summary>
        /// 得到数据表字段
        /// </summary>
        /// <returns></returns>
        public List<KaraokMediaField> Karaok_GetTableColumn(string TableName = "importmedias")
        {
            // Any exception, including a missing table or a connection failure, turns into an
            // empty list. An empty result therefore does not tell the caller why it is empty.
            try
            {
                List<KaraokMediaField> list = new List<KaraokMediaField>();
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    // Reads the column name, type name and stored length of the named table from
                    // the SQL Server catalog views. The left joins to identity columns and
                    // extended properties add no selected columns. syscolumns.length is in bytes,
                    // so an nvarchar(50) column reports 100.
                    string sqlscript = "select syscolumns.name , systypes.name as tname, syscolumns.length from sysobjects join syscolumns on sysobjects.id = syscolumns.id join systypes on syscolumns.xusertype =systypes.xusertype left join sys.identity_columns on sys.identity_columns.object_id = syscolumns.id and sys.identity_columns.column_id = syscolumns.colid left join sys.extended_properties on sys.extended_properties.major_id =syscolumns.id and sys.extended_properties.minor_id = syscolumns.colid where sysobjects.name = @tablename";
                    // A null table name is sent as DBNull, which matches no table and leads to an
                    // empty list.
                    DataSet dataSet = DataBaseCommon.Int.Query(sqlscript, new SqlParameter("@tablename", (object)TableName ?? DBNull.Value));
                    if (dataSet != null && dataSet.Tables.Count > 0)
                    {
                        foreach (DataRow dr in dataSet.Tables[0].Rows)
                        {
                            KaraokMediaField field = new KaraokMediaField()
                            {
                                Length = Convert.ToInt32(dr["length"].ToString()),
                                Name = dr["name"].ToString()
                            };
                            // Maps each type name to a .NET type: varchar and nvarchar become
                            // string, int becomes int, and any name not listed falls back to
                            // string.
                            switch (dr["tname"].ToString().ToLower())
                            {
                                case "varchar":
                                case "nvarchar": field.FieldType = typeof(string); break;
                                case "int": field.FieldType = typeof(int); break;
                                case "price": field.FieldType = typeof(Decimal); break;

                                default:
                                    field.FieldType = typeof(string);
                                    break;
                            }
                            list.Add(field);
                        }
                        return list;
                    }
                }
                else
                {

                    // MySQL lists the columns through SHOW COLUMNS with the name in backticks. Any
                    // backtick inside the name is doubled so the name stays one identifier, for
                    // example a`b becomes `a``b`. This branch uses MysqlDbHelper with
                    // EndPoint.MysqlConnstring and does not fill Length.
                    string sqlscript = string.Format("show columns from `{0}`;", TableName.Replace("`", "``"));
                    var dt = MysqlDbHelper.Ins(EndPoint.MysqlConnstring).Query(sqlscript).Tables[0];
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            var field = new KaraokMediaField()
                            {
                                Name = ValidHelper.ToStr(dr["Field"]),
                            };
                            var Type = ValidHelper.ToStr(dr["Type"]).ToLower();
                            // This is a substring test, so "int(11)", "bigint(20)" and
                            // "tinyint(1)" all map to int.
                            if (Type.Contains("int"))
                            {
                                field.FieldType = typeof(int);
                            }
                            else if (Type.Contains("price"))
                            {
                                field.FieldType = typeof(Decimal);
                            }
                            else
                            {
                                field.FieldType = typeof(string);
                            }
                            list.Add(field);
                        }
                        return list;
                    }

                }
            }
            catch (Exception)
            {
                return new List<KaraokMediaField>();
            }
            // Reached when the query returned no table or no rows, and also for a MySQL table with
            // no columns.
            return new List<KaraokMediaField>();
        }

        /// <summary>
        /// 得到语种的ID
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, int> Karaok_GetTypes()
        {
            Dictionary<string, int> list = new Dictionary<string, int>();
            // Builds one name-to-Id list from the carriers, audios, languages and mediatypes
            // tables. The column aliases of the first SELECT name the result columns.
            string sql = "select carrier_Id as Id,Carrier_Name as Name from carriers union all "
               + "select Audio_Id,Audio_Name from audios   union all "
              + "select Language_Id,Language_Name from languages  union all "
               + "select MediaType_Id,MediaType_Name from mediatypes";
            DataSet ds = DataBaseCommon.Int.Query(sql);
            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // A name that appears in several of the four tables keeps the Id of whichever
                    // row comes last. Convert.ToInt32 throws on a non-numeric Id.
                    list[dr["name"].ToString()] = Convert.ToInt32(dr["Id"].ToString());
                }
            }
            return list;
        }

        /// <summary>
        /// 导入数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public void Karaok_Import(DataTable dt, List<KaraokMediaField> list, out int addcount, out int samecount, out int modifiycount)
        {
            // The counts stay 0 whenever any step throws, because the exception is caught and
            // logged below.
            addcount = 0; samecount = 0; modifiycount = 0;
            // The order matters: empty the ImportMedias staging table, bulk-copy the new rows into
            // it, run sp_sequence, run the batch import procedure, then run sp_sequence again.
            try
            {
                DataBaseCommon.Int.ExecuteSql("truncate table ImportMedias;");
                // Karaok_ImportTable copies only when dbtype is 1. On other databases the staging
                // table stays empty after the truncate, and the procedures run on no rows.
                Karaok_ImportTable(dt, list, "ImportMedias");

                int returnValue = 0;
                // The call uses a 1500 timeout argument and no parameters. returnValue is
                // overwritten by each procedure call and is not read afterwards.
                DataBaseCommon.Int.RunProcedure("sp_sequence", new IDataParameter[] { }, 1500, out returnValue);
                //开始导入
                IDataParameter[] parameters = new IDataParameter[] {
                 new SqlParameter("@i_iOverWrite",SqlDbType.Int,4,"0"),
                 new SqlParameter("@o_iAddedMedias",SqlDbType.Int),
                 new SqlParameter("@o_iSameMedias",SqlDbType.Int),
                 new SqlParameter("@o_iModifiedMedias",SqlDbType.Int)
                };
                // @i_iOverWrite is set to 0 explicitly. The other three parameters are switched to
                // Output so that the procedure can fill them with its add, same and modified
                // counts.
                parameters[0].Value = 0;
                parameters[1].Direction = ParameterDirection.Output;
                parameters[2].Direction = ParameterDirection.Output;
                parameters[3].Direction = ParameterDirection.Output;
                DataBaseCommon.Int.RunProcedure("SP_DealWithBatchImportedMedias", parameters, 1500, out returnValue);
                // The output values are read only after the procedure has returned. A NULL output
                // value makes Convert.ToInt32 throw, which skips the second sp_sequence and goes
                // to the catch.
                addcount = Convert.ToInt32(parameters[1].Value);
                samecount = Convert.ToInt32(parameters[2].Value);
                modifiycount = Convert.ToInt32(parameters[3].Value);
                DataBaseCommon.Int.RunProcedure("sp_sequence", new IDataParameter[] { }, 1500, out returnValue);
            }
            catch (Exception e)
            {
                // Only the exception message is logged, and the exception is not rethrown.
                ClassLoger.Error("CloudMusicService", "LocalAccess:Karaok_Import()", e.Message);
            }
        }

        /// <summary>
        /// 批量导入
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public void Karaok_ImportTable(DataTable dt, List<KaraokMediaField> list, string TableName = "cloud_Musicrecord")
        {
            // Only dbtype 1 does any work. For other database types the method returns without
            // copying anything.
            if (DataBaseCommon.Int.dbtype == 1)
            {
                try
                {
                    using (SqlBulkCopy bulk = new SqlBulkCopy(Thunder.Ins.Karaok.connstring))
                    {
                        bulk.DestinationTableName = TableName;
                        // Column mappings come from the field list, not from dt. Only the listed
                        // columns are copied, and each name must exist in both dt and the
                        // destination table.
                        foreach (var item in list)
                        {
                            bulk.ColumnMappings.Add(item.Name, item.Name);
                        }
                        // Allows 300 seconds for the copy before it times out.
                        bulk.BulkCopyTimeout = 300;
                        bulk.WriteToServer(dt);
                        bulk.Close();
                    }
                }
                catch (Exception es)
                {
                    // Failures are logged at Info level and swallowed, so Karaok_Import goes on to
                    // run its procedures on whatever the staging table holds.
                    ClassLoger.Info("Karaok_ImportTable", es.Message);

                }

            }
        }

        /// <summary>
        /// 歌星导入
        /// </summary>
        /// <param name="procedure"></param>
        public void Karaok_ImportSinger(string procedure = "Cloud_Sp_ImportedActors")
        {
            // Runs the named procedure without parameters and closes the returned object at once,
            // because no result from it is read.
            DataBaseCommon.Int.RunProcedure(procedure, new IDataParameter[] { }).Close();
        }

        /// <summary>
        /// 修改云点播的歌库信息
        /// </summary>
        /// <param name="Mediamodel"></param>
        public void Karaok_ModifyMedias(KaraokImportMedia Mediamodel)
        {
            try
            {
                // The serial number is Music_No up to its last '.', so "1234567.mpg" gives
                // "1234567". A Music_No with no dot makes LastIndexOf return -1, and the resulting
                // Substring exception is caught and logged below.
                SqlParameter[] pars = new SqlParameter[]{
                     new SqlParameter("@serialno", Mediamodel.Music_No.Substring(0, Mediamodel.Music_No.LastIndexOf('.'))),
                     new SqlParameter("@name", Mediamodel.Music_Name),
                     new SqlParameter("@lname", Mediamodel.Music_Language),
                     new SqlParameter("@type1", Mediamodel.Music_Theme1),
                     new SqlParameter("@type2", Mediamodel.Music_Theme2),
                     new SqlParameter("@jianpin", Mediamodel.Music_JianPin),
                     new SqlParameter("@pinyin", Mediamodel.Music_PinYin),
                     new SqlParameter("@sname1", Mediamodel.SName1),
                     new SqlParameter("@sname2", Mediamodel.SName2),
                     new SqlParameter("@sname3", Mediamodel.SName3),
                     new SqlParameter("@sname4", Mediamodel.SName4),
                     new SqlParameter("@ltype", Mediamodel.Music_LanguageType),
                     new SqlParameter("@volume", Mediamodel.Music_VolumeVal),
                     new SqlParameter("@stroke", Mediamodel.Music_Stroke),
                     new SqlParameter("@bihua", Mediamodel.Music_BiHua),
                     new SqlParameter("@videoformat", Mediamodel.Music_Format),
                     new SqlParameter("@audioformat", Mediamodel.Music_AudioType),
                     new SqlParameter("@videotype", Mediamodel.Music_VideoType),
                     new SqlParameter("@ztrack", Mediamodel.Music_ZTrack),
                     new SqlParameter("@ytrack", Mediamodel.Music_YTrack),
                     new SqlParameter("@lyric", Mediamodel.Music_Lyric) 
                };
                // This method always uses SqlClient parameters and has no dbtype branch. The
                // object RunProcedure returns is closed and disposed without reading any result.
                var ds = DataBaseCommon.Int.RunProcedure("cloud_sp_modifyMedias", pars);
                ds.Close();
                ds.Dispose();
            }
            catch (Exception e)
            {
                ClassLoger.Error("CloudMusicService", "LibraryRefViewmodel:Karaok_ModifyMedias()", e.Message);
            }
        }


        /// <summary>
        /// 修改云点播的歌星信息
        /// </summary>
        /// <param name="Actormodel"></param>
        public void Karaok_ActorManage(KaraokActor Actormodel)
        {
            try
            {
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    SqlParameter[] pars = new SqlParameter[]{
                     new SqlParameter("@actor_no", Actormodel.Actor_no),
                     new SqlParameter("@actor_name",Actormodel.Actor_name),
                     new SqlParameter("@actor_typename",Actormodel.Actor_typename),
                     new SqlParameter("@actor_photo",Actormodel.Actor_photo),
                     new SqlParameter("@actor_jianpin",Actormodel.Actor_jianpin),
                     new SqlParameter("@actor_pinyin",Actormodel.Actor_pinyin)
                };
                    var ds = DataBaseCommon.Int.RunProcedure("cloud_sp_modifyactor", pars);
                    ds.Close();
                    ds.Dispose();
                }
                else
                {
                    // The MySQL call passes one parameter more than the SQL Server call:
                    // @actor_id, filled from Actor_no like @actor_no.
                    MySqlParameter[] pars = new MySqlParameter[]{
                     new MySqlParameter("@actor_no", Actormodel.Actor_no),
                     new MySqlParameter("@actor_name",Actormodel.Actor_name),
                     new MySqlParameter("@actor_typename",Actormodel.Actor_typename),
                     new MySqlParameter("@actor_photo",Actormodel.Actor_photo),
                     new MySqlParameter("@actor_jianpin",Actormodel.Actor_jianpin),
                     new MySqlParameter("@actor_pinyin",Actormodel.Actor_pinyin),
                     new MySqlParameter("@actor_id",Actormodel.Actor_no)
                };
                    var ds = DataBaseCommon.Int.RunProcedure("cloud_sp_modifyactor", pars);
                    ds.Close();
                    ds.Dispose();
                }
            }
            catch (Exception e)
            {
                ClassLoger.Error("CloudMusicService", "LibraryRefViewmodel:Karaok_ActorManage()", e.Message);
            }
        }

        public DataSet KaraoK_GetData(string sqlscript)
        {
            // Runs any caller-supplied SQL text as it is and passes 300 through to the helper's
            // Query overload.
            return DataBaseCommon.Int.Query(sqlscript, 300);
        }


        public int Karaok_AddSongVersion(string url, string version)
        {
            // The truncate runs before the insert in the same call, so Cloud_SongVersion holds
            // only this one url and version row afterwards.
            var sql = "truncate table Cloud_SongVersion;  INSERT INTO Cloud_SongVersion (url,version) values(@url,@version)  ";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                var sqlparam = new SqlParameter[]{
                    new SqlParameter("@version",version),
                    new SqlParameter("@url",url)
                };
                return DataBaseCommon.Int.ExecuteSql(sql, sqlparam);
            }
            else
            {
                MySqlParameter[] parameters = new MySqlParameter[]{
                    new MySqlParameter("@version",version),
                    new MySqlParameter("@url",url)
                };
                return DataBaseCommon.Int.ExecuteSql(sql, parameters);
            }
        }
        #endregion

        #region 导入

        #region 设置表
        /// <summary>
        /// 更新上传地址
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public int Karaok_UpdateSongVersion(string url)
        {
            // Has no WHERE clause, so every row's url is updated. After Karaok_AddSongVersion that
            // is the single stored row.
            var sql = "update Cloud_SongVersion set url=@url ";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                var sqlparam = new SqlParameter[]{
                    new SqlParameter("@url",url)
                };
                return DataBaseCommon.Int.ExecuteSql(sql, sqlparam);
            }
            else
            {
                return DataBaseCommon.Int.ExecuteSql(sql, new MySqlParameter("@url", url));
            }
        }

        /// <summary>
        /// 得到相应的配置
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetSystemSettingInfo(string key)
        {
            DataSet dt = new DataSet();
            var sql = "select SettingInfo_Value from systemsettinginfo where SettingInfo_Name=@key";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                dt = DataBaseCommon.Int.Query(sql, new SqlParameter("@key", key));
            }
            else
            {
                dt = DataBaseCommon.Int.Query(sql, new MySqlParameter("@key", key));
            }
            // Returns the first matching row's value, and an empty string when the key is not
            // found or the query gave no table.
            if (dt != null && dt.Tables.Count > 0 && dt.Tables[0].Rows.Count > 0)
            {
                return dt.Tables[0].Rows[0]["SettingInfo_Value"].ToString();
            }
            return "";
        }

        public DataTable GetAllFileServeros()
        {
            // Reads every Cloud_ServerOs row through DbHelper on the Karaok connection string,
            // with no dbtype branch.
            return DbHelper.Ins(Thunder.Ins.Karaok.connstring).Query("select * from Cloud_ServerOs").Tables[0];
        }

        /// <summary>
        /// 得到内容列表
        /// </summary>
        /// <returns></returns>
        public List<KtvCloud_Content> GetKtvContent()
        {
            List<KtvCloud_Content> ktvcontentlist = new List<KtvCloud_Content>();
            // Only content of type 2 that is not yet downloaded (content_isdown = 0) is listed.
            var sql = "select * from ktvcloud_content where content_isdown=0 and content_type=2";
            // The first table is indexed without checking the dataset for null first.
            var dt = DataBaseCommon.Int.Query(sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    KtvCloud_Content ktvcontent = new KtvCloud_Content();
                    // Every integer and date field goes through Convert on the ToString text. A
                    // DBNull becomes "" and throws, which ends the whole list with an exception.
                    ktvcontent.Content_id = Convert.ToInt32(dr["Content_id"].ToString());
                    ktvcontent.Content_name = dr["Content_name"].ToString();
                    ktvcontent.Content_author = dr["Content_author"].ToString();
                    ktvcontent.Content_desc = dr["Content_desc"].ToString();
                    ktvcontent.Content_ver = dr["Content_ver"].ToString();
                    ktvcontent.Content_path = dr["Content_path"].ToString();
                    ktvcontent.Content_unpath = dr["Content_unpath"].ToString();
                    ktvcontent.Content_isuse = Convert.ToInt32(dr["Content_isuse"].ToString());
                    ktvcontent.Content_isdown = Convert.ToInt32(dr["Content_isdown"].ToString());
                    ktvcontent.Content_bagtype = Convert.ToInt32(dr["Content_bagtype"].ToString());
                    ktvcontent.Content_type = Convert.ToInt32(dr["Content_type"].ToString());
                    ktvcontent.Content_time = Convert.ToDateTime(dr["Content_time"].ToString());
                    ktvcontentlist.Add(ktvcontent);
                }
            }
            return ktvcontentlist;
        }

        /// <summary>
        /// 更新ktvcloud_content
        /// </summary>
        /// <param name="conid"></param>
        /// <param name="path"></param>
        /// <param name="unpath"></param>
        public int UpdateKtvContent(int conid, string path, string unpath)
        {
            // Updates both paths of one content row by its id. Parameters are bound by name, so
            // the order in the arrays does not matter.
            var sql = "update ktvcloud_content set content_path=@path,content_unpath=@unpath where content_id=@id";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                SqlParameter[] par = new SqlParameter[]{
                    new SqlParameter("@unpath",unpath),
                    new SqlParameter("@path",path),
                    new SqlParameter("@id",conid)
                };
                return DataBaseCommon.Int.ExecuteSql(sql, par);
            }
            else
            {
                MySqlParameter[] par = new MySqlParameter[]{
                    new MySqlParameter("@unpath",unpath),
                    new MySqlParameter("@path",path),
                    new MySqlParameter("@id",conid)
                };
                return DataBaseCommon.Int.ExecuteSql(sql, par);
            }

        }

        #endregion

        #region 黑单

        /// <summary>
        /// Reads one page of the blacklist through the Cloud_Sp_GetBlacklist procedure. The first
        /// result table holds the page rows and the second holds the total row count in a column
        /// named Record.
        /// </summary>
        public ObservableCollection<ShowMusic> GetBlackList(int index, int size, int blacktype, out int count)
        {
            var collect = new ObservableCollection<ShowMusic>();
            DataSet dt = new DataSet();
            count = 0;
            if (DataBaseCommon.Int.dbtype == 1)
            {
                SqlParameter[] parameters = new SqlParameter[]{
                    new SqlParameter("@pageindex",index),
                    new SqlParameter("@pagesize",size),
                    new SqlParameter("@blacktype",blacktype)
                };
                dt = DataBaseCommon.Int.RunProcedure("Cloud_Sp_GetBlacklist", parameters, "music");
            }
            else
            {
                MySqlParameter[] parameters = new MySqlParameter[]{
                    new MySqlParameter("@pageindex",index),
                    new MySqlParameter("@pagesize",size),
                    new MySqlParameter("@blacktype",blacktype)
                };
                dt = DataBaseCommon.Int.RunProcedure("Cloud_Sp_GetBlacklist", parameters, "music");
            }
            if (dt != null && dt.Tables.Count > 0)
            {
                if (dt.Tables.Count > 1 && dt.Tables[1].Rows.Count > 0)
                {
                    // count stays 0 unless the procedure returned the second table with at least
                    // one row.
                    count = int.Parse(dt.Tables[1].Rows[0]["Record"].ToString());
                }
                // No is the position within the current page, starting at 0, so the first row of
                // every page gets No 0 whatever the page index is.
                int index2 = 0;
                foreach (DataRow dr in dt.Tables[0].Rows)
                {
                    collect.Add(new ShowMusic
                    {
                        No = index2,
                        Music_No = dr["musicno"].ToString(),
                        Music_Caption = dr["name"].ToString(),
                        Music_SingerName = dr["singer"].ToString()
                    });
                    index2++;
                }
            }
            return collect;
        }

        /// <summary>
        /// 清空所有的黑名单
        /// </summary>
        /// <param name="blacktype"></param>
        public void DelAllBlack(int blacktype)
        {
            // Removes every blacklist row of the given type. The int type is written into the SQL
            // text.
            string sql = "delete from Cloud_BlackList where blacktype=" + blacktype;
            DataBaseCommon.Int.ExecuteSql(sql);
        }

        /// <summary>
        /// 得到媒体文件属性字典
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, Media_meta> GetMediaMetaDic()
        {
            var dic = new Dictionary<int, Media_meta>();
            var sql = "select media_serialno,media_info,media_islocal from Media_meta";
            // The dataset is indexed without a null check. The serial number becomes the key, with
            // -1 for a value that does not parse.
            var dt = DataBaseCommon.Int.Query(sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    Media_meta meta = new Media_meta();
                    meta.media_serialno = ValidHelper.TryToInt(dr["media_serialno"], -1);
                    meta.media_info = ValidHelper.ToStr(dr["media_info"]);
                    meta.media_islocal = ValidHelper.TryToInt(dr["media_islocal"], -1);
                    // A later row with the same serial replaces an earlier one in the dictionary.
                    dic[meta.media_serialno] = meta;
                }

            }
            return dic;
        }

        /// <summary>
        /// 得到服务器索引歌曲列表里面删除了的歌曲
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, int> GetDeletMusicInfo()
        {
            var dic = new Dictionary<int, int>();
            // Builds a set of the music_no values in errormusicno, each mapped to 1. Values that
            // do not parse all collapse into the key -1.
            var sql = "select * from errormusicno";
            var dt = DataBaseCommon.Int.Query(sql).Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                if (!dic.ContainsKey(ValidHelper.TryToInt(dr["music_no"], -1)))
                {
                    dic[ValidHelper.TryToInt(dr["music_no"], -1)] = 1;
                }
            }
            return dic;
        }

        /// <summary>
        /// 得到点歌屏黑名单歌曲编号列表
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetBlackList()
        {
            Dictionary<string, string> blackmusicnodic = new Dictionary<string, string>();
            // Any exception is swallowed, and whatever was collected up to that point is returned,
            // possibly nothing.
            try
            {
                var sql = "select distinct musicno from cloud_blacklist where blacktype=1";
                var dt = DataBaseCommon.Int.Query(sql).Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Only the keys matter; every value is an empty string, so the dictionary
                        // serves as a lookup set of blacklisted song numbers of type 1.
                        blackmusicnodic[ValidHelper.ToStr(dr["musicno"])] = "";
                    }
                }
            }
            catch
            {

            }
            return blackmusicnodic;
        }

        /// <summary>
        /// 判断是否是黑名单的歌
        /// </summary>
        /// <param name="music_no"></param>
        /// <returns></returns>
        public bool JudgeBlackMusicno(int music_no)
        {
            try
            {
                // Counts matching rows of any blacktype, not only song entries.
                var sql = "select count(*) from Cloud_BlackList where musicno=@no";
                var returnobj = new object();
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    returnobj = DataBaseCommon.Int.GetSingle(sql, new SqlParameter("@no", music_no));
                }
                else
                {
                    returnobj = DataBaseCommon.Int.GetSingle(sql, new MySqlParameter("@no", music_no));
                }
                // A null or non-numeric result counts as 0 and gives false. Any exception also
                // ends in false at the bottom of the method.
                return ValidHelper.TryToInt(returnobj, 0) > 0;
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// 得到黑名单歌手
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetBlackSingerList()
        {
            Dictionary<string, string> blackmusicnodic = new Dictionary<string, string>();
            var sql = "select singer from cloud_blacklist where blacktype=2";
            // Takes singer names from type 2 entries. Writing them through the indexer removes
            // duplicate names, and values are empty strings.
            var dt = DataBaseCommon.Int.Query(sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    blackmusicnodic[ValidHelper.ToStr(dr["singer"])] = "";
                }
            }
            return blackmusicnodic;
        }

        /// <summary>
        /// 添加黑名单
        /// </summary>
        /// <returns></returns>
        public bool AddBackList(ShowMusic music, int blacktype = 1)
        {
            var sql = "";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                // The T-SQL batch inserts only when no row with this musicno exists, whatever its
                // blacktype. The method returns true only when ExecuteSql reports a positive
                // count.
                sql = " if(select count(*) from Cloud_BlackList where musicno=@no)=0 begin insert into cloud_blacklist (musicno,name,singer,blacktype) values(@no,@name,@singer,@blacktype) end";
                SqlParameter[] par = new SqlParameter[]{
                    new SqlParameter("@no",music.Music_No),
                    new SqlParameter("@name",music.Music_Caption),
                    new SqlParameter("@singer",music.Music_SingerName),
                    new SqlParameter("@blacktype",blacktype)
                };
                return DataBaseCommon.Int.ExecuteSql(sql, par) > 0;
            }
            else
            {
                sql = "  insert into cloud_blacklist (musicno,name,singer,blacktype) values(@no,@name,@singer,@blacktype) ";
                MySqlParameter[] par = new MySqlParameter[]{
                    new MySqlParameter("@no",music.Music_No),
                    new MySqlParameter("@name",music.Music_Caption),
                    new MySqlParameter("@singer",music.Music_SingerName),
                    new MySqlParameter("@blacktype",blacktype)
                };
                return DataBaseCommon.Int.ExecuteSql(sql, par) > 0;
            }

        }

        /// <summary>
        /// 添加黑名单
        /// </summary>
        /// <returns></returns>
        public bool AddBackSinger(ShowMusic music, int blacktype = 1)
        {
            var sql = "";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                // On SQL Server, a singer is added only if no row with the same singer and
                // blacktype exists. The batch runs as one statement and returns true on a positive
                // count.
                sql = " if(select count(*) from Cloud_BlackList where singer=@singer and blacktype=@blacktype)=0 begin insert into cloud_blacklist (musicno,name,singer,blacktype) values(@no,@name,@singer,@blacktype) end";
                SqlParameter[] par = new SqlParameter[]{
                    new SqlParameter("@no",music.Music_No),
                    new SqlParameter("@name",music.Music_Caption),
                    new SqlParameter("@singer",music.Music_SingerName),
                    new SqlParameter("@blacktype",blacktype)
                };
                return DataBaseCommon.Int.ExecuteSql(sql, par) > 0;
            }
            else
            {
                // On MySQL the duplicate check is a separate count query. It reuses the full
                // parameter array, which is then passed again to the insert.
                sql = "select count(*) from Cloud_BlackList where singer=@singer and blacktype=@blacktype";
                MySqlParameter[] par = new MySqlParameter[]{
                    new MySqlParameter("@no",music.Music_No),
                    new MySqlParameter("@name",music.Music_Caption),
                    new MySqlParameter("@singer",music.Music_SingerName),
                    new MySqlParameter("@blacktype",blacktype)
                };
                var backdt = DataBaseCommon.Int.Query(sql, par).Tables[0];
                // Inserts only when the count row exists and reads 0. A missing row or a non-zero
                // count returns false without writing anything.
                if (backdt != null && backdt.Rows.Count > 0 && ValidHelper.TryToInt(backdt.Rows[0][0], 0) == 0)
                {
                    sql = "  insert into cloud_blacklist (musicno,name,singer,blacktype) values(@no,@name,@singer,@blacktype) ";
                    return DataBaseCommon.Int.ExecuteSql(sql, par) > 0;
                }
                return false;
            }
        }

        /// <summary>
        /// 删除黑名单
        /// </summary>
        /// <returns></returns>
        public bool DelBlackList(string musicno, string singername, int blacktype = 1)
        {
            // blacktype 1 deletes by song number. Any other value deletes by singer name, and
            // blacktype itself is written into the SQL text.
            if (blacktype == 1)
            {
                var sql = "delete from cloud_blacklist where musicno=@no and blacktype=" + blacktype;
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    return DataBaseCommon.Int.ExecuteSql(sql, new SqlParameter("@no", musicno)) > 0;
                }
                else
                {
                    return DataBaseCommon.Int.ExecuteSql(sql, new MySqlParameter("@no", musicno)) > 0;
                }
            }
            else
            {
                var sql = "delete from cloud_blacklist where singer=@singer and blacktype=" + blacktype;
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    return DataBaseCommon.Int.ExecuteSql(sql, new SqlParameter("@singer", singername)) > 0;
                }
                else
                {
                    return DataBaseCommon.Int.ExecuteSql(sql, new MySqlParameter("@singer", singername)) > 0;
                }
            }
        }
        /// <summary>
        /// 添加黑名单
        /// </summary>
        /// <param name="musicno"></param>
        /// <param name="blacktype">1歌曲编号2歌手</param>
        /// <returns></returns>
        public bool AddBackList(string musicno, int blacktype = 1)
        {
            // Turns a bare song number or singer name into a ShowMusic and then calls the
            // ShowMusic overloads. Type 1 looks the song up in Cloud_MusicInfo, and every other
            // type is handled as a singer.
            ShowMusic music = new ShowMusic();
            if (blacktype == 1)
            {
                var sql = "select Music_No,Music_Name,Music_Singer from Cloud_MusicInfo where Music_No=@musicno";
                SqlParameter[] par = new SqlParameter[] { new SqlParameter("@musicno", musicno.Substring(0, 7)) };
                var musicdt = new DataTable();
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    musicdt = DataBaseCommon.Int.Query(sql, par).Tables[0];
                }
                else
                {
                    musicdt = DataBaseCommon.Int.Query(sql, new MySqlParameter("@musicno", musicno)).Tables[0];
                }
                // Only the first matching song row is used. If no song matches, nothing is added
                // and the method returns false at the end.
                if (musicdt != null && musicdt.Rows.Count > 0)
                {
                    music.Music_No = musicdt.Rows[0]["Music_No"].ToString();
                    music.Music_Caption = musicdt.Rows[0]["Music_Name"].ToString();
                    music.Music_SingerName = musicdt.Rows[0]["Music_Singer"].ToString();
                    return AddBackList(music, blacktype);
                }
            }
            else
            {
                // Matches the given text against either singer name column and uses the first row
                // found.
                var sql = "select * from cloud_singer where singer_name=@name or singer_name2=@name";
                var singerdt = new DataTable();
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    singerdt = DataBaseCommon.Int.Query(sql, new SqlParameter("@name", musicno)).Tables[0];
                }
                else
                {
                    singerdt = DataBaseCommon.Int.Query(sql, new MySqlParameter("@name", musicno)).Tables[0];
                }
                if (singerdt != null && singerdt.Rows.Count > 0)
                {
                    // A known singer is stored with singer_id as its number and a fixed caption.
                    music.Music_No = singerdt.Rows[0]["singer_id"].ToString();
                    music.Music_Caption = "全部歌曲";
                    music.Music_SingerName = singerdt.Rows[0]["singer_name"].ToString();
                }
                else
                {
                    // An unknown singer gets a number from BlackSingerno and is stored under the
                    // name exactly as given.
                    music.Music_No = BlackSingerno();
                    music.Music_Caption = "全部歌曲";
                    music.Music_SingerName = musicno;
                }
                // Singers always go through AddBackSinger, which skips a singer already listed
                // with the same blacktype.
                return AddBackSinger(music, blacktype);
            }
            return false;
        }

        /// <summary>
        /// 得到不重复的黑名单编号
        /// </summary>
        /// <returns></returns>
        public string BlackSingerno()
        {
            // The number is the count of singer entries plus one, returned as text. For example,
            // with 4 type 2 rows it returns "5".
            var sql = "select count(*)+1 from cloud_blacklist where blacktype=2";
            return ValidHelper.ToStr(DataBaseCommon.Int.Query(sql).Tables[0].Rows[0][0]);
        }

        #endregion
        #endregion
    }
}
