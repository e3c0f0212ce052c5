/*
 * Chooses a disk on which a file of a given size fits on every file server in a list, using
 * free-space figures from DiskCheckViewModel.Ins.GetFileServerDisk. Candidate disk names come from
 * the first server in the list, and each candidate is then checked against every server. Space
 * given out for a group id is kept in _usedict across calls, so later files of the same group
 * count it as taken until clearcache empties it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.ShowModels.local;
using Cloud.DataAccess;

namespace Cloud.ViewModes.IISService
{
    /// <summary>
    /// 返回磁盘可用的盘符
    /// </summary>
    public class DiskCheck
    {
        /// <summary>
        /// 记录该次文件中的磁盘总共增加的空间
        /// </summary>
        Dictionary<int, Dictionary<string, long>> _usedict;
        public DiskCheck()
        {
            _usedict = new Dictionary<int, Dictionary<string, long>>();
        }

        /// <summary>
        /// Returns the chosen disk name, or an empty string when the list is empty or no candidate
        /// fits. Candidates are tried in the enumeration order of the first server's dictionary.
        /// Without isreplace, the first fit is reserved and returned. With isreplace, nothing is
        /// reserved and the loop keeps going, so the last fitting disk wins.
        /// </summary>
        public string CheckCanDown(long filesize, int gid, bool isreplace, string curdisk, List<FileServer> list)
        {
            if (list == null || list.Count <= 0)
            {
                return "";
            }
            Dictionary<string, long> db = DiskCheckViewModel.Ins.GetFileServerDisk(list[0].ip, curdisk);

            string retstr = "";
            foreach (string str in db.Keys)
            {
                // Outside replace mode, and when dbtype is 1, the keys d:\ and z:\ are skipped in
                // any letter case.
                if (!isreplace && DataBaseCommon.Int.dbtype == 1 && (str.ToLower() == @"d:\" || str.ToLower() == @"z:\"))
                {
                    continue;
                }
                bool ishave = true;
                foreach (FileServer item in list)
                {

                    if (!_usedict.Keys.Contains(gid))
                    {
                        _usedict[gid] = new Dictionary<string, long>();
                    }
                    long size = 0;//之前的文件占用的大小
                    if (_usedict[gid].Keys.Contains(str))
                    {
                        size = _usedict[gid][str];
                    }
                    // A server that does not report this disk name rules it out, the same as a
                    // server with too little space.
                    Dictionary<string, long> db1 = DiskCheckViewModel.Ins.GetFileServerDisk(item.ip, str);

                    //如果当前磁盘相对于需要检测的服务器上没找到
                    if (db1.Keys.Contains(str))
                    {
                        long srcsize = db1[str];
                        if (!isreplace)
                        {
                            //留10G的原有空间
                            srcsize = srcsize - 10 * 1024 * 1024 * (long)1024;
                        }
                        // Example without isreplace: 50 GiB free minus the 10 GiB kept back leaves
                        // 40 GiB. With 30 GiB already reserved for this gid, a 15 GiB file needs
                        // 45 GiB, so this disk fails.
                        if (srcsize >= filesize + size)
                        {
                            continue;
                        }
                        else
                        {
                            ishave = false;
                            break;
                        }
                    }
                    else
                    {
                        ishave = false;
                        break;
                    }
                }
                // Only a disk that fit on every server is reserved, and only outside replace mode,
                // by adding filesize to what this gid already holds on it.
                if (ishave && !isreplace)
                {
                    if (!_usedict.Keys.Contains(gid))
                    {
                        _usedict[gid] = new Dictionary<string, long>();
                    }
                    if (_usedict[gid].Keys.Contains(str))
                    {
                        _usedict[gid][str] += filesize;
                    }
                    else
                    {
                        _usedict[gid][str] = filesize;
                    }
                    retstr = str;
                    break;
                }
                else
                {
                    if (isreplace & ishave)
                    {
                        retstr = str;
                    }
                }
            }
            return retstr;
        }

        public void clearcache()
        {
            _usedict.Clear();
        }
    }
}
