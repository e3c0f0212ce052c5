/*
 * Serializable store settings: id, name, scene type, logos, update time and mode, app type,
 * project version and several permission switches. Private fields back the older properties and
 * auto-properties the newer ones. Binary serialization stores both kinds as fields, so renaming
 * either changes the stored shape.
 */
using System;

namespace Cloud.ShowModels.local
{
    [Serializable]
    public class StoreInfo
    {
        private int _storeID;
        private string _storeName;
        private int _moduleType;
        /// <summary>
        /// The permission switches are int, not bool, so any value is stored as given. The
        /// summaries do not state which numbers mean allow.
        /// </summary>
        private int _storeIsWorkingUpdate;
        private int _isAllowDelSong;
        private int _isAllowAirRecord;
        private int _isAllowTimingDownData;

        /// <summary>
        /// 应用场景(1:KTV; 2:酒店; 3:KTV+自媒体)
        /// </summary>
        public int ModuleType
        {
            // ModuleType takes the codes listed above, but nothing here rejects other numbers.
            get { return _moduleType; }
            set { _moduleType = value; }
        }

        /// <summary>
        /// 门店编号.
        /// </summary>	
        public int StoreID
        {
            get { return _storeID; }
            set { _storeID = value; }
        }

        /// <summary>
        /// 门店名称.
        /// </summary>	
        public string StoreName
        {
            get { return _storeName; }
            set { _storeName = value; }
        }

        /// <summary>
        /// 机顶盒logo
        /// </summary>
        public string StoreSTBLogo { get; set; }

        /// <summary>
        /// 屏幕logo
        /// </summary>
        public string StoreTVLogo { get; set; }

        /// <summary>
        /// 门店升级时间
        /// </summary>
        public string StoreUpdateTime { get; set; }

        /// <summary>
        /// KTV升级方式 0 全量 1 增量
        /// </summary>
        public int StoreUpdateMode { get; set; }

        /// <summary>
        /// KTV应用类型
        /// </summary>
        public int StoreAppType { get; set; }

        /// <summary>
        /// StoreSpeID is a plain int that defaults to 0, like the other numeric settings.
        /// </summary>
        public int StoreSpeID { get; set; }

        /// <summary>
        /// 工程版本
        /// </summary>
        public int ProjectVer { get; set; }

        /// <summary>
        /// 10点半后第一次版本检查，是否自动执行升级包.
        /// </summary>	
        public int StoreIsWorkingUpdate
        {
            get { return _storeIsWorkingUpdate; }
            set { _storeIsWorkingUpdate = value; }
        }

        /// <summary>
        /// 是否允许删除我点过的歌曲
        /// </summary>
        public int IsAllowDelSong
        {
            get { return _isAllowDelSong; }
            set { _isAllowDelSong = value; }
        }

        /// <summary>
        /// 是否允许点歌机播放电台音乐
        /// </summary>
        public int IsAllowAirRecord
        {
            get { return _isAllowAirRecord; }
            set { _isAllowAirRecord = value; }
        }

        /// <summary>
        /// 是否允许自动定时下载
        /// </summary>
        public int IsAllowTimingDownData
        {
            get { return _isAllowTimingDownData; }
            set { _isAllowTimingDownData = value; }
        }
    }
}
