// 替身: Linux 点播服务器的文件同步协议 (外部代码), 编入 016 Common; 文件按路径在本机复制、查询与删除.
using System;
using System.IO;
using Common.model;

namespace Common.com
{
    /// <summary>
    /// 与 Linux 点播服务器的文件同步. 同步协议不在本系统内: 文件按路径在本机复制、查询与删除
    /// </summary>
    public class linuxsync
    {
        private static readonly linuxsync ins = new linuxsync();

        public static linuxsync Ins
        {
            get { return ins; }
        }

        /// <summary>同步协议的账号: 本机复制用不到</summary>
        public void Init(string user, string pwd)
        {
        }

        public remotefileinfo getfileinfo(string ip, string path)
        {
            return File.Exists(path) ? new remotefileinfo { length = new FileInfo(path).Length } : null;
        }

        public void delfiles(string ip, string file)
        {
            Delete(file);
        }

        public void delfiles(string file, int groupId)
        {
            Delete(file);
        }

        public sync_res putfiles(string local, string remotePath, int groupId, bool overwrite, int x = 0)
        {
            return Copy(local, remotePath, overwrite);
        }

        public sync_res putfiletootherserver(string fromIp, string toIp, string fromFile, string toFile, int x)
        {
            return Copy(fromFile, toFile, true);
        }

        private static void Delete(string file)
        {
            try
            {
                if (File.Exists(file))
                    File.Delete(file);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("linuxsync.delfiles", file, ex.Message);
            }
        }

        private static sync_res Copy(string from, string to, bool overwrite)
        {
            try
            {
                if (string.Equals(Path.GetFullPath(from), Path.GetFullPath(to)))
                    return new sync_res { code = File.Exists(from) ? 1 : 0 };
                string dir = Path.GetDirectoryName(to);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                File.Copy(from, to, overwrite);
                return new sync_res { code = 1 };
            }
            catch (Exception ex)
            {
                return new sync_res { code = 0, msg = ex.Message };
            }
        }
    }
}
