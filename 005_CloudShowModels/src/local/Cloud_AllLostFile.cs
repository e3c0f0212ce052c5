/*
 * Describes one media file by id, number, server group, file name, time added and state, with no
 * behaviour of its own.
 */
using System;

namespace Cloud.ShowModels.local
{
    /// <summary>
    /// 手动下载所需
    /// </summary>
    public class Cloud_AllLostFile
    {
        public int MediaFile_Id { get; set; }
        public string MediaFile_No { get; set; }
        public int MediaFile_ServerGroupId { get; set; }
        public string MediaFile_FileName { get; set; }
        public DateTime MediaFile_AddTime { get; set; }
        public int MediaFile_State { get; set; }
    }
}
