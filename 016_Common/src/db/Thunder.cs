using System;
using System.Data.SqlClient;
using Common.com;

namespace Common.db
{
    /// <summary>
    /// 卡拉OK 数据库连接信息
    /// </summary>
    public class Karaok
    {
        public string dbip { get; set; }

        public string user { get; set; }

        public string pwd { get; set; }

        public string db { get; set; }

        /// <summary>
        /// SQL Server 连接串
        /// </summary>
        public string connstring
        {
            get { return string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};Connect Timeout=3", dbip, db, user, pwd); }
        }

        /// <summary>
        /// MySQL 连接串
        /// </summary>
        public string mysqlconnstring
        {
            get { return string.Format("Data Source={0};User ID={1};Password={2};Initial Catalog={3};Pooling=true;CharSet=utf8;port=3306;Allow User Variables=True", dbip, user, pwd, db); }
        }
    }

    /// <summary>
    /// 读取 C:\thunder\thunder.ini [MainServer] 的数据库设置, 能连上 SQL Server 用 SQL Server (dbtype 1), 否则用 MySQL (dbtype 2)
    /// </summary>
    public class Thunder
    {
        private const string IniPath = "C:\\thunder\\thunder.ini";

        private static readonly Thunder ins = new Thunder();

        public static Thunder Ins
        {
            get { return ins; }
        }

        private readonly object locker = new object();
        private Karaok karaok;
        private IDbHelper helper;

        public void Init(string appName)
        {
            lock (locker)
            {
                karaok = null;
                helper = null;
                Load();
            }
        }

        public Karaok Karaok
        {
            get
            {
                lock (locker)
                {
                    if (karaok == null)
                        Load();
                    return karaok;
                }
            }
        }

        public IDbHelper dbhelper
        {
            get
            {
                lock (locker)
                {
                    if (helper == null)
                        Load();
                    return helper;
                }
            }
        }

        private void Load()
        {
            IniFile ini = new IniFile(IniPath);
            karaok = new Karaok
            {
                dbip = ini.ReadString("MainServer", "DataBaseServerIp", "127.0.0.1"),
                user = ini.ReadString("MainServer", "UserName", "sa"),
                pwd = ini.ReadString("MainServer", "Password", ""),
                db = "karaok"
            };
            helper = SqlServerOpens(karaok) ? DbHelper.Ins(karaok.connstring) : MysqlDbHelper.Ins(karaok.mysqlconnstring);
        }

        private static bool SqlServerOpens(Karaok k)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(k.connstring))
                {
                    conn.Open();
                    return true;
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Info("Thunder", "SQL Server 连接失败, 使用 MySQL", ex.Message);
                return false;
            }
        }
    }
}
