/*
 * Builds notices for the shop user and shows them as small HTML pages through MessageBlock.
 * SyncMusicInfo takes a song-count snapshot, runs the data sync, takes another snapshot and
 * reports the differences. DownInfoMsg reports yesterday's download and add totals. ServerDiskMsg
 * checks each file server's disks and warns when free space is low. Only a failed sync in
 * SyncMusicInfo reaches the caller; the other failures are logged or ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Cloud.ShowModels;
using Common.com;
using Cloud.DataAccess;
using Cloud.DataAccess.local;
using Cloud.Foundations;
using Cloud.ViewModes.IISService;
using Cloud.ShowModels.local;
using Cloud.ViewModes.AppSet;
namespace Cloud.ViewModes.ViewService
{
    public class MusicUpdateViewModel
    {

        private static MusicUpdateViewModel _ins;
        public static MusicUpdateViewModel Ins
        {
            get
            {
                if (_ins == null) _ins = new MusicUpdateViewModel();
                return MusicUpdateViewModel._ins;
            }
        }
        MusicAccess _maccess = new MusicAccess();
        DownLoadAccess _dlaccess = new DownLoadAccess();
        LocalAccess _localaccess = new LocalAccess();
        private MusicUpdateViewModel()
        { }
        /// <summary>
        /// 歌曲信息同步
        /// </summary>
        public void SyncMusicInfo()
        {
            //获取歌曲同步之前数据
            MusicInfoState kg_state_before = null, kg_state_after = null;
            SetViewModel set = SetViewModel.Instance;
            try
            {
                // If this snapshot fails, it stays null, which later suppresses the summary notice
                // without stopping the sync.
                kg_state_before = this._maccess.KaraokGetMusicInfo();
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudMusicService", "MusicUpdateViewModel.SyncMusicInfo.before_dt" + ex.Message);
            }
            ClassLoger.Info("CloudMusicService", "开始数据同步");
            try
            {
                set.StartSync();//数据同步操作
                // The sync time is stored only after StartSync returns, because a failure jumps
                // straight to the rethrow.
                TempleteHelper.SaveValue(DateTime.Now.ToString(), "thunderudate", "synchro.db");


            }
            catch (Exception ex) { throw ex; }//抛出异常到SynchroMusic,日志记录，开启下载内核
            ClassLoger.Info("CloudMusicService", "开始数据完成");
            try
            {
                kg_state_after = this._maccess.KaraokGetMusicInfo();
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudMusicService", "GetMusicData.after_dt" + ex.Message);
            }
            if (kg_state_before != null && kg_state_after != null)
            {
                int addtotal = 0, updatetotal = 0, deltotal = 0;
                if (kg_state_before != null && kg_state_after != null)
                {
                    // The counts are differences between snapshots. For example, newtotal 100
                    // before and 110 after gives addtotal 10, and replace 5 before and 8 after
                    // gives updatetotal 3.
                    addtotal = kg_state_after.newtotal - kg_state_before.newtotal;
                    updatetotal = kg_state_after.replace - kg_state_before.replace;
                    deltotal = kg_state_after.newtotal + kg_state_before.replace;
                }
                if (addtotal > 0 || updatetotal > 0 || deltotal > 0)
                {
                    StringBuilder msgbuild = new StringBuilder();
                    msgbuild.Append("今日数据更新消息，");
                    if (addtotal > 0) { msgbuild.Append("服务端新增歌曲" + addtotal.ToString() + "首，"); }
                    if (updatetotal > 0) { msgbuild.Append("可替换的歌曲" + updatetotal.ToString() + "首，"); }
                    // A positive deltotal adds a missing-songs sentence; otherwise the up-to-date
                    // sentence closes the notice.
                    if (deltotal > 0) { msgbuild.Append("其中您的曲库缺少歌曲" + deltotal.ToString() + "首，非常感谢您对云服务客户端的支持，如果您在使用过程中，有什么好的建议，可以反馈给我们！"); }
                    else { msgbuild.Append("您的曲库是最新的，非常感谢您对云服务客户端的支持，如果您在使用过程中，有什么好的建议，可以反馈给我们！"); }
                    ShowMsgTools("提示信息", msgbuild.ToString());
                }
            }

        }
        /// <summary>
        /// 昨日消息提示
        /// </summary>
        public void DownInfoMsg()
        {
            try
            {
                DataTable del = this._maccess.KaraokGetMusicDownInfo();
                if (del != null || del.Rows.Count > 0)
                {
                    int downcounts = 0, addcounts = 0;
                    if (del.Rows.Count > 0)
                    {
                        // Only the first row's download and added columns are read, and an empty
                        // table shows both counts as 0.
                        downcounts = Convert.ToInt32(del.Rows[0]["download"].ToString());
                        addcounts = Convert.ToInt32(del.Rows[0]["added"].ToString());
                    }
                    string content = "今日消息提示：昨日您一共下载歌曲" + downcounts.ToString() + "首，您的曲库一共添加歌曲" + addcounts.ToString() + "首。非常感谢您对云服务客户端的支持，如果您在使用过程中，有什么好的建议，可以反馈给我们！";
                    ShowMsgTools("提示信息", content);
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudMusicService", "MusicUpdateViewModel.DownInfoMsg()" + ex.Message);
            }
            finally
            {
                GC.Collect();
            }
        }



        /// <summary>
        /// 服务器硬盘空间小于10G的时候提示,1024*1024*1024*10
        /// </summary>
        public void ServerDiskMsg()
        {
            try
            {
                bool IsAutoPath = ClientSettingHelper.Setting.IsAutoPath;//是否自动路径
                int invalidnum = 0, mainGroupId = 0;
                // mainGroupId becomes 1 only when ServerModel matches the main-group mode name; it
                // is passed to GetFileServer, which also supplies invalidnum.
                if (ClientSettingHelper.Setting.ServerModel == "主组") mainGroupId = 1;
                Dictionary<int, List<FileServer>> l_group = this._dlaccess.GetFileServer(out invalidnum, mainGroupId);
                if (l_group != null && l_group.Count > 0)
                {
                    // Only the last factor is long, so 10*1024*1024 is first computed as an int
                    // (10,485,760) and then widened, giving 10 GiB (10,737,418,240) without
                    // overflow.
                    long usedlimitvalue = 10 * 1024 * 1024 * 1024L;
                    StringBuilder errorip = new StringBuilder();
                    foreach (int group in l_group.Keys)
                    {
                        string disk = "";

                        // With automatic paths, disk stays empty. Otherwise it comes from
                        // MainPath, or from FromPath for groups other than invalidnum in the
                        // main-and-secondary mode.
                        if (!IsAutoPath)
                        {
                            disk = ClientSettingHelper.Setting.MainPath;
                            if (ClientSettingHelper.Setting.ServerModel == "主从组" && group != invalidnum)
                            {
                                disk = ClientSettingHelper.Setting.FromPath;
                            }
                            if (!ValidHelper.IsNull(disk))
                            {
                                // Only the drive root is kept. For example, "D:\Songs" becomes
                                // "D:\".
                                disk = disk.Substring(0, 3);
                            }
                        }
                        foreach (FileServer _fs in l_group[group])
                        {
                            Dictionary<string, long> _fileinfo = DiskCheckViewModel.Ins.GetFileServerDisk(_fs.ip, disk);

                            // A server is flagged when its disk values average 10 GiB or less. For
                            // example, disks with 4 GiB and 15 GiB sum to 19 GiB, which is within
                            // 2 × 10 GiB, so that server is flagged.
                            if (_fileinfo != null && _fileinfo.Count > 0 && _fileinfo.Values.Sum() <= _fileinfo.Count * usedlimitvalue)//必须是所有磁盘剩余空间小于10G并且磁盘的数量为选中的数量
                            {
                                errorip.Append(string.Format("[{0}]", _fs.ip));
                            }
                        }

                        //这一步是简单描述
                        if (!ValidHelper.IsNull(ValidHelper.ToStr(errorip)))
                        {
                            // errorip is shared by all groups. Once any server has been flagged,
                            // the drive label is appended after each later group as well.
                            errorip.Append(ValidHelper.IsNull(disk) ? "" : disk + "盘");

                        }
                    }
                    if (!ValidHelper.IsNull(ValidHelper.ToStr(errorip)))
                    {

                        string content = string.Format("您的服务器{0}空间已不足10G，可能无法添加歌曲，请您检查对应服务器硬盘！非常感谢您对云服务客户端的支持，如果您在使用过程中，有什么好的建议，可以反馈给我们！", ValidHelper.ToStr(errorip));
                        ShowMsgTools("警告", content);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 显示信息
        /// </summary>
        /// <param name="title"></param>
        /// <param name="content"></param>
        private void ShowMsgTools(string title, string content)
        {
            try
            {
                // title and content are inserted into the HTML as they are, so any markup in them
                // is passed through.
                string html = string.Format("<html><head><title>{0}</title></head><body style=\"overflow-y:hidden;background:#ebe9e9\"><p style=\"font-size: 12px;line-height:1.5;\">{1}</p></body></html>", title, content);
                Cloud.Foundations.MessageBlock.Start(html, "0");
            }
            catch (Exception) { }
        }
    }
}
