/*
 * Prepares the local database for the cloud settings app. Every SQL script and the certificate
 * bytes come by name from the assembly's Resources. Create makes up to three attempts, each
 * clearing old keys and indexes, then creating tables, then procedures, and reports failure in a
 * message box. Scripts are cut into pieces at "GO" and each piece runs on its own, with
 * DataBaseCommon.Int.dbtype choosing between the default and MySql scripts. UpdateInfo and
 * Cert_Setup are separate entry points that Create does not call.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.DataAccess;
using System.Resources;
using System.Data.SqlClient;
using System.Data;
using Common.com;
using System.Data.Odbc;
using System.Windows;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using Cloud.Foundations;
using System.Windows.Controls;
using Cloud.ViewModes;
using Cloud.ShowModels;

namespace Cloud.SetApp
{
    public class CreateDatabase : ViewModelBase, IDataErrorInfo
    {
        ResourceManager rm = new ResourceManager("Cloud.SetApp.Properties.Resources", typeof(Cloud.SetApp.Properties.Resources).Assembly);

        /// <summary>
        /// Read only by the outer catch of CreateProcedure. Create's final failure message ignores
        /// it.
        /// </summary>
        private bool _isshowmsg;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="isshowmsg">失败是否需要提示</param>
        public CreateDatabase(bool isshowmsg = true)
        {
            _isshowmsg = isshowmsg;
        }

        /// <summary>
        /// Returns true once one attempt has created both tables and procedures. Example: if the
        /// database is unreachable on the first try but up on the second, the first attempt fails,
        /// the code sleeps 500 ms, and the second attempt returns true.
        /// </summary>
        public bool Create()
        {
            //创建存储过程   
            bool flag = false;
            bool canokmsg = false;
            for (int i = 0; i < 3; i++)
            {
                //创建表操作
                delprimarykey();
                flag = CreateTable(canokmsg);
                // Procedures are only attempted after the table script succeeded, because they
                // depend on those tables.
                if (flag)
                {
                    flag = CreateProcedure();
                }
                if (flag)
                {
                    break;
                }
                // Set after the first failed attempt, so only retries pass true to CreateTable.
                canokmsg = true;
                System.Threading.Thread.Sleep(500);
            }

            // After three failed attempts this dialog appears whether or not the instance was
            // built to show messages.
            if (!flag)
            {
                this.ShowMessageBox(AppHelper.MainWin, new MessageBoxArgs("本地数据库连接失败！", "同步失败"));
            }
            return flag;
        }

        /// <summary>
        /// Installs the certificate only when the local machine's TrustedPeople store has none
        /// matching the subject name. It is added to both TrustedPeople and Root, each store opened
        /// read-write and closed in turn.
        /// </summary>
        public void Cert_Setup()
        {

            X509Store store = new X509Store(StoreName.TrustedPeople, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection findResult = store.Certificates.Find(X509FindType.FindBySubjectName, "thunder", false);
            store.Close();
            if (findResult.Count <= 0)
            {
                byte[] file = (byte[])rm.GetObject("thunder");
                string password = rm.GetObject("thunder").ToString();
                //x509Certificate2也就是用来读取文件(可以说它非常的强大，不仅仅可以读X509证书哦，因为它继承自X509Certificate类)
                X509Certificate2 certificate = new X509Certificate2(file);
                //获得操作本机证书存储的类实 StoreName.TrustedPeople: 证书颁发机构表示信任直接颁发者，所放的证书都是客户安装 
                store = new X509Store(StoreName.TrustedPeople, StoreLocation.LocalMachine);
                //调用的open方法的参数表示可写，默认是可读的 
                store.Open(OpenFlags.ReadWrite);
                //调用Add方法把加密证书添加到X509Store这样相当于往证书存储区添加了一个证书 
                store.Add(certificate);
                //关闭 
                store.Close();



                //将文件放如
                //类似上代码:StoreName.Root  受信任的根证书颁发机构存储区
                store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                //Enum flags 指示存储区的打开方式
                store.Open(OpenFlags.ReadWrite);
                //将 X509Certificate2 添加到 X509Store 中
                store.Add(certificate);
                //关闭X509Store 
                store.Close();
            }
        }


        /// <summary>
        /// Runs the UpdateInfo script through Common.db's DbHelper on the Karaok connection string
        /// rather than through DataBaseCommon.Int. Every error is swallowed, so a failing piece
        /// also skips all pieces after it.
        /// </summary>
        public void UpdateInfo()
        {
            try
            {
                // RemoveEmptyEntries already drops empty pieces, so the IsNullOrEmpty check below
                // rarely matters.
                string[] strsql = rm.GetString("UpdateInfo").Split(new string[] { "GO" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string f in strsql)
                {
                    if (string.IsNullOrEmpty(f))
                    {
                        continue;
                    }
                    Common.db.DbHelper.Ins(Common.db.Thunder.Ins.Karaok.connstring).ExecuteSql(f);
                }
            }
            catch (System.Exception)
            {

            }
        }
        /// <summary> 新建表 </summary>
        private bool CreateTable(bool isdel = false)
        {
            try
            {
                Version newver = new Version("3.0.8.0");
                Version oldver = new Version("3.0.5.0");

                //对过去老版本的演示数据进行一次清理
                Version ver = new Version("0.0.0.0");
                if (ClientSettingHelper.Setting != null)
                {
                    Version.TryParse(ClientSettingHelper.Setting.Version, out ver);
                }
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    if (oldver.CompareTo(ver) > 0)
                    {

                        string sqldrop = rm.GetString("droptable");
                        DataBaseCommon.Int.ExecuteSql(sqldrop);
                    }
                    else if (newver.CompareTo(ver) >= 0)
                    {
                        //需要升级的sql
                        string sql_deal = rm.GetString("lastver_deal");
                        DataBaseCommon.Int.ExecuteSql(sql_deal);
                    }
                }

                string sqlcreate = rm.GetString("CreateMusic");
                if (DataBaseCommon.Int.dbtype == (int)EDataBaseType.MySql)
                {
                    sqlcreate = rm.GetString("MySqlCreateMusic");
                }

                // Each piece between "GO" separators is executed as its own statement batch, in
                // script order.
                string[] strsql = sqlcreate.Split(new string[] { "GO" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string f in strsql)
                {
                    if (string.IsNullOrEmpty(f))
                    {
                        continue;
                    }
                    DataBaseCommon.Int.ExecuteSql(f);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure in the drop, upgrade or create scripts is logged and reported as
                // false, which makes Create retry.
                ClassLoger.Error("CloudSetApp", "CreateDatabase.CreateTable()" + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Drops and recreates the stored procedures, choosing the dbtype 1 scripts or the MySql
        /// ones otherwise. Returns false on the first failing piece.
        /// </summary>
        bool CreateProcedure()
        {
            try
            {
                string sqlcreate = string.Empty;
                string[] strsql;
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    //创建存储过程
                    string sqldrop = rm.GetString("dropproc");
                    DataBaseCommon.Int.ExecuteSql(sqldrop);
                    sqlcreate = rm.GetString("createproc");
                }
                else
                {
                    //创建存储过程
                    string sqldrop = rm.GetString("MySqldropproc");
                    DataBaseCommon.Int.ExecuteSql(sqldrop);
                    sqlcreate = rm.GetString("MysqlCreateProc");
                }

                strsql = sqlcreate.Split(new string[] { "GO" }, StringSplitOptions.RemoveEmptyEntries);
                // Pieces run in order. A failure logs both the failing SQL text and the error,
                // then returns false at once, so later procedures are not created on this attempt.
                for (int i = 0; i < strsql.Length; i++)
                {
                    try
                    {

                        DataBaseCommon.Int.ExecuteSql(strsql[i]);
                    }
                    catch (Exception ex)
                    {
                        ClassLoger.Error("CloudSetApp", "CreateData.CreateProcedure()" + strsql[i]);
                        ClassLoger.Error("CloudSetApp", "CreateData.CreateProcedure()" + ex.Message);
                        return false;
                    }
                }
              
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudSetApp", "CreateDatabase.CreateProcedure()" + ex.Message);
                if (_isshowmsg)
                {
                    this.ShowMessageBox(AppHelper.MainWin, new MessageBoxArgs("本地数据库连接失败！", "同步失败"));
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// SQL Server only: removes primary keys on cloud-prefixed tables, ActorAttachs and
        /// media_meta, and non-"index" indexes on cloud-prefixed tables and media_meta, so the
        /// create scripts can rebuild them. Errors are logged and it always returns true, so a
        /// failure here never stops Create.
        /// </summary>
        private bool delprimarykey()
        {
            try
            {
                if (DataBaseCommon.Int.dbtype == (int)EDataBaseType.SqlServer)
                {
                    DataSet ds;
                    // The query itself builds the statements. For example a key PK_x on table
                    // cloud_a yields the row "alter table cloud_a drop constraint PK_x", which is
                    // executed as it is.
                    string sql = "select  'alter table '+ b.TABLE_NAME + ' drop constraint '+ b.CONSTRAINT_NAME as 'primarykey' from information_schema.table_constraints a inner join information_schema.constraint_column_usage b on a.constraint_name = b.constraint_name where a.constraint_type = 'PRIMARY KEY' and (a.table_name like 'cloud%' or a.table_name='ActorAttachs' or a.table_name='media_meta')";
                    ds = DataBaseCommon.Int.Query(sql);

                    {
                        if (ds.Tables.Count > 0)
                        {
                            foreach (DataRow dr in ds.Tables[0].Rows)
                            {
                                ClassLoger.Info("delprimarykey", "删除主键操作", dr["primarykey"].ToStr());
                                DataBaseCommon.Int.ExecuteSql(dr["primarykey"].ToStr());
                            }
                        }
                    }


                    // indid 0 (heap) and 255 (text or image data) are excluded, so only real
                    // indexes are listed, one row per indexed column, ordered by table, index and
                    // column.
                    sql = "SELECT c.name as tablename , a.name as indexname FROM   sysindexes   a   JOIN   sysindexkeys   b   ON   a.id=b.id   AND   a.indid=b.indid   JOIN   sysobjects   c   ON   b.id=c.id   JOIN   syscolumns   d   ON   b.id=d.id   AND   b.colid=d.colid   WHERE   a.indid   NOT IN(0,255) AND   (c.name like 'cloud%' or c.name='media_meta')  ORDER BY   c.name,a.name,d.name";
                    ds = DataBaseCommon.Int.Query(sql);
                    if (ds.Tables.Count > 0)
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            string tablename = dr["tablename"].ToStr();
                            string indexname = dr["indexname"].ToStr();

                            // Indexes whose names start with "index" are kept; any other name is
                            // dropped with SQL Server's table.index syntax.
                            if (!indexname.StartsWith("index"))
                            {
                                ClassLoger.Info("delprimarykey", "创建主键操作", string.Format("drop index {0}.{1}", tablename, indexname));
                                DataBaseCommon.Int.ExecuteSql(string.Format("drop index {0}.{1}", tablename, indexname));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.com.ClassLoger.Error("CloudAppSet", "delprimarykey", ex.Message);
            }
            return true;
        }

        #region IDataErrorInfo 成员

        /// <summary>
        /// The IDataErrorInfo members report no validation errors for any property.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        public string this[string columnName]
        {
            get { return null; }
        }

        #endregion
    }
}
