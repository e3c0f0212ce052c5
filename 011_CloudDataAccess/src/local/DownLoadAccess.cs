/*
 * Reads and writes the tables behind a local media server's download queue, add-media queue,
 * import (move) queue, file-server list and settings table. Most methods pick SQL Server syntax
 * and SqlClient parameters when DataBaseCommon.Int.dbtype is 1, and MySQL syntax and MySqlClient
 * parameters otherwise, then run the statement through the shared DataBaseCommon.Int helper.
 * ImportDownLoad copies a catalogue row from Cloud_Music into Cloud_DownLoad, GetNeedDown pages
 * the rows still waiting, and DelDown or UpdateDownPath change them. For imports, InsertCanMove
 * adds or refreshes pending Cloud_CanMove rows (state 0), GetCanMove reads them,
 * UpdateCanMove(int, string) marks them done (state 1), and GetCanDelMove lists done rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.ShowModels.local;

namespace Cloud.DataAccess.local
{
    /// <summary>
    /// Holds no fields, so every call works only on the database and instances can be shared or
    /// recreated freely.
    /// </summary>
    public class DownLoadAccess
    {
        #region 删除服务器媒体管理
        /// <summary>
        /// 修改存储路径为空
        /// </summary>
        /// <param name="mid"></param>
        /// <returns></returns>
        public int UpdateDownPath(int mid)
        {
            // Only rows still waiting (addtime null) lose their path, so rows already added keep
            // theirs; the update touches every such row for the music id.
            string sql = "update cloud_download set savepath='' where music_Id=@mid  and addtime is null";
            // Both branches run the same statement text; only the parameter type differs, because
            // the shared helper expects parameters of the active provider.
            if (DataBaseCommon.Int.dbtype == 1)
            {
                System.Data.SqlClient.SqlParameter[] param ={
                    new System.Data.SqlClient.SqlParameter("@mid",mid)
                                                      };
                return DataBaseCommon.Int.ExecuteSql(sql, param);
            }
            else
            {
                MySql.Data.MySqlClient.MySqlParameter[] param ={
                    new MySql.Data.MySqlClient.MySqlParameter("@mid",mid)
                                                      };
                return DataBaseCommon.Int.ExecuteSql(sql, param);
            }
        }

        /// <summary>
        /// 获取可以删除列表
        /// </summary>
        /// <returns></returns>
        public List<CanDelete> GetCanDelete()
        {
            List<CanDelete> list = new List<CanDelete>();
            // Any failure, including a bad value in a row, is swallowed, so the caller may get an
            // empty or partly filled list rather than an exception.
            try
            {
                System.Data.DataSet data = new System.Data.DataSet();
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    // Runs the stored procedure with no arguments and reads back a data set whose
                    // result table is named deletemusic.
                    data = DataBaseCommon.Int.RunProcedure("Cloud_Sp_GetCanDelete", new System.Data.SqlClient.SqlParameter[0], "deletemusic", 300);
                }
                else
                {
                    data = DataBaseCommon.Int.RunProcedure("Cloud_Sp_GetCanDelete", new MySql.Data.MySqlClient.MySqlParameter[0], "deletemusic", 300);
                }
                // Only the first result table is read; a null data set or one with no tables gives
                // an empty list.
                if (data != null && data.Tables.Count > 0)
                {
                    foreach (System.Data.DataRow row in data.Tables[0].Rows)
                    {
                        list.Add(new CanDelete
                        {
                            FileType = Convert.ToInt32(row["filetype"].ToString()),
                            MusicId = Convert.ToInt32(row["Music_Id"].ToString()),
                            MusicNo = row["Music_No"].ToString()
                        });
                    }
                }
            }
            catch
            {
            }

            return list;
        }

        #endregion

        #region 下载
        /// <summary>
        /// 刷新下载列表
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public List<DownInfo> GetNeedDown(int index = 0)
        {
            List<DownInfo> list = new List<DownInfo>();

            // Pages through waiting rows (AddTime null) in id order, at most 100 at a time,
            // starting at index inclusive. The next page starts at the last id plus one; passing
            // the last id again returns that row a second time. With the default index 0 the first
            // 100 waiting rows come back.
            string sql = string.Format("select top 100 id,music_id,music_no,Music_Caption,music_singer,savepath,music_version from Cloud_DownLoad where AddTime is null and id>={0} order by id asc", index);
            System.Data.DataTable dt = new System.Data.DataTable();
            if (DataBaseCommon.Int.dbtype == 1)
            {
                // Only the first result table is read; the SQL Server text uses TOP while the
                // MySQL text below uses LIMIT for the same 100-row cap.
                dt = DataBaseCommon.Int.Query(sql).Tables[0];
            }
            else
            {
                // The SQL Server text built above is replaced here, because MySQL needs LIMIT
                // instead of TOP.
                sql = string.Format("select id,music_id,music_no,Music_Caption,music_singer,savepath,music_version from Cloud_DownLoad where AddTime is null and id>={0} order by id asc limit 100", index);
                dt = DataBaseCommon.Int.Query(sql).Tables[0];
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (System.Data.DataRow row in dt.Rows)
                {

                    // Numeric columns that cannot be read fall back to -1 through TryToInt, so
                    // callers can tell a missing id from a real one.
                    list.Add(new DownInfo
                    {
                        id = Common.com.ValidHelper.TryToInt(row["id"], -1),
                        musicid = Common.com.ValidHelper.TryToInt(row["music_id"], -1),
                        musicno = Common.com.ValidHelper.ToStr(row["music_no"]),
                        name = Common.com.ValidHelper.ToStr(row["Music_Caption"]),
                        actor = Common.com.ValidHelper.ToStr(row["music_singer"]),
                        savepath = Common.com.ValidHelper.ToStr(row["savepath"]),
                        version = Common.com.ValidHelper.ToStr(row["music_version"])
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// 添加需要下载停歌曲
        /// </summary>
        /// <param name="musicId"></param>
        /// <returns></returns>
        public int ImportDownLoad(string musicId)
        {

            // The first seven characters are bound as @id and matched against Cloud_Music.Music_No
            // and Cloud_DownLoad.music_Id, while the whole string is stored as Music_No. For
            // "ABCDEFGxx", @id is "ABCDEFG" and @mno is the full value. A string shorter than
            // seven characters throws ArgumentOutOfRangeException, and null throws
            // NullReferenceException.
            string musicNo = musicId.Substring(0, 7);
            if (DataBaseCommon.Int.dbtype == 1)
            {
                // A single batch checks for an existing queue row, then copies the catalogue row
                // with a fresh DownTime, IsDel 0 and null AddTime and SavePath, so the new row
                // counts as waiting for GetNeedDown. It also removes the matching type-0 import
                // record. If the row already exists, nothing is inserted or deleted.
                string sql = " if(select count(*) from Cloud_DownLoad where music_Id=@id)=0 begin insert into Cloud_DownLoad(Music_Id,Music_No,Music_Version,Music_VersionDate,DownTime,IsDel,Addtime,SavePath,Music_Caption,Music_Singer,Music_Language,Music_Theme1,Music_Star,Music_Lid,Music_Theme2,Music_IsReplace,Music_LanguageType)   select  Music_No as Music_Id,"
                   + "@mno as Music_No,Music_LastVersion,Music_LastVersiondate,GETDATE() downtime,0 isdel,null addtime,null savepath,Music_Caption,sname1,lname,null theme1,null star, null lid,null theme2,0 isreplace,Music_LanguageType from  Cloud_Music where Music_No=@id;"
                   + "   delete Cloud_ServerImport where Import_MId=@id and import_Type=0 end";
                System.Data.SqlClient.SqlParameter[] param ={
                    new System.Data.SqlClient.SqlParameter("@id",musicNo),
                    new System.Data.SqlClient.SqlParameter("@mno",musicId)
                                                      };
                // The SQL Server path returns whatever ExecuteSql reports for the whole batch,
                // including when the row already existed.
                return DataBaseCommon.Int.ExecuteSql(sql, param);
            }
            else
            {
                // MySQL gets no IF block, so the existence check runs as its own query before the
                // insert. The check and the insert are separate round trips.
                string sql = "select count(*) from Cloud_DownLoad where music_Id=@id";
                MySql.Data.MySqlClient.MySqlParameter[] param ={
                    new MySql.Data.MySqlClient.MySqlParameter("@id",musicNo),
                    new MySql.Data.MySqlClient.MySqlParameter("@mno",musicId)
                                                      };
                if (!DataBaseCommon.Int.Exists(sql, param))
                {
                    // Same copy-and-delete as the SQL Server batch, written with now() and "delete
                    // from", and sent as two statements in one ExecuteSql call.
                    sql = "insert into Cloud_DownLoad(Music_Id,Music_No,Music_Version,Music_VersionDate,DownTime,IsDel,Addtime,SavePath,Music_Caption,Music_Singer,Music_Language,Music_Theme1,Music_Star,Music_Lid,Music_Theme2,Music_IsReplace,Music_LanguageType)   select  Music_No as Music_Id,"
                   + "@mno as Music_No,Music_LastVersion,Music_LastVersiondate,now() downtime,0 isdel,null addtime,null savepath,Music_Caption,sname1,lname,null theme1,null star, null lid,null theme2,0 isreplace,Music_LanguageType from  Cloud_Music where Music_No=@id;"
                   + "   delete from Cloud_ServerImport where Import_MId=@id and import_Type=0;";
                    return DataBaseCommon.Int.ExecuteSql(sql, param);
                }
            }
            // Reached only on the MySQL path when the music id is already queued, so 0 means
            // nothing was done there.
            return 0;
        }
        #endregion

        #region 增加媒体及媒体库
        /// <summary>
        /// 获取媒体增加状态
        /// </summary>
        /// <returns></returns>
        public int[] GetAddStatus()
        {
            // Both counts come from one row: total counts every queued add-media row and complete
            // counts those with state 1. With 10 rows of which 4 have state 1, the result is {10,
            // 4}.
            string sql = "select (select COUNT(*) from Cloud_CanAdd) total,(select COUNT(*) from Cloud_CanAdd where state=1) complete";
            System.Data.DataTable dt = DataBaseCommon.Int.Query(sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                // Convert.ToInt32 is applied to the raw cell, so the counts come back as plain
                // ints in the order total, complete.
                return new int[] { Convert.ToInt32(dt.Rows[0]["total"]), Convert.ToInt32(dt.Rows[0]["complete"]) };
            }
            // Null rather than {0, 0} is returned when no row comes back, so callers must check
            // for null before indexing.
            return null;
        }
        /// <summary>
        /// 清空增加媒体
        /// </summary>
        /// <returns></returns>
        public int ClearCanAdd(bool isclear)
        {
            string sql = "";
            if (isclear)
            {
                // When isclear is set, import-log rows of items still pending (state 0) are
                // removed first. This has to run before the truncate, because the subquery reads
                // Cloud_CanAdd.
                sql += "delete from cloud_ServerImport where import_mid in(select mid from Cloud_Canadd where state=0);";
            }
            // Truncate empties Cloud_CanAdd whatever the state of each row, so finished rows are
            // removed as well.
            sql += "truncate table Cloud_CanAdd";
            return DataBaseCommon.Int.ExecuteSql(sql);
        }
        #endregion

        #region 删除增加媒体日志
        public int ClearAddLog(int mid)
        {
            // Removes every import record for the id whatever its import_Type, unlike
            // ImportDownLoad, which deletes only type 0.
            string sql = "delete from Cloud_ServerImport where Import_Mid=@mid";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                System.Data.SqlClient.SqlParameter[] param ={
                                                   new System.Data.SqlClient.SqlParameter("@mid",mid)
                                                   };
                return DataBaseCommon.Int.ExecuteSql(sql, param);
            }
            else
            {
                MySql.Data.MySqlClient.MySqlParameter[] param ={
                    new  MySql.Data.MySqlClient.MySqlParameter("@mid",mid)
                                                      };
                return DataBaseCommon.Int.ExecuteSql(sql, param);
            }
        }
        #endregion
        #region 导入歌曲

        /// <summary>
        /// 导入歌曲到可增加媒体
        /// </summary>
        /// <param name="mid"></param>
        /// <param name="path"></param>
        /// <param name="mno"></param>
        /// <param name="name"></param>
        /// <param name="actor"></param>
        /// <param name="groupid"></param>
        /// <param name="isreplace"></param>
        /// <returns></returns>
        public int InsertCanAdd(int mid, string path, string mno, string name, string actor, int groupid,bool isreplace)
        {
            // A mid may appear only once in Cloud_CanAdd, whatever its state, so the check runs
            // before any insert.
            string sql = "select count(1) from Cloud_CanAdd where mid=@mid";
            bool exists = false;

            if (DataBaseCommon.Int.dbtype == 1)
            {
                System.Data.SqlClient.SqlParameter[] param =
                {
                    new System.Data.SqlClient.SqlParameter("@mid", mid),
                };
                exists = DataBaseCommon.Int.Exists(sql, param);
            }
            else//mysql
            {
                MySql.Data.MySqlClient.MySqlParameter[] param =
                {
                    new MySql.Data.MySqlClient.MySqlParameter("@mid", mid),
                };
                exists = DataBaseCommon.Int.Exists(sql, param);
            }
            if (exists)
            {
                // 2 means the mid was already queued and nothing was written; other values come
                // from ExecuteSql for the insert.
                return 2;
            }
            // New rows start at state 0, which GetAddStatus counts as not complete.
            sql = "insert into Cloud_CanAdd (mid,savepath,state,GroupId,musicno,name,actor,isreplace) values(@mid,@path,0,@groupid,@mno,@name,@actor,@isreplace)";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                System.Data.SqlClient.SqlParameter[] param =
                {
                    new System.Data.SqlClient.SqlParameter("@mid", mid),
                    new System.Data.SqlClient.SqlParameter("@path", path),
                    new System.Data.SqlClient.SqlParameter("@mno", mno),
                    new System.Data.SqlClient.SqlParameter("@name", name),
                    new System.Data.SqlClient.SqlParameter("@actor", actor),
                    new System.Data.SqlClient.SqlParameter("@groupid", groupid),
                    new System.Data.SqlClient.SqlParameter("@isreplace", isreplace)
                };
                return DataBaseCommon.Int.ExecuteSql(sql, param);
            }
            else//mysql
            {
                MySql.Data.MySqlClient.MySqlParameter[] param =
                {
                    new MySql.Data.MySqlClient.MySqlParameter("@mid", mid),
                    new MySql.Data.MySqlClient.MySqlParameter("@path", path),
                    new MySql.Data.MySqlClient.MySqlParameter("@mno", mno),
                    new MySql.Data.MySqlClient.MySqlParameter("@name", name),
                    new MySql.Data.MySqlClient.MySqlParameter("@actor", actor),
                    new MySql.Data.MySqlClient.MySqlParameter("@groupid", groupid),
                    new MySql.Data.MySqlClient.MySqlParameter("@isreplace", isreplace)
                };
                return DataBaseCommon.Int.ExecuteSql(sql, param);
            }
        }
        #endregion

        #region 删除需要下载歌曲
        /// <summary>
        /// 删除需要下载歌曲
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int DelDown(int id)
        {
            // Deletes by the queue row's own id column (the id that GetNeedDown returns), not by
            // music id.
            string sql = ("delete from Cloud_DownLoad where id =@id");
            if (DataBaseCommon.Int.dbtype == 1)
            {
                System.Data.SqlClient.SqlParameter[] param ={
                                                                 new System.Data.SqlClient.SqlParameter("@id",id)
                                              };
                return DataBaseCommon.Int.ExecuteSql(sql, param);
            }
            else
            {
                MySql.Data.MySqlClient.MySqlParameter[] param ={
                                                   new MySql.Data.MySqlClient.MySqlParameter("@id",id)
                                                   };
                return DataBaseCommon.Int.ExecuteSql(sql, param);
            }
        }
        #endregion

        #region 加载导入媒体
        /// <summary>
        /// 添加可导入媒体 
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public int InsertCanMove(MediaOrder m)
        {
            // Only a pending row (state 0) with the same number counts as existing. A row already
            // done (state 1) does not block a new pending row with the same number.
            string sql = "select count(1) from Cloud_CanMove where no=@no and state=0";
            // SQL Server form: order is a reserved word, so it is bracketed, and time is set by
            // getdate(); the MySQL form below uses backticks and now().
            string sql2 = "insert into Cloud_CanMove (mid,no,name,filepath,savepath,type,state,time,[order],groupid)values(@mid,@no,@name,@filepath,@savepath,@type,0,getdate(),@order,@groupid)";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                if (DataBaseCommon.Int.Exists(sql, new System.Data.SqlClient.SqlParameter("@no", m.mediano)))
                {
                    // An existing pending row is refreshed instead of duplicated, so the result is
                    // whatever UpdateCanMove reports.
                    return UpdateCanMove(m);
                }
                else
                {

                    System.Data.SqlClient.SqlParameter[] param ={
                                                   new System.Data.SqlClient.SqlParameter("@mid",m.mediaid),
                                                   new System.Data.SqlClient.SqlParameter("@no",m.mediano),
                                                   new System.Data.SqlClient.SqlParameter("@name",m.name),
                                                   new System.Data.SqlClient.SqlParameter("@filepath",m.filepath),   
                                                   new System.Data.SqlClient.SqlParameter("@savepath",m.savepath),
                                                   new System.Data.SqlClient.SqlParameter("@type",m.type),
                                                   new System.Data.SqlClient.SqlParameter("@order",m.order),
                                                    new System.Data.SqlClient.SqlParameter("@groupid",m.GroupID),
                                                   };
                    return DataBaseCommon.Int.ExecuteSql(sql2, param);
                }
            }
            else
            {
                if (DataBaseCommon.Int.Exists(sql, new MySql.Data.MySqlClient.MySqlParameter("@no", m.mediano)))
                {
                    return UpdateCanMove(m);
                }
                else
                {
                    sql2 = "insert into Cloud_CanMove (mid,no,name,filepath,savepath,type,state,time,`order`,groupid)values(@mid,@no,@name,@filepath,@savepath,@type,0,now(),@order,@groupid)";
                    MySql.Data.MySqlClient.MySqlParameter[] param ={
                                                   new MySql.Data.MySqlClient.MySqlParameter("@mid",m.mediaid),
                                                   new MySql.Data.MySqlClient.MySqlParameter("@no",m.mediano),
                                                   new MySql.Data.MySqlClient.MySqlParameter("@name",m.name),
                                                   new MySql.Data.MySqlClient.MySqlParameter("@filepath",m.filepath),   
                                                   new MySql.Data.MySqlClient.MySqlParameter("@savepath",m.savepath),
                                                   new MySql.Data.MySqlClient.MySqlParameter("@type",m.type),
                                                   new MySql.Data.MySqlClient.MySqlParameter("@order",m.order),
                                                   new MySql.Data.MySqlClient.MySqlParameter("@groupid",m.GroupID),
                                                   };
                    return DataBaseCommon.Int.ExecuteSql(sql2, param);
                }
            }
        }

        /// <summary>
        /// 更改加载
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public int UpdateCanMove(MediaOrder m)
        {

            // The move log for the media id is cleared before the pending row's file path, save
            // path, order and group are overwritten. Name, type and mid are kept as they were, and
            // the row is matched by number only.
            string sql = "delete from Cloud_MoveLog where mid=@mid; update Cloud_CanMove set filepath=@filepath,savepath=@savepath,[order]=@order,groupid=@groupid where no=@no and state=0;";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                System.Data.SqlClient.SqlParameter[] param ={
                                                   new System.Data.SqlClient.SqlParameter("@mid",m.mediaid),  
                                                   new System.Data.SqlClient.SqlParameter("@filepath",m.filepath),   
                                                   new System.Data.SqlClient.SqlParameter("@savepath",m.savepath),
                                                   new System.Data.SqlClient.SqlParameter("@order",m.order),
                                                    new System.Data.SqlClient.SqlParameter("@groupid",m.GroupID),
                                                   new System.Data.SqlClient.SqlParameter("@no",m.mediano)
                                                   };
                return DataBaseCommon.Int.ExecuteSql(sql, param);
            }
            else
            {
                // Same two statements with the MySQL backtick quoting for order.
                sql = "delete from Cloud_MoveLog where mid=@mid; update Cloud_CanMove set filepath=@filepath,savepath=@savepath,`order`=@order,groupid=@groupid where no=@no and state=0;";
                MySql.Data.MySqlClient.MySqlParameter[] param ={
                                                   new MySql.Data.MySqlClient.MySqlParameter("@mid",m.mediaid),  
                                                   new MySql.Data.MySqlClient.MySqlParameter("@filepath",m.filepath),   
                                                   new MySql.Data.MySqlClient.MySqlParameter("@savepath",m.savepath),
                                                   new MySql.Data.MySqlClient.MySqlParameter("@order",m.order),
                                                    new MySql.Data.MySqlClient.MySqlParameter("@groupid",m.GroupID),
                                                   new MySql.Data.MySqlClient.MySqlParameter("@no",m.mediano)
                                                   };
                return DataBaseCommon.Int.ExecuteSql(sql, param);
            }
        }

        public int UpdateCanMove(int mid, string no)
        {
            // Marks every row with this number as done (state 1), whatever state each row had; the
            // mid argument is not bound into the statement.
            string sql = "update cloud_canmove set state=1 where  no=@no";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                return DataBaseCommon.Int.ExecuteSql(sql, new System.Data.SqlClient.SqlParameter[] { new System.Data.SqlClient.SqlParameter("@no", no) });
            }
            return DataBaseCommon.Int.ExecuteSql(sql, new MySql.Data.MySqlClient.MySqlParameter[] { new MySql.Data.MySqlClient.MySqlParameter("@no", no) });
        }

        /// <summary>
        /// 清空导入列表
        /// </summary>
        public int ClearCanMove()
        {
            // Move logs are removed before the pending rows themselves, because the subquery finds
            // their mids in cloud_canmove. Rows with state 1 are kept for GetCanDelMove.
            string sql = ("delete from  cloud_movelog where mid in(select mid from cloud_canmove where state=0); delete from cloud_canmove where state=0;");
            return DataBaseCommon.Int.ExecuteSql(sql);
        }

        /// <summary>
        /// 获取加载列表
        /// </summary>
        /// <returns></returns>
        public List<MediaOrder> GetCanMove(int type)
        {
            List<MediaOrder> list = new List<MediaOrder>();
            // Reading has a side effect: rows of any state with a null or non-positive group id
            // are deleted first, then pending rows of the requested type are selected. The delete
            // returns no result set, so Tables[0] holds the select.
            string sql = ("delete  from cloud_canmove where groupid is null or groupid <1;  select * from Cloud_CanMove where state=0 and  type=" + type);
            System.Data.DataTable dt = DataBaseCommon.Int.Query(sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    // Integer columns that cannot be read become -1, and text columns use
                    // ToString, so a DBNull reads as an empty string.
                    list.Add(new MediaOrder
                    {
                        mediaid = Common.com.ValidHelper.TryToInt(row["mid"], -1),
                        mediano = row["no"].ToString(),
                        name = row["name"].ToString(),
                        filepath = row["filepath"].ToString(),
                        savepath = row["savepath"].ToString(),
                        order = Common.com.ValidHelper.TryToInt(row["order"], -1),
                        type = Common.com.ValidHelper.TryToInt(row["type"], -1),
                        GroupID = Common.com.ValidHelper.TryToInt(row["groupid"], -1)
                    });
                }
            }
            return list;
        }
        #endregion

        #region 导入记录
        /// <summary>
        /// 获取可删列表
        /// </summary>
        /// <returns></returns>
        public List<MediaOrder> GetCanDelMove()
        {
            List<MediaOrder> list = new List<MediaOrder>();
            // Done rows (state 1), newest first by time, at most 1000.
            string sql = ("select top 1000 * from cloud_Canmove where state=1 order by time desc");
            // Here MySQL is chosen by dbtype 2 rather than by the not-1 test used elsewhere.
            if (DataBaseCommon.Int.dbtype == 2)
            {
                sql = ("select  * from cloud_Canmove where state=1 order by time desc limit 1000;");
            }
            System.Data.DataTable dt = DataBaseCommon.Int.Query(sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    list.Add(new MediaOrder
                    {
                        mediaid = Common.com.ValidHelper.TryToInt(row["mid"], -1),
                        mediano = row["no"].ToString(),
                        name = row["name"].ToString(),
                        filepath = row["filepath"].ToString(),
                        savepath = row["savepath"].ToString(),
                        order = Common.com.ValidHelper.TryToInt(row["order"], -1),
                        type = Common.com.ValidHelper.TryToInt(row["type"], -1),
                        GroupID = Common.com.ValidHelper.TryToInt(row["groupid"], -1)
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// 删除可删中出错媒体
        /// </summary>
        /// <param name="mid"></param>
        /// <param name="musicno"></param>
        public void DelErrorCanMove(int mid, string musicno)
        {
            // Both the number and the mid must match, and the state is not checked, so pending and
            // done rows alike are removed.
            string sql = ("delete from cloud_canmove where no=@no and mid=@mid");
            if (DataBaseCommon.Int.dbtype == 1)
            {
                System.Data.SqlClient.SqlParameter[] param ={
                                                 
                                                   new System.Data.SqlClient.SqlParameter("@no",musicno),
                                                      new System.Data.SqlClient.SqlParameter("@mid",mid)
                                                   };
                DataBaseCommon.Int.ExecuteSql(sql, param);
            }
            else
            {
                MySql.Data.MySqlClient.MySqlParameter[] param ={
                                                 
                                                   new MySql.Data.MySqlClient.MySqlParameter("@no",musicno),
                                                      new MySql.Data.MySqlClient.MySqlParameter("@mid",mid)
                                                   };
                DataBaseCommon.Int.Query(sql, param);
            }
        }
        #endregion

        #region 获取文件服务器
        /// <summary>
        /// 获取文件服务器
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, List<FileServer>> GetFileServer(out int mainid, int type=0)
        {
            // mainid ends as 0 when no server is flagged main, as the group id when every main
            // server shares one group, and as -1 once main servers are found in two different
            // groups.
            mainid = 0;
            Dictionary<int, List<FileServer>> FileServerList = new Dictionary<int, List<FileServer>>();
            string sql = string.Format("select fileserver_group_Id,Fileserver_IpAddress,FileServer_IsMainGroup from FileServers ");
            System.Data.DataTable dt = DataBaseCommon.Int.Query(sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    // Each row becomes one server entry. Convert on the string form throws on a
                    // DBNull group id or flag, and nothing here catches it.
                    FileServer fs = new FileServer() { groupid = Convert.ToInt32(row["fileserver_group_Id"].ToString()), ip = row["Fileserver_IpAddress"].ToString(), ismain = Convert.ToInt32(row["FileServer_IsMainGroup"].ToString()) };
                    // Once mainid is -1 it is never changed again. With main servers seen in
                    // groups 3, 3 and 5, mainid goes 3, 3, then -1.
                    if (fs.ismain == 1 && mainid>=0)
                    {
                        if (mainid == 0)
                        {
                            mainid = fs.groupid;
                        }
                        if (mainid > 0 && mainid != fs.groupid)
                        {
                            mainid = -1;
                        }
                    }
                    // Servers are grouped by group id, and a list is created the first time a
                    // group appears, so every key maps to a non-empty list.
                    if (!FileServerList.Keys.Contains(fs.groupid))
                    {
                        FileServerList[fs.groupid] = new List<FileServer>();
                    }
                    FileServerList[fs.groupid].Add(fs);
                }
            }
            return FileServerList;
        }
        #endregion

        #region 系统设置信息
        /// <summary>
        /// 系统设置信息
        /// </summary>
        /// <param name="Svalue"></param>
        /// <param name="sName"></param>
        public void SystemSettinginfo(string Svalue, string sName= "新增歌曲加载")
        {
            try
            {
                // The new id is the current highest SettingInfo_ID plus one. It is read before
                // knowing whether an insert is needed, and it is used only when the name is not
                // present yet.
                System.Data.DataTable dt = DataBaseCommon.Int.Query(DataBaseCommon.Int.dbtype == 2 ? "select SettingInfo_ID+1 from SystemSettingInfo order by SettingInfo_ID desc limit 1" : "select top 1 SettingInfo_ID+1 from SystemSettingInfo order by SettingInfo_ID desc").Tables[0];
                if (dt != null)
                {
                    // An empty settings table yields no row, so indexing row 0 throws and the
                    // catch below ends the call without writing anything.
                    int id = Common.com.ValidHelper.TryToInt(dt.Rows[0][0], -1);
                    if (DataBaseCommon.Int.dbtype == 1)
                    {
                        // A single batch updates the value if the name exists or inserts it with
                        // the computed id, so each name keeps at most one row through this method.
                        string sql = "if( select count(*) from systemsettinginfo where SettingInfo_Name=@name)>0 begin update SystemSettingInfo set SettingInfo_Value=@value where SettingInfo_Name=@name end else begin insert into SystemSettingInfo (SettingInfo_ID, SettingInfo_Name,SettingInfo_Value) values (@id, @name,@value) end ";
                        System.Data.SqlClient.SqlParameter[] param ={
                                                          new System.Data.SqlClient.SqlParameter("@name",sName),
                                                          new System.Data.SqlClient.SqlParameter("@value",Svalue),
                                                           new System.Data.SqlClient.SqlParameter("@id",id)
                                            };
                        DataBaseCommon.Int.ExecuteSql(sql, param);
                    }
                    else//mysql
                    {
                        string sql = "select count(*) from systemsettinginfo where SettingInfo_Name=@name";
                        // All three parameters are built once and passed to each statement below;
                        // each statement uses only the ones it names.
                        MySql.Data.MySqlClient.MySqlParameter[] param ={
                                                          new MySql.Data.MySqlClient.MySqlParameter("@name",sName),
                                                          new MySql.Data.MySqlClient.MySqlParameter("@value",Svalue),
                                                           new MySql.Data.MySqlClient.MySqlParameter("@id",id)
                                                                  };
                        // Existence is read as a count from the first cell; an unreadable value
                        // becomes -1 and leads to the insert branch.
                        int count = Common.com.ValidHelper.TryToInt(DataBaseCommon.Int.Query(sql, param).Tables[0].Rows[0][0], -1);
                        if (count > 0)
                        {
                            sql = "update SystemSettingInfo set SettingInfo_Value=@value where SettingInfo_Name=@name";
                            DataBaseCommon.Int.ExecuteSql(sql, param);
                        }
                        else
                        {
                            sql = "insert into SystemSettingInfo (SettingInfo_ID, SettingInfo_Name,SettingInfo_Value) values (@id, @name,@value)";
                            DataBaseCommon.Int.ExecuteSql(sql, param);
                        }
                    }
                }
            }
            catch { }
        }
        #endregion
    }
}
