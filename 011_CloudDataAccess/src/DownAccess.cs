/*
 * Reads and writes rows of the Cloud_DownFile table, which holds file download records such as
 * music number, caption, singer, sizes, md5 and download path, on either SQL Server or MySQL. Each
 * method builds one SQL text and then, depending on Int.dbtype (1 for SQL Server, anything else
 * MySQL), binds the same named values as SqlParameter or MySqlParameter before passing them to the
 * shared Int helpers. Rows enter through Insert with musictype 0 and a null downtime. The
 * three-argument Update later stamps downtime, and Delete(DateTime) purges rows whose downtime is
 * old enough. GetDownList turns rows back into DownFile objects.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Common.com;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;
using Cloud.ShowModels;
using static Cloud.DataAccess.DataBaseCommon;

namespace Cloud.DataAccess
{
    public class DownAccess
    {

        /// <summary>
        /// Adds a row only if no pending row exists for the same musicid and movietype, where
        /// pending means downtime is still null. Otherwise it returns 1 without writing anything.
        /// The new row always gets musictype 0 and addtime set to the current local time, and url
        /// is stored as an empty string whatever is passed.
        /// </summary>
        public int Insert(Guid id, string no, string caption, string singer, string language, string theme, string version,
            int musicid, DateTime date, string downpath, string url, string filesize, string hot, int isreplace, string recsize, int tstatus, string musicsize, string md5, string filetype, int music_optype=0, int movietype = 0)
        {
            // The count query uses only @musicid and @movietype out of the parameter array built
            // below; the same array is then passed to the insert.
            string cmd = "select count(*) from Cloud_DownFile where musicid=@musicid and movietype=@movietype and downtime is null";

            // musictype is written as the literal 0, which is the value Exists filters on and
            // GetDownList(0) reads back.
            string sql = "insert into Cloud_DownFile(id,musicno,caption,singer,language,theme,version,musicid,versiondate,downpath,url,addtime,filesize,hot,isreplace,recsize,tstatus,musictype,musicsize,md5,filetype,movietype,music_optype)" +
                " values(@id,@no,@name,@singer,@language,@theme,@version,@musicid,@date,@path,@url,@time,@filesize,@hot,@isreplace,@recsize,@tstatus,0,@musicsize,@md5,@filetype,@movietype,@music_optype)";

            if (Int.dbtype == 1)
            {

                // On SQL Server music_optype is narrowed to two values: 3 stays 3, and anything
                // else, including the default 0, is stored as 4. The MySQL branch below stores the
                // value unchanged.
                SqlParameter[] param = {new SqlParameter("@id",id),
                                       new SqlParameter("@no",no),
                                       new SqlParameter("@name",caption),
                                       new SqlParameter("@singer",singer),
                                       new SqlParameter("@language",language),
                                       new SqlParameter("@theme",theme),
                                       new SqlParameter("@musicid",musicid),
                                       new SqlParameter("@version",version),
                                       new SqlParameter("@date",date),
                                       new SqlParameter("@path",downpath),
                                       new SqlParameter("@url",""),
                                       new SqlParameter("@time",System.DateTime.Now),
                                       new SqlParameter("@filesize",filesize),   
                                       new SqlParameter("@hot",hot),
                                       new SqlParameter("@isreplace",isreplace),
                                       new SqlParameter("@recsize",recsize),
                                       new SqlParameter("@tstatus",tstatus),
                                       new SqlParameter("@musicsize",musicsize),
                                       new SqlParameter("@md5",md5),
                                       new SqlParameter("@filetype",filetype),
                                       new SqlParameter("@movietype",movietype),
                                       new SqlParameter("@music_optype",music_optype == 3?3:4)};
                // A null or non-numeric scalar falls back to 0 through TryToInt, which lets the
                // insert go ahead; any nonzero count returns 1.
                int ret = Common.com.ValidHelper.TryToInt(Int.GetSingle(cmd, param), 0);
                if (ret == 0)
                    return Int.ExecuteSql(sql, param);
                else
                    return 1;
            }
            else
            {
                MySqlParameter[] param = {new MySqlParameter("@id",id),
                                       new MySqlParameter("@no",no),
                                       new MySqlParameter("@name",caption),
                                       new MySqlParameter("@singer",singer),
                                       new MySqlParameter("@language",language),
                                       new MySqlParameter("@theme",theme),
                                       new MySqlParameter("@musicid",musicid),
                                       new MySqlParameter("@version",version),
                                       new MySqlParameter("@date",date),
                                       new MySqlParameter("@path",downpath),
                                       new MySqlParameter("@url",""),
                                       new MySqlParameter("@time",System.DateTime.Now),
                                       new MySqlParameter("@filesize",filesize),   
                                       new MySqlParameter("@hot",hot),
                                       new MySqlParameter("@isreplace",isreplace),
                                       new MySqlParameter("@recsize",recsize),
                                       new MySqlParameter("@tstatus",tstatus),
                                       new MySqlParameter("@musicsize",musicsize),
                                       new MySqlParameter("@md5",md5),
                                       new MySqlParameter("@filetype",filetype),
                                       new MySqlParameter("@movietype",movietype),
                                       new MySqlParameter("@music_optype",music_optype)};
                // MySQL checks the count by reading the first cell of a full query result instead
                // of a scalar.
                DataTable ret = Int.Query(cmd, param).Tables[0];
                // A null table lets the insert proceed. A first cell that doesn't parse becomes
                // -1, which counts as an existing row, so the method returns 1 without inserting.
                if (ret == null || Common.com.ValidHelper.TryToInt(ret.Rows[0][0], -1) == 0)
                    return Int.ExecuteSql(sql, param);
                else
                    return 1;
            }
        }
        /// <summary>
        /// Returns music_optype of the row found for the music number as a string, or "0" when the
        /// lookup yields null, for example when no row matches.
        /// </summary>
        public string Musicoptype(string no)
        {
            string sql="select music_optype from Cloud_DownFile where musicno=@no";
            object result;
            if (Int.dbtype == 1)
            {
                SqlParameter[] param = { new SqlParameter("@no", no) };
                result = Int.GetSingle(sql, param);
            }
            else
            {
                MySqlParameter[] param = { new MySqlParameter("@no", no) };
                result = Int.GetSingle(sql, param);
            }
                if (result == null)
                {
                    return "0";
                }
                else
                {
                    return ValidHelper.ToStr(result);
                }
        }
        /// <summary>
        /// Uses the same lookup pattern as Musicoptype but reads addtime. When nothing is found it
        /// returns the current time as text, so a missing row looks like a record added just now.
        /// </summary>
        public string GetDownLoadAddTime(string no)
        {
            string sql = "select addtime from Cloud_DownFile where musicno=@no";
            object result;
            if (Int.dbtype == 1)
            {
                SqlParameter[] param = { new SqlParameter("@no", no) };
                result = Int.GetSingle(sql, param);
            }
            else
            {
                MySqlParameter[] param = { new MySqlParameter("@no", no) };
                result = Int.GetSingle(sql, param);
            }
            if (result == null)
            {
                return ValidHelper.ToStr(DateTime.Now);
            }
            else
            {
                return ValidHelper.ToStr(result);
            }
        }
        /// <summary>
        /// Inserts straight from a DownFile without the pending-row check of the other Insert.
        /// movietype and music_optype are left out of the column list, so those columns get
        /// whatever the table supplies. isreplace is converted from bool to 1 or 0.
        /// </summary>
        public int Insert(DownFile df)
        {
            string sql = "insert into Cloud_DownFile(id,musicno,caption,singer,language,theme,version,musicid,versiondate,downpath,url,addtime,filesize,hot,isreplace,recsize,tstatus,musictype,musicsize,md5,filetype)" +
                " values(@id,@no,@name,@singer,@language,@theme,@version,@musicid,@date,@path,@url,@time,@filesize,@hot,@isreplace,@recsize,@tstatus,0,@musicsize,@md5,@filetype)";
            if (Int.dbtype == 1)
            {
                // Parameters are bound by name, so listing @id last has no effect on which column
                // receives it.
                SqlParameter[] param = {new SqlParameter("@no",df.musicno),
                                       new SqlParameter("@name",df.caption),
                                       new SqlParameter("@singer",df.singer),
                                       new SqlParameter("@language",df.language),
                                       new SqlParameter("@theme",df.theme),
                                       new SqlParameter("@musicid",df.musicid),
                                       new SqlParameter("@version",df.version),
                                       new SqlParameter("@date",df.versiondate),
                                       new SqlParameter("@path",df.downpath),
                                       new SqlParameter("@url",""),
                                       new SqlParameter("@time",System.DateTime.Now),
                                       new SqlParameter("@filesize",df.filesize),   
                                       new SqlParameter("@hot",df.hot),
                                       new SqlParameter("@isreplace",df.isreplace?1:0),
                                       new SqlParameter("@recsize",df.recsize),
                                       new SqlParameter("@tstatus",df.tstatus),
                                       new SqlParameter("@musicsize",df.musicsize),
                                       new SqlParameter("@md5",df.md5),
                                       new SqlParameter("@id",df.id),
                                       new SqlParameter("@filetype",df.filetype)};
                return Int.ExecuteSql(sql, param);
            }
            else
            {
                MySqlParameter[] param = {new MySqlParameter("@no",df.musicno),
                                       new MySqlParameter("@name",df.caption),
                                       new MySqlParameter("@singer",df.singer),
                                       new MySqlParameter("@language",df.language),
                                       new MySqlParameter("@theme",df.theme),
                                       new MySqlParameter("@musicid",df.musicid),
                                       new MySqlParameter("@version",df.version),
                                       new MySqlParameter("@date",df.versiondate),
                                       new MySqlParameter("@path",df.downpath),
                                       new MySqlParameter("@url",""),
                                       new MySqlParameter("@time",System.DateTime.Now),
                                       new MySqlParameter("@filesize",df.filesize),   
                                       new MySqlParameter("@hot",df.hot),
                                       new MySqlParameter("@isreplace",df.isreplace?1:0),
                                       new MySqlParameter("@recsize",df.recsize),
                                       new MySqlParameter("@tstatus",df.tstatus),
                                       new MySqlParameter("@musicsize",df.musicsize),
                                       new MySqlParameter("@md5",df.md5),
                                       new MySqlParameter("@id",df.id),
                                       new MySqlParameter("@filetype",df.filetype)};
                return Int.ExecuteSql(sql, param);
            }
        }

        public bool Exists(string no,int musicid,string filetype="0",string movietype="0")
        {
            string sql = "select count(1) from Cloud_DownFile where musictype=0  and movietype=@musictype and musicno=@no and musicid=@musicid and filetype=@filetype";
            if (Int.dbtype == 1)
            {
                SqlParameter[] param = {new SqlParameter("@no",no),new SqlParameter("@musicid",musicid), new SqlParameter("@musictype", movietype), new SqlParameter("@filetype", filetype) };
                return Int.Exists(sql, param);
            }
            else
            {
                MySqlParameter[] param = {new MySqlParameter("@no",no),new MySqlParameter("@musicid", musicid), new MySqlParameter("@musictype", movietype), new MySqlParameter("@filetype", filetype) };
                return Int.Exists(sql, param);
            }
        }

        /// <summary>
        /// Removes rows with this id and reports true when Int.ExecuteSql returns a positive count.
        /// </summary>
        public bool Delete(Guid id)
        {
            string sql = "delete from Cloud_DownFile where id=@id";
            if (Int.dbtype == 1)
            {
                SqlParameter[] param = { new SqlParameter("@id", id) };
                return Int.ExecuteSql(sql, param) > 0;
            }
            else
            {
                MySqlParameter[] param = { new MySqlParameter("@id", id) };
                return Int.ExecuteSql(sql, param) > 0;
            }

        }

        public bool DeleteDownFile(string musicno)
        {
            string sql = "delete from Cloud_DownFile where musicno=@id";
            if (Int.dbtype == 1)
            {
                SqlParameter[] param = { new SqlParameter("@id", musicno) };
                return Int.ExecuteSql(sql, param) > 0;
            }
            else
            {
                MySqlParameter[] param = { new MySqlParameter("@id", musicno) };
                return Int.ExecuteSql(sql, param) > 0;
            }

        }

        /// <summary>
        /// Rows are matched by musicno only, so every row with that number gets the new status and
        /// sizes.
        /// </summary>
        public int Update(string no, Guid id,string recsize,string filesize,int tstatus )
        {
            string sql = "update Cloud_DownFile set tstatus=@tstatus,filesize=@filesize,recsize=@recsize where musicno=@no";
            if (Int.dbtype == 1)
            {
                SqlParameter[] param = {new SqlParameter("@no",no),new SqlParameter("@recsize",recsize),new SqlParameter("@filesize",filesize),new SqlParameter("@tstatus",tstatus)};
                return Int.ExecuteSql(sql, param);
            }
            else
            {
                MySqlParameter[] param = { new MySqlParameter("@no", no), new MySqlParameter("@recsize", recsize), new MySqlParameter("@filesize", filesize), new MySqlParameter("@tstatus", tstatus) };
                return Int.ExecuteSql(sql, param);
            }
        }
        /// <summary>
        /// Moves rows with this music number to the given musictype and stamps downtime with the
        /// current time. Once downtime is set, those rows no longer count as pending in Insert's
        /// check, so the same musicid can be queued again. They also become eligible for
        /// Delete(DateTime).
        /// </summary>
        public int Update(string no,Guid id,int type)
        {
            string sql = "update Cloud_DownFile set MusicType=@type,downtime=@time where musicno=@no";
            if (Int.dbtype == 1)
            {
                SqlParameter[] param = { new SqlParameter("@no", no), new SqlParameter("@time", System.DateTime.Now), new SqlParameter("@id", id), new SqlParameter("@type", type) };
                return Int.ExecuteSql(sql, param);
            }
            else
            {
                MySqlParameter[] param = { new MySqlParameter("@no", no), new MySqlParameter("@time", System.DateTime.Now), new MySqlParameter("@id", id), new MySqlParameter("@type", type) };
                return Int.ExecuteSql(sql, param);
            }

        }

        /// <summary>
        /// Loads every row of one musictype. For type 1 the newest downtime comes first. For any
        /// other type, for example 0 for the rows Insert adds, rows are ordered by filetype
        /// descending and then by oldest addtime first.
        /// </summary>
        public List<DownFile> GetDownList(int type)
        {
            List<DownFile> list = new List<DownFile>();
            string sql = "select * from Cloud_DownFile  where musictype=" + type;
            if (type == 1)
            {
                sql = sql + " order by downtime desc";
            }
            else
            {
                sql = sql + " order by filetype desc,addtime asc";
            }
            DataTable table = Int.Query(sql).Tables[0];
            // A null or empty table gives an empty list, never null.
            if (table != null && table.Rows.Count > 0)
            {
                foreach (DataRow row in table.Rows)
                {
                    // id must parse as a Guid, and filesize, musicsize and recsize must hold
                    // whole-number text; otherwise the Guid constructor or Convert.ToInt64 throws
                    // and no list is returned. Integer columns that fail to parse become -1,
                    // except music_optype, which becomes 0. isreplace is true only for a stored 1.
                    DownFile downfile = new DownFile()
                    {
                        id = new Guid(row["id"].ToString()),
                        caption = row["caption"].ToString(),
                        singer = ValidHelper.ToStr(row["singer"]),
                        addtime = ValidHelper.TryToDateTime(row["addtime"]),
                        musicno=ValidHelper.ToStr(row["musicno"]),
                        downpath = ValidHelper.ToStr(row["downpath"]),
                        downtime = ValidHelper.TryToDateTime(row["downtime"]),
                        filesize = Convert.ToInt64(ValidHelper.ToStr(row["filesize"])),
                        filetype = ValidHelper.ToStr(row["filetype"]),
                        hot = ValidHelper.ToStr(row["hot"]),
                        isreplace =ValidHelper.TryToInt(row["isreplace"], -1)==1,
                        language = ValidHelper.ToStr(row["language"]),
                        md5 = ValidHelper.ToStr(row["md5"]),
                        musicid = ValidHelper.TryToInt(row["musicid"], -1),
                        musicsize = Convert.ToInt64(ValidHelper.ToStr(row["musicsize"])),
                        musictype = ValidHelper.TryToInt(row["musictype"], -1),
                        recsize =Convert.ToInt64(ValidHelper.ToStr(row["recsize"])),
                        theme = ValidHelper.ToStr(row["theme"]),
                        tstatus = ValidHelper.TryToInt(row["tstatus"], -1),
                        version = ValidHelper.ToStr(row["version"]),
                        versiondate = ValidHelper.TryToDateTime(row["versiondate"]),
                        movietype = ValidHelper.TryToInt(row["movietype"], -1),
                        music_optype = ValidHelper.TryToInt(row["music_optype"], 0)
                    };
                    list.Add(downfile);
                }
            }
            return list;
        }

        /// <summary>
        /// Purges rows whose downtime is earlier than time. Rows with a null downtime, which
        /// Update(no, id, type) has never marked, fail the comparison in SQL and are kept.
        /// </summary>
        public int Delete(DateTime time)
        {
            string sql = "delete from Cloud_DownFile where downtime<@time";
            if(Int.dbtype == 1)
            {
                SqlParameter[] sz = { new SqlParameter("@time", time) };
                return Int.ExecuteSql(sql,sz);
            }
            else
            {
                MySqlParameter[] sz = { new MySqlParameter("@time", time) };
                return Int.ExecuteSql(sql, sz);
            }
        }
    }
}
