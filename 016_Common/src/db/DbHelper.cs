using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Common.db
{
    /// <summary>
    /// SQL Server 数据库访问 (System.Data.SqlClient)
    /// </summary>
    public class DbHelper : DbHelperBase
    {
        private static readonly ConcurrentDictionary<string, IDbHelper> helpers = new ConcurrentDictionary<string, IDbHelper>();

        public static IDbHelper Ins(string connstring)
        {
            return helpers.GetOrAdd(connstring, c => new DbHelper(c));
        }

        public DbHelper(string connstring)
            : base(connstring)
        {
        }

        public override int dbtype
        {
            get { return 1; }
        }

        protected override DbConnection CreateConnection()
        {
            return new SqlConnection(connstring);
        }

        protected override DbDataAdapter CreateAdapter(DbCommand cmd)
        {
            return new SqlDataAdapter((SqlCommand)cmd);
        }

        protected override string TabExistsSql
        {
            get { return "select count(*) from sysobjects where id = object_id(@name) and OBJECTPROPERTY(id, N'IsUserTable') = 1"; }
        }

        protected override IDataParameter CreateParameter(string name, object value)
        {
            return new SqlParameter(name, value);
        }

        /// <summary>
        /// 返回存储过程的 RETURN 值
        /// </summary>
        public override int RunProcedure(string proname, IDataParameter[] param, int times, out int rows)
        {
            using (SqlConnection conn = new SqlConnection(connstring))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(proname, conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    if (times > 0)
                        cmd.CommandTimeout = times;
                    if (param != null)
                    {
                        foreach (IDataParameter p in param)
                            cmd.Parameters.Add(p);
                    }
                    SqlParameter ret = cmd.Parameters.Add(new SqlParameter("ReturnValue", SqlDbType.Int) { Direction = ParameterDirection.ReturnValue });
                    rows = cmd.ExecuteNonQuery();
                    int result = ret.Value == null ? rows : (int)ret.Value;
                    cmd.Parameters.Clear();
                    return result;
                }
            }
        }
    }
}
