/*
 * Startup routine for the settings app. The constructor initialises ManageHelper and has the
 * settings view model read the local binding information. start() then makes sure the database
 * tables and procedures exist and applies data defaults.
 */
using Cloud.DataAccess;
using Common.com;
using System.IO;
using System.Data.Odbc;
using System.Windows;
using Cloud.ViewModes;
using Cloud.ViewModes.AppSet;
using Cloud.ShowModels;

namespace Cloud.SetApp
{
    public class AutoRun
    {

        SettingAccess _settingaccess = new SettingAccess();

        public AutoRun()
        {
            ManageHelper.Init();
            //得到本地绑定信息
            SetViewModel.Instance.ReadCmd.Execute(true);
        }

        public void start()
        {
            //进行新建表操作
            CreateDatabase create = new CreateDatabase(false);
            create.Create();
            try
            {
                ShowCloudSettingInfo info = _settingaccess.Karaok_GetSetting();
                // Both download times at 0 means they were never set, so defaults are written:
                // download end time 20 and download start time 1.
                if (info.DownETime == 0 && info.DownBTime == 0)
                {
                    _settingaccess.EditSetting("下载结束时间", 20);
                    _settingaccess.EditSetting("下载开始时间", 1);
                }

                //替换相似字操作
                MusicHelper mh = new MusicHelper();
                mh.SyncReplace();
                //修改语种相关信息
                MusicAccess musicaccess = new MusicAccess();
                musicaccess.UpdateMusicOftenNew();
            }
            catch { }
        }
    }
}
