using System;
using System.Data;
using System.Data.Common;

namespace Common.db
{
    /// <summary>
    /// 基于 ADO.NET 提供程序的 IDbHelper 公共实现; 出错时异常抛给调用者
    /// </summary>
    public abstract class DbHelperBase : IDbHelper
    {
        protected readonly string connstring;

        protected DbHelperBase(string connstring)
        {
            this.connstring = connstring;
        }

        public abstract int dbtype { get; }

        protected abstract DbConnection CreateConnection();

        protected abstract DbDataAdapter CreateAdapter(DbCommand cmd);

        /// <summary>
        /// 表是否存在的查询, 表名参数为 @name
        /// </summary>
        protected abstract string TabExistsSql { get; }

        protected abstract IDataParameter CreateParameter(string name, object value);

        private DbCommand CreateCommand(DbConnection conn, string sql, CommandType type, int times, IDataParameter[] param)
        {
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.CommandType = type;
            if (times > 0)
                cmd.CommandTimeout = times;
            if (param != null)
            {
                foreach (IDataParameter p in param)
                {
                    if (p == null)
                        continue;
                    if (p.Value == null && (p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput))
                        p.Value = DBNull.Value;
                    cmd.Parameters.Add(p);
                }
            }
            return cmd;
        }

        private DataSet Fill(string sql, CommandType type, int times, IDataParameter[] param, string tablename)
        {
            using (DbConnection conn = CreateConnection())
            {
                conn.Open();
                using (DbCommand cmd = CreateCommand(conn, sql, type, times, param))
                {
                    DataSet ds = new DataSet();
                    using (DbDataAdapter da = CreateAdapter(cmd))
                    {
                        if (string.IsNullOrEmpty(tablename))
                            da.Fill(ds);
                        else
                            da.Fill(ds, tablename);
                    }
                    cmd.Parameters.Clear();
                    return ds;
                }
            }
        }

        private int Execute(string sql, CommandType type, int times, IDataParameter[] param)
        {
            using (DbConnection conn = CreateConnection())
            {
                conn.Open();
                using (DbCommand cmd = CreateCommand(conn, sql, type, times, param))
                {
                    int rows = cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    return rows;
                }
            }
        }

        private object Scalar(string sql, IDataParameter[] param)
        {
            using (DbConnection conn = CreateConnection())
            {
                conn.Open();
                using (DbCommand cmd = CreateCommand(conn, sql, CommandType.Text, 0, param))
                {
                    object obj = cmd.ExecuteScalar();
                    cmd.Parameters.Clear();
                    return obj == DBNull.Value ? null : obj;
                }
            }
        }

        public DataSet Query(string sql)
        {
            return Fill(sql, CommandType.Text, 0, null, null);
        }

        public DataSet Query(string sql, int times)
        {
            return Fill(sql, CommandType.Text, times, null, null);
        }

        public DataSet Query(string sql, params IDataParameter[] param)
        {
            return Fill(sql, CommandType.Text, 0, param, null);
        }

        public int ExecuteSql(string sql)
        {
            return Execute(sql, CommandType.Text, 0, null);
        }

        public int ExecuteSql(string sql, params IDataParameter[] param)
        {
            return Execute(sql, CommandType.Text, 0, param);
        }

        public bool Exists(string sql)
        {
            return Exists(sql, null);
        }

        public bool Exists(string sql, params IDataParameter[] param)
        {
            object obj = Scalar(sql, param);
            if (obj == null)
                return false;
            decimal d;
            return !(decimal.TryParse(obj.ToString(), out d) && d == 0);
        }

        public object GetSingle(string sql)
        {
            return Scalar(sql, null);
        }

        public object GetSingle(string sql, params IDataParameter[] param)
        {
            return Scalar(sql, param);
        }

        public DataSet RunProcedure(string proname, IDataParameter[] param, string tablename)
        {
            return Fill(proname, CommandType.StoredProcedure, 0, param, tablename);
        }

        public DataSet RunProcedure(string proname, IDataParameter[] param, string tablename, int times)
        {
            return Fill(proname, CommandType.StoredProcedure, times, param, tablename);
        }

        /// <summary>
        /// 读取器关闭时连接随之关闭
        /// </summary>
        public DbDataReader RunProcedure(string proname, IDataParameter[] param)
        {
            DbConnection conn = CreateConnection();
            try
            {
                conn.Open();
                DbCommand cmd = CreateCommand(conn, proname, CommandType.StoredProcedure, 0, param);
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                conn.Dispose();
                throw;
            }
        }

        public int RunProcedure(string proname, IDataParameter[] param, out int rows)
        {
            return RunProcedure(proname, param, 0, out rows);
        }

        /// <summary>
        /// 返回存储过程的返回值 (SQL Server), 没有返回值时返回影响行数
        /// </summary>
        public virtual int RunProcedure(string proname, IDataParameter[] param, int times, out int rows)
        {
            rows = Execute(proname, CommandType.StoredProcedure, times, param);
            return rows;
        }

        public bool TabExists(string tablename)
        {
            return Exists(TabExistsSql, CreateParameter("@name", tablename));
        }
    }
}
