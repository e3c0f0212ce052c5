using System;
using System.Resources;
using System.Text.RegularExpressions;
using Cloud.DataAccess;
using Cloud.SetApp;
using Xunit;

namespace Cloud.Tests.SetApp
{
    /// <summary>
    /// 008 CreateDatabase 的 MySQL 一支 (dbtype 2), 在 MariaDB 上. Create() 在 Mono 下不能编译 (失败时读
    /// AppHelper.MainWin, 类型是 WPF 窗口), 所以这里照它的做法运行同样的脚本: 从 Cloud.SetApp.exe 的嵌入资源
    /// Cloud.SetApp.Properties.Resources 按名读取, MySqlCreateMusic 与 MysqlCreateProc 按 "GO" 切批,
    /// MySqldropproc 整个一次, 都经 DataBaseCommon.Int.ExecuteSql (MySql.Data). 库已由 stubs/db 建好: 这是重装
    /// </summary>
    [Collection("karaok")]
    public class CreateDatabaseTests
    {
        static readonly ResourceManager rm = new ResourceManager("Cloud.SetApp.Properties.Resources", typeof(CreateDatabase).Assembly);

        static void Batches(string name)
        {
            foreach (string f in rm.GetString(name).Split(new string[] { "GO" }, StringSplitOptions.RemoveEmptyEntries))
                DataBaseCommon.Int.ExecuteSql(f);
        }

        static int Count(string sql)
        {
            return int.Parse(DataBaseCommon.Int.GetSingle(sql).ToString());
        }

        [Fact]
        public void MySqlScripts_RerunBuildTablesAndEveryProcedure()
        {
            Assert.Equal(2, DataBaseCommon.Int.dbtype);
            Batches("MySqlCreateMusic");
            DataBaseCommon.Int.ExecuteSql(rm.GetString("MySqldropproc"));
            Batches("MysqlCreateProc"); // 删漏的过程在此报 "already exists"

            int scripted = Regex.Matches(rm.GetString("MysqlCreateProc"), "^create procedure", RegexOptions.Multiline).Count;
            Assert.Equal(12, scripted);
            Assert.Equal(scripted, Count("select count(*) from information_schema.routines where routine_schema = database() and routine_name like 'cloud%'"));
            Assert.Equal(1, Count("select count(*) from information_schema.tables where table_schema = database() and table_name = 'cloud_appsetting'"));
        }
    }
}
