using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Cloud.DataAccess;
using Cloud.DataAccess.local;
using Cloud.ShowModels.local;
using Cloud.ViewModes;
using Cloud.ViewModes.IISService;
using Common.com;

namespace Cloud.IISServices.op
{
    /// <summary>
    /// 歌曲磁盘修复: 查出组内服务器上丢失的媒体文件, 记入丢失表, 能补的从本机下载目录或同组服务器补回
    /// </summary>
    public class CloudRecovery
    {
        private static CloudRecovery _ins;
        public static CloudRecovery Ins
        {
            get
            {
                if (_ins == null) _ins = new CloudRecovery();
                return _ins;
            }
        }

        private RecoveryAccess _recaccess = new RecoveryAccess();
        private bool working = false;

        /// <summary>
        /// 等待文件在列表中所有服务器上出现 (010 MoveViewModel.IsRecovery)
        /// </summary>
        public static bool IsRecovery(string path, List<FileServer> list, int maxtrytimes, bool iswork)
        {
            return MoveViewModel.IsRecovery(path, list, maxtrytimes, iswork);
        }

        /// <summary>
        /// 后台执行一次修复, 已在执行时不再排队
        /// </summary>
        public void RestWork()
        {
            if (working)
                return;
            working = true;
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    Recovery();
                }
                catch (Exception ex)
                {
                    ClassLoger.Error("CloudIISService", "CloudRecovery.RestWork", ex.Message);
                }
                working = false;
            });
        }

        /// <summary>
        /// 返回查出丢失的文件数
        /// </summary>
        public int Recovery()
        {
            Dictionary<string, Cloud_AllLostFile> alllost = _recaccess.AllLostFile();
            Dictionary<string, Cloud_PartLoseFile> partlost = _recaccess.PartLoseFile();
            int lost = 0;
            foreach (LocalFileInfo f in _recaccess.GetAllFile().Values)
            {
                List<FileServer> servers;
                if (!ServerDiskCheck.Ins.FileServers.TryGetValue(f.GroupId, out servers) || servers.Count == 0)
                    continue;
                Dictionary<string, int> exists = DiskCheckViewModel.Ins.Exists(f.FileName, servers);
                // 有服务器查不了则跳过
                if (exists.Count < servers.Count || exists.Values.Any(v => v < 0))
                    continue;
                List<string> have = exists.Where(kv => kv.Value == 1).Select(kv => kv.Key).ToList();
                if (have.Count == servers.Count)
                {
                    if (alllost.ContainsKey(f.No)) _recaccess.UpdateLoseState(f.No, 1);
                    if (partlost.ContainsKey(f.No)) _recaccess.UpdateLoseState(f.No, 0);
                    continue;
                }
                lost++;
                // 来源: SQL Server 版由本机 21456 提供下载目录里的文件, Linux 版从同组有文件的服务器复制
                string source = string.Join("|", have);
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    string name = Path.GetFileName(f.FileName.Replace(@"\", "/"));
                    source = File.Exists(Path.Combine(ClientSettingHelper.Setting.DownLoadPath, name)) ? string.Format("http://{0}:21456/{1}", ClientSettingHelper.Setting.HostIp, name) : "";
                }
                if (have.Count == 0)
                    _recaccess.InsertAllLoseFile(f.No, f.FileName, f.GroupId);
                else
                    _recaccess.InsertPartLoseFile(f.No, f.FileName, source, f.GroupId);
                if (!ValidHelper.IsNull(source))
                    DiskCheckViewModel.Ins.MoveFile(f.FileName, source, servers.Where(s => !have.Contains(s.ip)).ToList());
            }
            ClassLoger.Info("CloudIISService", "CloudRecovery", "丢失文件数:" + lost);
            return lost;
        }
    }
}
