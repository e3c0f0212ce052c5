/*
 * Wraps the shared database helper behind a lazily created singleton and forwards its query,
 * execute, exists, scalar and stored-procedure calls unchanged. It also bulk-loads a DataTable
 * into MySQL: the rows are written to a temporary CSV file, and MySqlBulkLoader reads that file
 * back using the same quoting rules. Two health checks report whether the SQL Server or MySQL
 * connection strings can be opened, and whether a Redis write succeeds. The dbtype property
 * exposes the helper's database type, and callers compare it with 1 to choose SqlParameter over
 * MySqlParameter.
 */
using Cloud.ShowModels;
using Common.cache;
using Common.com;
using Common.db;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;

namespace Cloud.DataAccess
{
    /// <summary>
    /// 数据库公共类
    /// </summary>
    public class DataBaseCommon
    {
        /// <summary>
        /// 数据库类型
        /// </summary>
        private int _dbtype;

        /// <summary>
        /// Taken once from Thunder.Ins in the constructor; every forwarding method below depends on
        /// it.
        /// </summary>
        private IDbHelper _iDbHelper;

        private static DataBaseCommon _int;

        public static DataBaseCommon Int
        {
            get
            {
                // Created on first access; later reads return the same instance, so all callers
                // share one helper.
                if (_int == null)
                {
                    _int = new DataBaseCommon();
                }
                return _int;
            }
        }

        /// <summary>
        /// Read from the helper, not from the _dbtype field; callers treat 1 as SQL Server
        /// parameter style and any other value as MySQL style.
        /// </summary>
        public int dbtype { get { return _iDbHelper.dbtype; } }

        /// <summary>
        /// Redis string client, used only by judgeRedisOpen.
        /// </summary>
        private RedisString Redis_str = new RedisString(2);

        public DataBaseCommon()
        {
            // Thunder.Ins must already hold a helper before DataBaseCommon.Int is first read.
            _iDbHelper = Thunder.Ins.dbhelper;
        }

        public DataSet Query(string sql)
        {
            return _iDbHelper.Query(sql);
        }

        public DataSet Query(string sql, int times)
        {
            return _iDbHelper.Query(sql, times);
        }

        public DataSet Query(string sql, params IDataParameter[] mysqlparam)
        {
            return _iDbHelper.Query(sql, mysqlparam);
        }

        public int ExecuteSql(string sql)
        {
            return _iDbHelper.ExecuteSql(sql);
        }

        public int ExecuteSql(string sql, params IDataParameter[] mysqlparam)
        {
            return _iDbHelper.ExecuteSql(sql, mysqlparam);
        }

        public bool Exists(string sql)
        {
            return _iDbHelper.Exists(sql);
        }

        public bool Exists(string sql, params IDataParameter[] param)
        {
            return _iDbHelper.Exists(sql, param);
        }

        public object GetSingle(string sql)
        {
            return _iDbHelper.GetSingle(sql);
        }

        public object GetSingle(string sql, params IDataParameter[] param)
        {
            return _iDbHelper.GetSingle(sql, param);
        }

        public DataSet RunProcedure(string proname, IDataParameter[] param, string tablename)
        {
            return _iDbHelper.RunProcedure(proname, param, tablename);
        }

        public DbDataReader RunProcedure(string proname, IDataParameter[] param)
        {
            return _iDbHelper.RunProcedure(proname, param);
        }

        public int RunProcedure(string proname, IDataParameter[] param, out int rows)
        {
            return _iDbHelper.RunProcedure(proname, param, out rows);
        }

        public DataSet RunProcedure(string proname, IDataParameter[] param, string tablename, int times)
        {
            return _iDbHelper.RunProcedure(proname, param, tablename, times);
        }

        public int RunProcedure(string proname, IDataParameter[] param, int times, out int rows)
        {
            return _iDbHelper.RunProcedure(proname, param, times, out rows);
        }

        public bool TabExists(string tablename)
        {
            return _iDbHelper.TabExists(tablename);
        }

        /// <summary>
        /// 批量插入mysql数据
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Datasouer">datatable中的字段需要跟TableName里的字段一致</param>
        /// <returns>返回插入的个数</returns>
        public int BulkCopy_MySql(string TableName, DataTable Datasouer)
        {
            // Stays 0 if anything in the load fails, so 0 means both "no rows" and "error".
            int i = 0;
            // A new temporary file per call; it is removed after the load attempt.
            string datafile = Path.GetTempFileName();
            // Columns are written in DataTable order with no header row, so that order must match
            // the target table.
            string csv = DataTableToCsv(Datasouer);
            File.WriteAllText(datafile, csv, Encoding.UTF8);
            try
            {
                //创建连接对象
                using (MySqlConnection con = new MySqlConnection(EndPoint.MysqlConnstring))
                {
                    con.Open();
                    // These settings mirror DataTableToCsv: comma separators, double quotes
                    // doubled to escape, no header lines to skip, and a line terminator that must
                    // equal the newline AppendLine writes.
                    MySqlBulkLoader bulk = new MySqlBulkLoader(con)
                    {
                        FieldTerminator = ",",
                        FieldQuotationCharacter = '"',
                        EscapeCharacter = '"',
                        LineTerminator = "\r\n",
                        FileName = datafile,
                        NumberOfLinesToSkip = 0,
                        TableName = TableName,
                        CharacterSet = "utf8"
                    };
                    // Load returns the number of rows MySQL accepted.
                    i = bulk.Load();
                }
            }
            catch { }
            File.Delete(datafile);
            return i;
        }


        /// <summary>
        /// Builds the CSV text that BulkCopy_MySql loads, one line per DataRow.
        /// </summary>
        private static string DataTableToCsv(DataTable table)
        {
            //以半角逗号（即,）作分隔符，列为空也要表达其存在。
            //列内容如存在半角逗号（即,）则用半角引号（即""）将该字段值包含起来。
            //列内容如存在半角引号（即"）则应替换成半角双引号（""）转义，并用半角引号（即""）将该字段值包含起来。
            StringBuilder sb_= new StringBuilder();

            foreach (DataRow data in table.Rows) //循环行 
            {
                for (int i = 0; i < table.Columns.Count; i++) //循环列
                {
                    DataColumn column = table.Columns[i];
                    if (i != 0) sb_.Append(","); //加分隔符
                    // The value is converted once, but the quoting test below reads the raw cell
                    // again.
                    string dataStr = ValidHelper.ToStr(data[column]);
                    // Only string columns containing a comma, a quote or a line break get quoted. For example,
                    // a,"b" is written as "a,""b""".
                    if (column.DataType == typeof(string) && (data[column].ToString().Contains(",") || data[column].ToString().Contains("\"") || data[column].ToString().Contains("\n") || data[column].ToString().Contains("\r")))
                    {
                        // Inner quotes are doubled before wrapping, so a value like a"b becomes
                        // "a""b".
                        sb_.Append("\"" + dataStr.Replace("\"", "\"\"") + "\"");  //包含英文逗号或引号的用英文双引号包含
                    }
                    else if (column.DataType == typeof(bool))
                    {
                        // MySQL receives booleans as 1 or 0, not as True or False.
                        sb_.Append(ValidHelper.TryToBoolean(dataStr) ? "1" : "0");
                    }
                    else
                    {
                        sb_.Append(dataStr);
                    }
                }
                // Ends every row, including the last one.
                sb_.AppendLine();//换行
            }
            return sb_.ToString();
        }

        /// <summary>
        /// 验证SQL数据库是否能访问
        /// </summary>
        /// <returns></returns>
        public bool judgeSqlOpen()
        {
            // Never set to true, so false is returned only when both attempts fail.
            bool result = false;
            try
            {
                //Sqlserver
                using (SqlConnection conn = new SqlConnection(Thunder.Ins.Karaok.connstring))
                {
                    // SQL Server is tried first, and a successful open returns immediately without
                    // trying MySQL.
                    conn.Open();
                    if (conn.State == ConnectionState.Open)
                        return true;
                }

            }
            catch
            {
                // A SQL Server failure is only logged, and control falls through to the MySQL
                // attempt.
                ClassLoger.DEBUG("Sql链接数据库失败！");
            }
            try
            {
                //Mysql
                using (MySqlConnection conn = new MySqlConnection(Thunder.Ins.Karaok.mysqlconnstring))
                {
                    conn.Open();
                    if (conn.State == ConnectionState.Open)
                        return true;
                }
            }
            catch
            {
                ClassLoger.DEBUG("Sql链接数据库失败！");
            }
            return result;
        }

        /// <summary>
        /// 验证Redis数据库是否能访问
        /// </summary>
        /// <returns></returns>
        public bool judgeRedisOpen()
        {
            try
            {
                // A fixed key is overwritten on each check; the set result is not inspected, so
                // only an exception counts as failure.
                string key = "testkey";
                Redis_str.set(key, "test");
                return true;
            }
            catch (Exception ex)
            {
                // The message is logged and false is returned.
                ClassLoger.Error("judgeRedisOpen", ex.Message ?? "");
            }
            return false;
        }
    }
}
