/*
 * Makes sure a media file reaches a set of file servers, then waits until every server reports it
 * present. MoveMedia asks DiskCheckViewModel to move the file and reads a status code for each
 * server. When a move is under way or finished, it calls IsRecovery, which polls
 * DiskCheckViewModel.Exists. The whole move-and-wait cycle runs at most three times, and it stops
 * early once iswork is false.
 */
using System.Collections.Generic;
using Cloud.ShowModels.local;
using Common.com;
using Cloud.DataAccess.local;
namespace Cloud.ViewModes.IISService
{
    public class MoveViewModel
    {
        private static MoveViewModel _ins;
        public static MoveViewModel Ins
        {
            get
            {
                if (_ins == null) _ins = new MoveViewModel();
                return MoveViewModel._ins;
            }
        }

        private MoveViewModel() { }

        public int MoveMedia(string has_url, List<FileServer> list, string mediafile, bool iswork = true)
        {
            ClassLoger.DEBUG("IISServices", "AlwayDown.MoveMedia():将缺失歌曲移动");

            // isRecovery ends as 1 when every server confirmed the file and 0 otherwise. The value
            // -1 exists only between the status scan and the wait below.
            int VaildopTimes = 0, isRecovery = 0;
            //0表示不能修复，1表示能够修复，-1执行修复，修复次数大于3的时候跳出
            do
            {
                //只有工作的时候才进行刚休复

                if (!iswork) return 0;
                Dictionary<string, int> d_con = DiskCheckViewModel.Ins.MoveFile(mediafile, has_url, list);
                isRecovery = 0;
                VaildopTimes++;
                // Each entry overwrites isRecovery. Statuses 0, -1 and 3 set it to 0, and statuses
                // 1 and 2 set it to -1, so the entry enumerated last decides. An empty result
                // leaves 0 and leads to another pass.
                foreach (KeyValuePair<string, int> pt in d_con)
                {
                    //文件移动没有开，默认的时候为0
                    if (pt.Value == 0 || pt.Value == -1)
                    {
                        isRecovery = 0;
                        ClassLoger.DEBUG("CloudIISService", string.Format("正在恢复,服务器{0} 可能没有启动或CloudUpdateSong服务没启动", pt.Key));
                    }//文件移动中
                    if (pt.Value == 2)
                    {
                        isRecovery = -1;
                        ClassLoger.DEBUG("IISServices", "AlwayDown.MoveMedia():文件移动中，文件路径：" + has_url);
                    }//文件移动成功
                    if (pt.Value == 1)
                    {
                        isRecovery = -1;
                        ClassLoger.DEBUG("IISServices", "AlwayDown.MoveMedia():移动完成，文件路径：" + has_url);
                    }
                    if (pt.Value == 3)
                    {
                        isRecovery =0;
                        ClassLoger.DEBUG("CloudIISService", string.Format("正在恢复,服务器{0} 对应的磁盘不存在或剩余空间不足", pt.Key));
                    
                    }
                }
                if (isRecovery == -1)
                {
                    // The wait here uses type 1 and up to 180 tries, and it turns -1 into 1 or 0.
                    // As a result, the method only ever returns 0 or 1.
                    isRecovery = IsRecovery(mediafile, list, 180, iswork, 1) == true ? 1 : 0;
                }
            }
            while (isRecovery != 1 && VaildopTimes < 3);


            return isRecovery;
        }

        /// <summary>
        /// 判断是否能够文件拷贝
        /// </summary>
        ///<param name="path"> 检测相对于服务器的的路径 兼容主从</param>
        /// <param name="list">需要检查的服务器列表</param>
        /// <returns></returns>
        public static bool IsRecovery(string path, List<FileServer> list, int maxtrytimes = 180, bool iswork = true,int type=0)
        {
            bool isrecovery = false;
            int times = 1;
            while (times <= maxtrytimes)
            {

                // In both branches, a false iswork ends the wait at once with false.
                if ( type == 1)
                {
                    if (iswork) { }
                    else break;
                }
                else
                {
                    if (!iswork) break;
                }
                System.Threading.Thread.Sleep(1 * 1000);
                times++;
                // Each pass sleeps one second and then bumps times, so the first check comes after
                // four sleeps (times 5). A failed check adds an extra 1, which makes the next
                // check come four sleeps later (times 10) rather than five.
                if (times % 5 == 0)
                {
                    bool Key_Bool = true;
                    Dictionary<string, int> d_exit = DiskCheckViewModel.Ins.Exists(path, list);
                    foreach (KeyValuePair<string, int> kv in d_exit)
                    {
                        // Every server must report a value of 1 or more; an empty result from
                        // Exists counts as success.
                        if (kv.Value < 1) Key_Bool = false;
                    }
                    if (!Key_Bool) times++;
                    isrecovery = Key_Bool;
                    if (Key_Bool) break;
                }
            }
            return isrecovery;
        }
    }
}
