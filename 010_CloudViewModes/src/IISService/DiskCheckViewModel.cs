/*
 * Sends disk and file requests to the file servers in a list and gathers their answers, choosing
 * between two paths by DataBaseCommon.Int.dbtype. When it is 1, calls are HTTP GETs to each
 * server's port 21455 agent, whose JSON carries code, result or matches. Otherwise calls go
 * through linuxsync or a port 8888 service. The single instance comes from Ins. Most failures are
 * logged through ClassLoger and turned into -1, 0, false or null instead of being thrown. On the
 * non-1 path, CreateFiles has to run first, since GetAllFiles only reads the list file that
 * CreateFiles writes under Linuxlocalpath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.ShowModels.local;
using Cloud.DataAccess;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Common.com;
using System.Collections;
using System.IO;
using Common.model;
using System.Net;


namespace Cloud.ViewModes.IISService
{
    /// <summary>
    /// 磁盘的请求
    /// </summary>
    public class DiskCheckViewModel
    {
        static DiskCheckViewModel _ins;

        /// <summary>
        /// Created on first read and reused afterwards; the constructor is private, so this is the
        /// only way to get an instance.
        /// </summary>
        public static DiskCheckViewModel Ins
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new DiskCheckViewModel();
                }
                return _ins;
            }
        }

        /// <summary>
        /// Folder named library under the application base directory; CreateFiles writes
        /// media_filepath&lt;ip&gt;.txt here and GetAllFiles reads it back.
        /// </summary>
        string Linuxlocalpath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "library"); //用于Linux保存本地的视频文件
        private DiskCheckViewModel()
        { 

        }

        /// <summary>
        /// 读取文件的长度
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="list"></param>
        /// <param name="times"></param>
        /// <returns></returns>
        public long GetFileLength(string filepath, List<FileServer> list, int times = 10)
        {
            // Servers are asked in list order, and the first one that reports the file supplies
            // the length; if none does, or every request fails, the result stays 0. times is the
            // request timeout in seconds. When dbtype is 1, the size comes from the first entry of
            // matches, and a reply with an empty matches list moves on to the next server.
            long filelen = 0;
            foreach (FileServer item in list)
            {
                try
                {
                    if (DataBaseCommon.Int.dbtype == 1)
                    {
                        Dictionary<string, object> jt = JsonHelper.DeserializeObject<Dictionary<string, object>>(HttpUtils.Ins.GET(string.Format("http://{0}:21455/disk/filelength?file={1}", item.ip, filepath), times * 1000));
                        if ((jt != null) && jt["code"].ToString() == "1")
                        {
                            ArrayList arr = (ArrayList)jt["matches"];
                            if (arr.Count > 0)
                            {
                                filelen = Convert.ToInt64(((Dictionary<string, object>)arr[0])["size"]);
                                break;
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                    else
                    {
                        // On the other path, a non-null linuxsync file info ends the search with
                        // its length.
                        remotefileinfo file = linuxsync.Ins.getfileinfo(item.ip, filepath);
                        if (file != null)
                        {
                            filelen = file.length;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClassLoger.Error("DiskCheckViewModel.getfilelength:" + ex.Message);
                }
            }
            return filelen;
        }

        /// <summary>
        /// Waits, server by server, until the size reported by the port 21455 agent reaches
        /// FileLength, sleeping times seconds between polls. An error code, an empty matches list
        /// or an exception ends that server's wait. The method returns true in every case.
        /// </summary>
        public bool BoolFileLength(string filepath, List<FileServer> list, long FileLength, int times)
        {
            foreach (FileServer item in list)
            {
                try
                {
                    Dictionary<string, object> jt;
                    ArrayList arr;
                    // Starting at -1 lets the first reading pass the growth check. A later reading
                    // no bigger than the previous one ends the wait: with FileLength 100, the
                    // readings 40, 80, 80 stop at the third.
                    long lastsize = -1;
                    do
                    {
                        jt = JsonHelper.DeserializeObject<Dictionary<string, object>>(HttpUtils.Ins.GET(string.Format("http://{0}:21455/disk/filelength?file={1}", item.ip, filepath), times * 1000));
                        if ((jt == null) || (jt["code"].ToString() != "1"))
                            break;
                        arr = (ArrayList)jt["matches"];
                        if (arr.Count > 0)
                        {
                            long cursize = Convert.ToInt64(((Dictionary<string, object>)arr[0])["size"]);
                            if (cursize <= lastsize)
                                break;
                            lastsize = cursize;
                            if (cursize < FileLength)
                                System.Threading.Thread.Sleep(times * 1000);
                        }
                    }
                    while (arr.Count > 0 && Convert.ToInt64(((Dictionary<string, object>)arr[0])["size"]) < FileLength);
                }
                catch (Exception ex)
                {
                    ClassLoger.Error("DiskCheckViewModel.getfilelength:" + ex.Message);
                }
            }
            return true;
        }

        /// <summary>
        /// 获取文件服务器上磁盘的使用情况
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public Dictionary<string, long> GetFileServerDisk(string ip, string disk)
        {
            // Maps disk name to free size. When dbtype is 1, the disk name is passed to the agent,
            // and matches may arrive as an ArrayList or an object[] depending on deserialization,
            // so both are copied into arr. A failed request or parse is logged and leaves the
            // dictionary as built so far, possibly empty.
            Dictionary<string, long> db = new Dictionary<string, long>();
            if (DataBaseCommon.Int.dbtype == 1)
            {
                string url = string.Format("http://{0}:21455/disk/diskinfo?disk={1}", ip, disk);
                try
                {
                    Dictionary<string, object> jt = JsonHelper.DeserializeObject<Dictionary<string, object>>(HttpUtils.Ins.GET(url, 10000));
                    if ((jt != null) && (jt["code"].ToString() == "1"))
                    {
                        List<object> arr = new List<object>();
                        if (jt["matches"] is ArrayList)
                        {
                            foreach (var item in (ArrayList)jt["matches"])
                            {
                                arr.Add(item);
                            }
                        }
                        if (jt["matches"].GetType() == typeof(object[]))
                        {
                            arr.AddRange((object[])jt["matches"]);
                        }
                        foreach (Dictionary<string, object> item in arr)
                        {
                            long size = Convert.ToInt64(item["size"].ToString());
                            // Names that are contained in the string c:\ after lowering, such as
                            // C:\ or c:, are left out of the result, so the C drive is never
                            // offered.
                            string key = item["name"].ToString(); //c:前的是盘符
                                                                 
                             //"删除C盘，因为本身C盘会有些预留空闲"
                            if (!"c:\\".Contains(key.ToLower()))
                            {
                               
                                db[key] = size;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClassLoger.Error("DiskCheckViewModel.GetFileServerDisk:" + ex.Message);
                }
            }
            else
            {
                string purl = string.Format("http://{0}:8888/sql/get_disk_stat", ip);
                try
                {
                    // The raw reply is wrapped as { list:<reply>} before parsing so the array can
                    // be read from the list key.
                    Dictionary<string, object> jt = JsonHelper.DeserializeObject(string.Format("{0} list:{1}{2}", "{",
               HttpUtils.Ins.GET(purl, 5000), "}"));
                    if (jt != null && jt.Count>0)
                    {
                        foreach (var item in jt["list"] as object[])
                        {
                            // Only entries whose mp contains video, in any case, and whose size
                            // exceeds 100 * 1024 * 1024 are kept; the key is the mp value and the
                            // free size is left times 1024.
                            Dictionary<string, object> hs = item as  Dictionary<string, object>;
                            //如果磁盘为video文件
                            if (hs.Keys.Contains("mp") && ValidHelper.ToStr(hs["mp"]).ToLower().Contains("video") && ValidHelper.TryToLong(hs["size"],-1)>100 * 1024 * 1024)
                            {
                                string key = ValidHelper.ToStr(hs["mp"]);
                                long size = ValidHelper.TryToLong(hs["left"],-1) * 1024;
                                db[key] = size;
                            }
                        }
                    }
                    // When a disk name is given and is among the results, the dictionary is cut
                    // down to that single entry; otherwise every qualifying mount is returned.
                    if (!ValidHelper.IsNull(disk) && db.Keys.Contains(disk))
                    {
                        long l = db[disk];
                        db.Clear();
                        db[disk] = l;
                    }
                }
                catch (Exception ex)
                {
                    ClassLoger.Error("DiskCheckViewModel.GetFileServerDisk:", "Linux", ex.Message);
                }
            }
            return db;
        }

        /// <summary>
        /// 删除流媒体的文件
        /// </summary>
        /// <param name="list"></param>
        /// <param name="file"></param>
        /// <param name="groupid">-1：根据文件服务器删除 其他:根据分组删除</param>
        public void DelMediaFile(List<FileServer> list, string file,int groupid)
        {
            try
            {
                if (list == null || list.Count <= 0)
                {
                    return;
                }

                // When dbtype is 1, each server is asked to delete the file and the reply is not
                // acted on. A failure on one server is dropped without logging, so the remaining
                // servers are still asked.
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    foreach (FileServer item in list)
                    {
                        string url = string.Format("http://{0}:21455/disk/delfile?file={1}", item.ip, file);
                        try
                        {
                            Dictionary<string, object> jt = JsonHelper.DeserializeObject<Dictionary<string, object>>(HttpUtils.Ins.GET(url, 5000));
                            if (jt != null && jt["code"].ToString() == "1")
                            {
                            }
                        }
                        catch (Exception ex)
                        {
                            
                        }
                    }
                }
                else
                {
                    // The other path uses forward slashes. A groupid of -1 deletes on each listed
                    // server; any other value hands the deletion to linuxsync by group.
                    file = file.Replace(@"\", "/");
                    if (groupid == -1)
                    {
                        foreach (FileServer ipitem in list)
                        {
                            linuxsync.Ins.delfiles(ipitem.ip, file);
                        }
                    }
                    else
                    {
                        linuxsync.Ins.delfiles(file, groupid);
                    }
                }
            }
            catch(Exception ex)
            {
                ClassLoger.Error("DelMediaFile", ex.Message); 
            }
        }
        /// <summary>
        /// 移动磁盘中媒体文件
        /// </summary>
        /// <param name="file"></param>
        /// <param name="url"></param>
        /// <param name="list"></param>
        public Dictionary<string, int> MoveFile(string file, string url, List<FileServer> list,int isexec=0)
        {
            // url holds source addresses separated by |, and a source is picked at random for each
            // target server. Each Random is seeded with the current millisecond, so servers
            // handled within the same millisecond get the same source. If url has no non-empty
            // segment, indexing throws and every server is recorded as -1.
            string[] listsource = url.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, int> recodict = new Dictionary<string, int>();
            foreach (FileServer item in list)
            {
                try
                {
                    Random r = new Random(DateTime.Now.Millisecond);
                    int index = r.Next(listsource.Length);
                    if (DataBaseCommon.Int.dbtype == 1)
                    {
                        JsonT<int> jt = JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.GET(
                           string.Format("http://{0}:21455/disk/move?file={1}&url={2}&isexec={3}", item.ip, file, listsource[index], isexec), 5000));
                        // Only a reply with code 1 records a result; any other code leaves the
                        // server out of the dictionary.
                        if (jt.code == 1)
                        {
                            recodict[item.ip] = jt.result;
                        }
                    }
                    else
                    {
                        string fromip = listsource[index];
                       
                        url = url.Replace(@"\", "/");
                        file = file.Replace(@"\", "/");
                        // On the other path, the chosen source is an IP, and the file is pushed
                        // from it to this server under the same path on both sides; the reply code
                        // is stored.
                        sync_res re = linuxsync.Ins.putfiletootherserver(fromip, item.ip, file, file, 0);
                        if (re != null)
                        {
                            recodict[item.ip] = re.code;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClassLoger.Error("diskcheck.movefile", item.ip, ex);
                    recodict[item.ip] = -1;
                }
            }
            return recodict;
        }

        /// <summary>
        /// 判断文件是否存在
        /// </summary>
        /// <param name="list"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public Dictionary<string, int> Exists(string file, List<FileServer> list)
        {
            // Maps each server IP to 1 if the file is there and 0 if not, or to the agent's result
            // when dbtype is 1. A failure records -1 for that server and ends the loop, so later
            // servers are absent from the dictionary.
            Dictionary<string, int> recodict = new Dictionary<string, int>();
            foreach (FileServer ipitem in list)
            {
                try
                {
                    if (DataBaseCommon.Int.dbtype == 1)
                    {
                        JsonT<int> jt = JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.GET(string.Format("http://{0}:21455/disk/exists?file={1}", ipitem.ip, file), 2000));
                        if (jt.code == 1)
                        {
                            recodict[ipitem.ip] = jt.result;
                        }
                    }
                    else
                    {
                        file = file.Replace(@"\", "/");
                        if (linuxsync.Ins.getfileinfo(ipitem.ip, file) != null)
                        {
                            recodict[ipitem.ip] = 1;
                        }
                        else
                        {
                            recodict[ipitem.ip] = 0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClassLoger.Error("diskcheck.Exists", ipitem.ip, ex);
                    recodict[ipitem.ip] = -1;
                    break;
                }
            }
            return recodict;
        }

        /// <summary>
        /// 判断文件是否存在
        /// </summary>
        /// <param name="list"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public Boolean ExistsBool(string file, List<FileServer> list)
        {
            // True only if at least one server confirms the file and none reports it missing; the
            // first missing answer returns false at once. Replies with a code other than 1 and
            // exceptions are skipped, and an empty list gives false. For example, A present and B
            // throwing yields true.
            Boolean bo = false;
            foreach (FileServer ipitem in list)
            {
                try
                {
                    if (DataBaseCommon.Int.dbtype == 1)
                    {
                        JsonT<int> jt = JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.GET(string.Format("http://{0}:21455/disk/exists?file={1}", ipitem.ip, file), 2000));
                        if (jt.code == 1)
                        {
                            if (jt.result == 1)
                            {
                                bo = true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        file = file.Replace(@"\", "/");
                        if (linuxsync.Ins.getfileinfo(ipitem.ip, file) != null)
                        {
                            bo = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClassLoger.Error("diskcheck.Exists", ipitem.ip, ex);
                }
            }
            return bo;
        }

        public int ReadDiskState(string ip)
        {
            try
            {
                // Returns the agent's result when dbtype is 1 and code is 1, and 0 without any
                // request on the other path. Any other reply, or a failure, gives -1.
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    JsonT<int> jt = JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.GET(string.Format("http://{0}:21455/disk/readdiskstate", ip), 5000));
                    if (jt.code == 1)
                    {
                        return jt.result;
                    }
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("diskcheck.WriteMsg", ip, ex);
            }
            return -1;
        }

        public bool UnPackFile(string file, string unpack, List<FileServer> list)
        {
            // Every server is asked even after one fails. The result turns false when a server
            // answers code 1 with result 0 or throws, and stays true for an empty list or for
            // replies with other codes. The request always goes to the port 21455 agent with a
            // 15-second timeout.
            bool isruccess = true;
            foreach (FileServer item in list)
            {
                try
                {
                    JsonT<int> jt = JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.GET(
                      string.Format("http://{0}:21455/disk/unpackfile?file={1}&unpath={2}", item.ip, file, unpack), 15000));
                    if (jt.code == 1 && jt.result == 0)
                    {
                        isruccess = false;
                    }
                }
                catch (Exception ex)
                {
                    ClassLoger.Error("diskcheck.UnPackFile", item.ip, ex);
                    isruccess = false;
                }
            }
            return isruccess;
        }

        /// <summary>
        /// 下片
        /// </summary>
        /// <param name="no"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public int DownFile(string no, string ip)
        {
            // Gives the agent's result on code 1, 0 for a null reply or another code, and -1 when
            // the request throws.
            int ret = 0;
            try
            {
                JsonT<int> jt = JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.GET(string.Format("http://{0}:21453/cloud/addtask?no={1}", ip, no), 5000));
                if (jt != null && jt.code == 1)
                {
                    ret = jt.result;
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("diskcheck.downfile", ip, ex);
                ret = -1;
            }
            return ret;
        }



        /// <summary>
        /// 生成文件
        /// </summary>
        /// <param name="file"></param>
        /// <param name="list"></param>
        public Dictionary<string, int> CreateFiles(string file, List<FileServer> list)
        {
            // Per-server status. On the dbtype 1 path it is the agent's result; otherwise it is 1
            // when the file list was written, 0 when writing failed, and -1 when the reply was
            // empty or the request failed.
            Dictionary<string, int> recodict = new Dictionary<string, int>();
            foreach (FileServer ipitem in list)
            {
                try
                {
                    if (DataBaseCommon.Int.dbtype == 1)
                    {
                        JsonT<int> jt = JsonHelper.DeserializeObject<JsonT<int>>(HttpUtils.Ins.GET(string.Format("http://{0}:21455/disk/createfiles?file={1}", ipitem.ip, file), 5000));
                        if (jt.code == 1)
                        {
                            recodict[ipitem.ip] = jt.result;
                        }
                    }
                    else//尤其文件格式，本地没法进行生成，只是拿数据库中的数据存在本地文件中
                    {
                        // The reply text is stored unchanged in media_filepath<ip>.txt, replacing
                        // any earlier copy, for GetAllFiles to parse later.
                        string url = HttpUtils.Ins.GET(
                            string.Format("http://{0}:8888/sql/get_file_list",
                               ipitem.ip), 5000);
                        if (!ValidHelper.IsNull(url))
                        {
                            try
                            {
                                if (!Directory.Exists(Linuxlocalpath)) Directory.CreateDirectory(Linuxlocalpath);
                                string targetpath = Path.Combine(Linuxlocalpath, string.Format("media_filepath{0}.txt", ipitem.ip));
                                if (File.Exists(targetpath))
                                {
                                    File.Delete(targetpath);
                                }
                                StreamWriter sw = new StreamWriter(targetpath);
                                sw.WriteLine(url);
                                sw.Close();
                                sw.Dispose();
                                recodict[ipitem.ip] = 1;
                            }
                            catch (Exception ex)
                            {
                                recodict[ipitem.ip] = 0;
                                ClassLoger.Error("CloudIISServices", "Liunx.CreateFiles", ex.Message);
                            }
                        }
                        else
                        {
                            recodict[ipitem.ip] = -1;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClassLoger.Error("diskcheck.createfiles", ipitem.ip, ex);
                    recodict[ipitem.ip] = -1;
                }
            }
            return recodict;
        }


        public Dictionary<string, string> GetAllFiles(string file, string ip,int groupid)
        {
            // Maps a key to a path for one server. Returns an empty dictionary when the cached
            // list file is missing, and null when anything throws, including a download error
            // rethrown by DownMusicFile.
            Dictionary<string, string> recodict = new Dictionary<string, string>();
            try
            {
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    string musicdatastr = DownMusicFile(string.Format("http://{0}:21455/disk/getallfiles?file={1}", ip, file));
                    if (!ValidHelper.IsNull(musicdatastr))
                    {
                        // Each line is expected as key|value; lines with fewer than two fields are
                        // skipped, and a repeated key keeps its last value.
                        string[] music_line = musicdatastr.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        ClassLoger.Info("CloudIISService", "获取视频服务器文件数：" + music_line.Length);
                        foreach (string item in music_line)
                        {
                            string[] kv = item.Split('|');
                            if (kv.Length >= 2)
                            {
                                recodict[kv[0]] = kv[1];
                            }
                        }
                    }

                }
                else
                {
                    string targetpath = Path.Combine(Linuxlocalpath, string.Format("media_filepath{0}.txt", ip));
                    if (!File.Exists(targetpath))
                    {
                        return new Dictionary<string, string>();
                    }
                    string musicdatastr = string.Empty;
                    StreamReader sr = new StreamReader(targetpath);
                    musicdatastr = sr.ReadToEnd();
                    sr.Close();
                    sr.Dispose();
                    if (!ValidHelper.IsNull(musicdatastr))
                    {
                        // The cached reply is treated as a flat list: brackets and newlines are
                        // removed, quotes become spaces, and commas separate the entries.
                        foreach (string item in musicdatastr.Replace("[", "").Replace("]", "").Replace("\n", "").Replace('"', ' ').Split(new char[] { ',' }))
                        {
                            string path = item.Trim();
                            string ex = Path.GetExtension(path);
                            string filename = Path.GetFileName(path);
                            if (!ValidHelper.IsNull(filename))
                            {
                                // The key is the file name without its extension, and the first
                                // entry for a key wins; the stored value is the untrimmed entry.
                                // For example, the entry "/v/a.mp4" gives path /v/a.mp4 and key a.
                                string key = string.IsNullOrEmpty(ex) ? filename : filename.Replace(ex, "");
                                if (!recodict.Keys.Contains(key))
                                {
                                    recodict[key] = item;
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ClassLoger.Error("diskcheck.getallfiles", ip, ex);
                recodict = null;
            }
            return recodict;
        }


        private static string DownMusicFile(string url)
        {
            string UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1;ThunderStone; 90last)  AppleWebKit/537.36 (KHTML, like Gecko) Chrome/37.0.2062.120 Safari/537.36";
            string sResult = string.Empty;

            try
            {
                // Reads the whole response into memory in 204800-byte chunks and decodes it as
                // UTF-8, dropping a leading UTF-8 byte order mark (EF BB BF) if there is one.
                // Replies of three bytes or fewer are decoded as they are. Exceptions are rethrown
                // to the caller.
                HttpWebRequest httpWReq = (HttpWebRequest)WebRequest.Create(new Uri(url));
                httpWReq.Method = "GET";
                httpWReq.UserAgent = UserAgent;
                HttpWebResponse httpWResp = (HttpWebResponse)httpWReq.GetResponse();
                long totalDownloadedByte = 0;
                using (MemoryStream ms = new MemoryStream())
                {
                    System.IO.Stream smWrite = httpWResp.GetResponseStream();
                    byte[] by = new byte[204800];
                    int osize = smWrite.Read(by, 0, (int)by.Length);

                    while (osize > 0)
                    {
                        ms.Write(by, 0, osize);
                        totalDownloadedByte = osize + totalDownloadedByte;
                        osize = smWrite.Read(by, 0, (int)by.Length);
                    }
                    byte[] buffer = ms.ToArray();
                    if (buffer.Length <= 3)
                    {
                        sResult = Encoding.UTF8.GetString(buffer);
                    }
                    else
                    {
                        byte[] bom = new byte[3];
                        bom[0] = 0xEF; bom[1] = 0xBB; bom[2] = 0xBF;
                        if (buffer[0] == bom[0]
                            && buffer[1] == bom[1]
                            && buffer[2] == bom[2])
                        {
                            sResult = new UTF8Encoding(false).GetString(buffer, 3, buffer.Length - 3);
                        }
                        else
                        {
                            sResult = Encoding.UTF8.GetString(buffer);
                        }
                    }
                    smWrite.Close();
                    smWrite.Dispose();
                    ms.Close();
                    ms.Dispose();
                }
                return sResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
