using System;
using System.Data.SqlClient;
using System.Threading;
using Cloud.DataAccess;
using Cloud.DataAccess.local;
using Common.com;
using Cloud.ViewModes;
namespace Cloud.IISServices
{
        /// <summary>
        /// 定义线程生成器接口
        /// </summary>
        public abstract class ServiceWork
        {
                /// <summary>
                /// 开启线程执行任务
                /// </summary>
                public abstract void start();

                /// <summary>
                /// 停止线程任务执行
                /// </summary>
                public abstract void stop();
                public bool IsWork = true;
                public long last_exectime = 0;
                public int curtime = 0;
                /// <summary>
                /// Blocks for about maxsleeptime + 1 seconds, returning early once IsWork is false.
                /// The counter is reset afterwards.
                /// </summary>
                public void sleep(int maxsleeptime = 60)
                {
                        while (IsWork)
                        {
                                curtime++;
                                Thread.Sleep(1000);
                                if (maxsleeptime < curtime)
                                {
                                        break;

                                }
                        }
                        curtime = 0;


                }
                /// <summary>
                /// True only when more than interval_time seconds have passed since the last run
                /// and the day of the month has changed. It is also true when the job has never
                /// run.
                /// </summary>
                public bool canexec(long interval_time = 12 * 60 * 60)
                {
                        bool isexec = true;
                        if (Utils.GetUnixTime() > last_exectime + interval_time)
                        {
                                // last_exectime 0 means the job has never run, so there is no
                                // same-day check.
                                if (last_exectime > 0)
                                {
                                        int lastday = Utils.UnixToDateTime(last_exectime).Day;
                                        int nowday = DateTime.Now.Day;
                                        if (lastday == nowday)
                                        {
                                                isexec = false;
                                        }

                                }
                        }
                        else
                        {
                                isexec = false;
                        }
                        return isexec;

                }


        }
}
