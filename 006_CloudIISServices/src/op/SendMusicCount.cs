/*
 * Sends a warning message with song counts to the store twice a week. A pool thread wakes every 30
 * minutes and, on Tuesdays and Thursdays between 9:00 and 22:59, builds text from the local media
 * count and the cloud totals. It then sends that text through MessageAccess.SendMsgNew for the
 * current store. SendMsgInfo and SendMsgInfoNew let other code send messages directly through the
 * same access object.
 */
using Cloud.ShowModels.local;
using Cloud.ViewModes;
using Common.com;
using System;
using System.Threading;

namespace Cloud.IISServices.op
{
    /*预警短信内容
     * 本地歌曲X首，云端Y首，新歌未下载Z首，替换歌曲N首
     * */
    public class SendMusicCount : IWork
    {
        private static SendMusicCount _ins = null;
        public static SendMusicCount Ins
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new SendMusicCount();
                }
                return _ins;
            }
        }

        private Cloud.DataAccess.MessageAccess msgaccess = new Cloud.DataAccess.MessageAccess();

        private bool iswork = true;
        public void start()
        {
            ThreadPool.QueueUserWorkItem(SendCount);
        }
        private void SendCount(object obj)
        {
            int sleepcount = 0;
            // Counts one-second ticks, so a check happens every 1800 seconds (30 minutes).
            int sleepint = 1800;
            bool issend = false;

            while (iswork)
            {
                Thread.Sleep(1000);
                sleepcount++;
                if (sleepcount < sleepint)
                {
                    continue;
                }
                sleepcount = 0;
                DateTime wtime = DateTime.Now;
                int wnow = (int)wtime.DayOfWeek;
                // DayOfWeek values 2 and 4 are Tuesday and Thursday; on other days nothing runs,
                // including the issend reset below.
                if (wnow != 2 && wnow != 4)
                {
                    continue;
                }
                // issend allows one message per send day. A tick before 9:00 or after 22:59 on a
                // Tuesday or Thursday clears it, so Tuesday's message blocks further sends until
                // early Thursday.
                if (issend)
                {
                    if (wtime.Hour < 9 || wtime.Hour > 22)
                    {
                        issend = false;
                    }
                }

                // Hour 22 is still inside the window, because only hours above 22 are excluded.
                if (issend || wtime.Hour < 9 || wtime.Hour > 22)
                {
                    continue;
                }

                try
                {
                    string content = string.Empty;

                    DataAccess.MusicAccess ma = new Cloud.DataAccess.MusicAccess();
                    DataAccess.local.MediasAccess dlma = new Cloud.DataAccess.local.MediasAccess();
                    ShowModels.MusicInfoState models = ma.KaraokGetMusicInfo();
                    int localtotal = dlma.GetMediasCount();

                    content = string.Format("本地歌曲{0}首，云端{1}首，新歌未下载{2}首，替换歌曲{3}首", localtotal, models.total, models.newtotal, models.replace);
                    ShowModels.ktv_warningsms nwm = new ShowModels.ktv_warningsms
                    {
                        msgid = 10002,
                        content = content,
                        warning = 1
                    };
                    msgaccess.SendMsgNew(nwm, Global.Instance.StoreId);
                    // Set only after the send returns; if anything throws, issend stays false and
                    // the send is retried 30 minutes later.
                    issend = true;
                }
                catch (Exception e)
                {
                    ClassLoger.Error("CloudIISService", "checkmusic", e.Message);
                }
            }
        }


        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="strId"></param>
        /// <param name="strData"></param>
        public void SendMsgInfo(string strId, string strData)
        {
            msgaccess.SendMsg(strId, strData);
        }

        //sendmessage
        public void SendMsgInfoNew(string waringmsg)
        {
            // The argument must be JSON for a ktv_warningsms; it is sent for
            // Global.Instance.StoreId, like the scheduled message.
            ShowModels.ktv_warningsms sms = Common.com.JsonHelper.DeserializeObject<ShowModels.ktv_warningsms>(waringmsg);
            msgaccess.SendMsgNew(sms, Global.Instance.StoreId);
        }

        public void stop()
        {
            this.iswork = false;
        }
    }
}
