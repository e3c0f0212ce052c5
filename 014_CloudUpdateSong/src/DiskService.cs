/*
 * Serves a WCF REST interface over the local disks: free space per drive, file size and existence,
 * deletion, a downloaded replacement of a file, zip extraction, and a scan of fixed drives that
 * records music files by name. Each request gets a fresh instance, so no state lives between
 * calls. createallfiles and movefile queue their real work on the thread pool and answer at once,
 * so their outcome can only be seen later through getallfiles or exists. Replies are JsonT<int> or
 * DiskList objects whose code is 1 on success, and most errors are caught and turned into msg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.ExceptionServices;
using System.IO;
using System.ServiceModel.Web;
using System.ServiceModel.Channels;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Description;
using Cloud.ShowModels.Json;
using Common.com;

namespace Cloud.UpdateSong
{
    /// <summary>
    /// PerCall creates a new DiskService for every request, and ErrorHandlerBehavior adds the
    /// shared error handler to each channel dispatcher when the host opens.
    /// </summary>
    [System.ServiceModel.Activation.AspNetCompatibilityRequirements(RequirementsMode = System.ServiceModel.Activation.AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    [ErrorHandlerBehavior]
    public class DiskService : BasePage, IDisk
    {

        public Stream hello()
        {
            // Sets the Content type of the response message.
            WebOperationContext.Current.OutgoingResponse.ContentType = "text/html; charset=utf-8";
            // The link reuses the request's Host header, so it points back at whatever host and
            // port the client used; its empty disk value makes diskinfo list all fixed drives.
            string url = string.Format("http://{0}/disk/diskinfo?disk=", System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest.Headers["Host"].ToString());
            string html = string.Format("<html><head><title>星河云服务</title></head><body>欢迎使用星河云服务</br><a href=\"{0}\">磁盘空间</a></body></html>", url);
            return new MemoryStream(Encoding.UTF8.GetBytes(html));
        }

        #region
        /// <summary>
        /// 读取已生成的文件列表
        /// </summary>
        /// <param name="file">程序目录下的列表文件名</param>
        /// <returns>文件内容,文件不存在时返回0</returns>
        public Stream getallfiles(string file)
        {
            MemoryStream result = null;
            string path = ListFilePath(file);
            // A name that resolves outside the base directory gets null from ListFilePath and is
            // answered like a missing file, with the single character 0.
            if (path != null && File.Exists(path))
            {
                result = new MemoryStream(File.ReadAllBytes(path));
            }
            else
            {
                result = new MemoryStream(Encoding.UTF8.GetBytes("0"));
            }
            return result;
        }

        public JsonT<int> createallfiles(string file)
        {
            // The reply is built before the scan starts and always reports code 1 and result 1;
            // failures inside the background work reach only the log.
            JsonT<int> result = new JsonT<int>() { code = 1, msg = "正在生成文件", result = 1 };
            ThreadPool.QueueUserWorkItem(new WaitCallback((obj) =>
                {
                    string path = null;
                    try
                    {
                        // obj is the file argument, passed in as the work item's state.
                        path = ListFilePath(obj.ToString());
                        if (path == null)
                        {
                            ClassLog.Log("生成文件出错：文件名无效 " + obj.ToString());
                            return;
                        }
                        // Removing the old list matters because File.Open with OpenOrCreate does
                        // not truncate, so a shorter new list would otherwise keep the old file's
                        // trailing bytes.
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }

                        Dictionary<string, string> dict = new Dictionary<string, string>();
                        foreach (string drive in Directory.GetLogicalDrives())
                        {
                            System.IO.DriveInfo di = new System.IO.DriveInfo(drive);
                            // Only ready fixed drives are scanned, and a drive is skipped when its
                            // lowercased name is contained in "c:\", so the C drive is left out
                            // while a Linux root "/" is scanned.
                            if (di.IsReady && di.DriveType == System.IO.DriveType.Fixed && !"c:\\".Contains(di.Name.ToLower()))
                            {
                                GetFiles(dict, di.Name);
                            }
                        }
                        StringBuilder builder = new StringBuilder();
                        // Each line is key|paths; for example, song.mp3 found on D and E gives
                        // song|D:\a\song.mp3;E:\b\song.mp3.
                        foreach (string k in dict.Keys)
                        {
                            builder.AppendLine(string.Format("{0}|{1}", k, dict[k]));
                        }
                        using (FileStream fs = File.Open(path, FileMode.OpenOrCreate))
                        {
                            using (StreamWriter wt = new StreamWriter(fs, System.Text.Encoding.UTF8))
                            {
                                wt.Write(builder.ToString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ClassLog.Log("生成文件出错：" + ex.Message);
                    }
                }), file);

            return result;
        }

        /// <summary>
        /// Resolves a list file name against the application base directory and returns null when
        /// the full path escapes it: "list.txt" stays inside, while "..\list.txt" or an absolute
        /// path elsewhere gives null.
        /// </summary>
        private static string ListFilePath(string file)
        {
            string baseDir = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
            // The trailing separator stops a sibling such as ...\app2 from passing the prefix test
            // for ...\app.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string path = Path.GetFullPath(Path.Combine(baseDir, file));
            // The comparison ignores case, matching Windows path rules.
            return path.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) ? path : null;
        }

        /// <summary>
        /// Walks path recursively and adds each file whose lowercased extension MusicExtension
        /// contains, keyed by the lowercased name without extension; paths under one key are joined
        /// with semicolons.
        /// </summary>
        private void GetFiles(Dictionary<string, string> dict, string path)
        {
            // An exception here, such as a denied directory, ends the walk of this directory only,
            // and the caller's loop carries on with its remaining siblings.
            try
            {
                foreach (string file in Directory.GetFiles(path))
                {
                    string extension = Path.GetExtension(file).ToLower();
                    if (Access.Instance.MusicExtension.Contains(extension))
                    {
                        // Replace removes every occurrence of the extension text from the
                        // lowercased file name, so "Song.MP3" becomes the key "song".
                        string name = Path.GetFileName(file).ToLower().Replace(extension, "");
                        if (dict.Keys.Contains(name))
                        {
                            dict[name] = dict[name] + ";" + file;
                        }
                        else
                        {
                            dict[name] = file;
                        }
                    }
                }
                foreach (string d in Directory.GetDirectories(path))
                {
                    // Linux 下驱动器即 "/", 不跟随符号链接 (/proc、/sys 中的环路会使遍历永不结束)
                    if ((File.GetAttributes(d) & FileAttributes.ReparsePoint) != 0) continue;
                    GetFiles(dict, d);
                }
            }
            catch { }
        }


        /// <summary>
        /// 服务器磁盘信息
        /// </summary>
        /// <returns>磁盘剩余空间列表</returns>
        public DiskList diskinfo(string disk)
        {
            // code starts at 1 and is lowered to 0 by any failure below; total is always taken
            // from matches, so entries added before an exception are still reported.
            DiskList result = new DiskList();
            result.code = 1;
            result.msg = "成功";
            string[] drives = null;
            result.matches = new List<Disk>();
            try
            {
                if (!string.IsNullOrEmpty(disk))
                {
                    // With a disk value, it must exist as a directory, and it then yields one
                    // entry for the DriveInfo built from it.
                    if (Directory.Exists(disk))
                    {
                        System.IO.DriveInfo di = new System.IO.DriveInfo(disk);
                        long size = di.AvailableFreeSpace;
                        result.matches.Add(new Disk() { name = di.Name, size = size });
                    }
                    else
                    {
                        result.code = 0;
                        result.msg = "无法获取到磁盘剩余空间";
                    }
                }
                else
                {
                    try
                    {
                        // A failure to list drives leaves drives null, which falls to the error
                        // branch below instead of the outer catch.
                        drives = Directory.GetLogicalDrives();
                    }
                    catch { }
                    if (drives != null && drives.Length > 0)
                    {
                        foreach (string drive in drives)
                        {
                            System.IO.DriveInfo di = new System.IO.DriveInfo(drive);
                            // A fixed drive that is not ready throws on AvailableFreeSpace, which
                            // the outer catch turns into code 0.
                            if (di.DriveType == System.IO.DriveType.Fixed)
                            {
                                long size = di.AvailableFreeSpace;
                                result.matches.Add(new Disk() { name = di.Name, size = size });
                            }
                        }
                    }
                    else
                    {
                        result.code = 0;
                        result.msg = "获取服务器磁盘失败";
                    }
                }
            }
            catch (Exception ex)
            {
                result.code = 0;
                result.msg = ex.Message;
            }
            result.total = result.matches == null ? 0 : result.matches.Count;
            return result;
        }
        /// <summary>
        /// 获取文件大小
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public DiskList filelength(string file)
        {
            DiskList result = new DiskList();
            try
            {
                WebOperationContext ctx = WebOperationContext.Current;
                IncomingWebRequestContext request = ctx.IncomingRequest;
                // code is set only on success; a missing file or an exception leaves whatever
                // DiskList starts with, with only msg filled.
                FileInfo fi = new FileInfo(file);
                if (fi.Exists)
                {
                    result.code = 1;
                    result.msg = "成功";
                    result.matches = new List<Disk>();
                    result.matches.Add(new Disk() { name = file, size = fi.Length });
                    result.total = result.matches.Count;
                }
                else
                {
                    result.msg = "文件不存在";
                }
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 删除指定文件
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public DiskList delfile(string file)
        {
            DiskList result = new DiskList();
            try
            {
                if (System.IO.File.Exists(file))
                {
                    // The attribute flags are matched by their text form; a read-only file is
                    // reset to Normal first because File.Delete refuses read-only files.
                    if (System.IO.File.GetAttributes(file).ToString().IndexOf("ReadOnly") != -1)
                    {
                        System.IO.File.SetAttributes(file, System.IO.FileAttributes.Normal);
                    }
                    System.IO.File.Delete(file);
                }
                // A file that does not exist also gets code 1 and OK; only an exception skips
                // these two lines, leaving the result unset.
                result.code = 1;
                result.msg = "OK";
            }
            catch (Exception)
            {

            }
            return result;
        }

        /// <summary>
        /// 移动文件
        /// </summary>
        /// <param name="file">要移动的文件</param>
        /// <param name="url">下载地址</param>
        /// <returns></returns>
        public JsonT<int> movefile(string file, string url, int isexec = 0)
        {
            JsonT<int> result = new JsonT<int>();

            // With isexec 0, an existing non-empty file counts as done (result 1); any other
            // isexec value forces a fresh download.
            FileInfo fi = new FileInfo(file);
            //验证文件是否存在
            if (isexec == 0 && fi.Exists && fi.Length > 0)
            {
                result.code = 1;
                result.msg = "OK";
                result.result = 1;
                //文件存在退出
                return result;
            }
            result.code = 1;
            //检测磁盘是否存在,空间够不够
            bool isexists = true;
            long filelength = FileDownloader.GetFileLength(url);
            // The space test subtracts the remote size from the drive's free space and requires at
            // least 1 GiB to remain: 1.5 GiB free and a 600 MiB file leave about 0.9 GiB, so the
            // call answers result 3.
            System.IO.DriveInfo di = new System.IO.DriveInfo(Path.GetDirectoryName(file));
            //必须为本地可用磁盘,并且下载完后必须有1G以上的剩余空间
            if (di.IsReady && di.DriveType == System.IO.DriveType.Fixed && di.AvailableFreeSpace - filelength < 1024 * 1024 * 1024)
            {
                isexists = false;
            }
            if (!di.IsReady && di.DriveType != System.IO.DriveType.Fixed)
            {
                isexists = false;
            }
            if (!isexists)
            {

                result.msg = di.Name + "空间不足或磁盘不存在无法移动";
                result.result = 3;
                return result;
            }
            result.msg = "正在移动文件";
            // result 2 means the download has only been queued; the lambda captures file, url and
            // fi, so the null state is unused.
            result.result = 2;

            ThreadPool.QueueUserWorkItem(new WaitCallback((obj) =>
                {
                    string tempfile = file;
                    try
                    {
                        // The download goes to a timestamped sibling such as
                        // a<yyyyMMddHHmmss>.mpg, so the old file stays in place until the new one
                        // has fully arrived.
                        tempfile = file.Replace(fi.Extension, "") + DateTime.Now.ToString("yyyyMMddHHmmss") + fi.Extension;
                        FileDownloader.DownFile(url, tempfile);
                        //删除原有文件
                        if (fi.Exists)
                        {
                            if (System.IO.File.GetAttributes(file).ToString().IndexOf("ReadOnly") != -1)
                            {
                                System.IO.File.SetAttributes(file, System.IO.FileAttributes.Normal);
                            }
                            // File.Move does not overwrite an existing target, so the old file is
                            // deleted first.
                            System.IO.File.Delete(file);
                        }
                        //移动到目标文件
                        System.IO.File.Move(tempfile, file);
                    }
                    catch (Exception ex)
                    {
                        // On any failure the timestamped temp file is removed so partial downloads
                        // do not pile up.
                        ClassLog.Log("移动失败：" + file + "  error:" + ex.Message);
                        try
                        {
                            System.IO.File.Delete(tempfile);
                        }
                        catch { }
                    }
                }), null);
            return result;
        }

        public JsonT<int> exists(string file)
        {
            JsonT<int> result = new JsonT<int>();
            result.code = 1;
            result.msg = "OK";
            FileInfo fi = new FileInfo(file);
            // A zero-length file counts as missing, matching movefile's own skip test.
            if (fi.Exists && fi.Length > 0)
            {
                result.result = 1;
            }
            else
            {
                result.result=0;
            }
            return result;
        }

        /// <summary>
        /// 读取磁盘状态
        /// </summary>
        /// <returns></returns>
        public JsonT<int> readdiskstate()
        {
            JsonT<int> result = new JsonT<int>();
            try
            {
                IniFile ini = new IniFile(@"C:\thunder\ktv\ktvsvr\DiskCheck.ini");
                result.code = 1;
                result.msg = "OK";
                // SYNC_Flg in section DISKSYNC is read from a fixed ini path with 0 as its
                // default; an exception gives result -1 with the message.
                result.result = ini.ReadInteger("DISKSYNC", "SYNC_Flg", 0);
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
                result.result = -1;
            }
            return result;
        }

        public JsonT<int> unpackfile(string file, string unpath)
        {
            JsonT<int> result = new JsonT<int>();
            if (!File.Exists(file))
            {
                result.msg = "需要解压的文件不存在";
                return result;
            }
            try
            {
                if (!Directory.Exists(unpath))
                {
                    Directory.CreateDirectory(unpath);
                }
                ICSharpCode.SharpZipLib.Zip.ZipPack zip = new ICSharpCode.SharpZipLib.Zip.ZipPack();
                zip.ServerDir = unpath;
                // The archive is deleted only after UnZipFile returns without throwing; on failure
                // the archive stays and only msg is set.
                zip.UnZipFile(file);
                File.Delete(file);
                result.code = 1;
                result.msg = "OK";
                result.result = 1;
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }
            return result;
        }


        #endregion
    }
}
