using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using MySql.Data.MySqlClient;

namespace Common.db
{
    /// <summary>
    /// MySQL 数据库访问 (MySql.Data)
    /// </summary>
    public class MysqlDbHelper : DbHelperBase
    {
        private static readonly ConcurrentDictionary<string, IDbHelper> helpers = new ConcurrentDictionary<string, IDbHelper>();

        public static IDbHelper Ins(string connstring)
        {
            return helpers.GetOrAdd(connstring, c => new MysqlDbHelper(c));
        }

        public MysqlDbHelper(string connstring)
            : base(connstring)
        {
        }

        public override int dbtype
        {
            get { return 2; }
        }

        protected override DbConnection CreateConnection()
        {
            return new MySqlConnection(connstring);
        }

        protected override DbDataAdapter CreateAdapter(DbCommand cmd)
        {
            return new MySqlDataAdapter((MySqlCommand)cmd);
        }

        protected override string TabExistsSql
        {
            get { return "select count(*) from information_schema.tables where table_schema=database() and table_name=@name"; }
        }

        protected override IDataParameter CreateParameter(string name, object value)
        {
            return new MySqlParameter(name, value);
        }
    }
}
