using System.Data;
using System.Data.Common;

namespace Common.db
{
    /// <summary>
    /// 数据库访问接口: dbtype 1 为 SQL Server, 2 为 MySQL
    /// </summary>
    public interface IDbHelper
    {
        int dbtype { get; }

        DataSet Query(string sql);

        /// <summary>
        /// times: 命令超时(秒)
        /// </summary>
        DataSet Query(string sql, int times);

        DataSet Query(string sql, params IDataParameter[] param);

        int ExecuteSql(string sql);

        int ExecuteSql(string sql, params IDataParameter[] param);

        /// <summary>
        /// 第一行第一列不为空且不为 0 时返回 true
        /// </summary>
        bool Exists(string sql);

        bool Exists(string sql, params IDataParameter[] param);

        object GetSingle(string sql);

        object GetSingle(string sql, params IDataParameter[] param);

        DataSet RunProcedure(string proname, IDataParameter[] param, string tablename);

        DataSet RunProcedure(string proname, IDataParameter[] param, string tablename, int times);

        DbDataReader RunProcedure(string proname, IDataParameter[] param);

        int RunProcedure(string proname, IDataParameter[] param, out int rows);

        int RunProcedure(string proname, IDataParameter[] param, int times, out int rows);

        bool TabExists(string tablename);
    }
}
