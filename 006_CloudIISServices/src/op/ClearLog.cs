/*
 * Deletes old log folders and files once a day. start runs a dedicated thread that polls the clock
 * every second and calls Worker the first time it sees hour 4. is_exec keeps Worker from running
 * again until the hour has changed. Worker walks the subfolders of the logger's log path as
 * year-month folders holding day-numbered files. It removes folders more than two months old and
 * files more than five days old. stop clears iswork, so the polling thread exits after its next
 * tick.
 */
using System;
using System.IO;
using System.Threading;
using Common.com;

namespace Cloud.IISServices.op
{
    /// <summary>
    /// 清理日志
    /// </summary>
    public class ClearLog : IWork
    {
        /// <summary>
        /// 执行
        /// </summary>
        bool iswork = true;
        public void start()
        {
            new Thread(new ThreadStart(() =>
            {
                bool is_exec = false;
                while (iswork)
                {
                    Thread.Sleep(1000);
                    int t = DateTime.Now.Hour;
                    // Clearing the flag once the hour is past 4 lets the next day's 4 o'clock pass
                    // run.
                    if (t != 4 && is_exec) is_exec = false;
                    if (t == 4 && !is_exec)
                    {
                        Worker();
                        is_exec = true;
                    }
                }
            })
            ).Start();
        }
        /// <summary>
        /// 执行动作
        /// </summary>
        void Worker()
        {
            string log_path = ClassLoger.LogPath;//日志路径
            if (!Directory.Exists(log_path))
            {
                return;
            }
            ClassLoger.Info("CloudIISService", "clearlogs/Start", "日志清理开始");
            try
            {
                DirectoryInfo dirinfo = new DirectoryInfo(log_path);
                foreach (DirectoryInfo dir in dirinfo.GetDirectories())
                {
                    try
                    {
                        //年月格式
                        string name = dir.Name;
                        DateTime today = DateTime.Now;
                        // Names of five or six characters are read as a four-digit year followed
                        // by a month, as in "20245" or "202405". All other folders go to the else
                        // branch.
                        if (name.Length == 6 || name.Length == 5)
                        {
                            string year = name.Substring(0, 4);
                            string month = name.Substring(4);
                            int f_year = 0;
                            int f_month = 0;
                            // A folder whose name does not parse is deleted with all its contents.
                            if (!int.TryParse(year, out f_year) || !int.TryParse(month, out f_month))
                            {
                                try { dir.Delete(true); }
                                catch { }
                                continue;
                            }
                            // Compares months counted as year*12+month. In April 2024, folder
                            // "202401" gives 1+2=3 < 4 and is deleted, while "202402" gives 4 < 4,
                            // which is false, so it is kept.
                            if (f_year * 12 + f_month + 2 < today.Year * 12 + today.Month)
                            {
                                try
                                {
                                    dir.Delete(true);
                                    continue;
                                }
                                catch { }
                            }
                            // Folders dated after the current month are left untouched.
                            if (f_year * 12 + f_month <= today.Year * 12 + today.Month)
                            {
                                foreach (FileInfo item in dir.GetFiles())
                                {
                                    try
                                    {
                                        int day = 0;
                                        // The file name without its extension is read as the day:
                                        // "7.log" gives day 7, and the file is deleted once it is
                                        // more than five days older than now. Files with
                                        // non-numeric names are deleted.
                                        if (int.TryParse(item.Name.Replace(item.Extension, ""), out day))
                                        {
                                            // An impossible date such as day 31 in a 30-day month
                                            // throws, and the catch leaves the file in place.
                                            DateTime td = new DateTime(f_year, f_month, day);
                                            if ((today - td).TotalDays > 5)
                                            {
                                                item.Delete();
                                            }
                                        }
                                        else
                                        {
                                            item.Delete();
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // Non-recursive delete, so only an empty folder is removed; the
                                // exception for a non-empty one is swallowed.
                                dir.Delete();
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("ClearLog", "Worker", ex.Message);
            }
        }

        public void stop()
        {
            iswork = false;
        }
    }
}
