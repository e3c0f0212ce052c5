/*
 * Turns shared download state into display strings: the number of entries in the download
 * manager's list, and the total rate from the music download state view model, each formatted with
 * ToString.
 */
using System;
using System.Windows.Markup;

using Cloud.ViewModes.Client;
using Cloud.FileTransmit.DownManage;

/// <summary>
/// 個人用戶區域
/// </summary>
namespace Cloud.ViewModes
{
    /// <summary>
    /// 用戶下載區域
    /// </summary>
    public class UserDownLoadLog
    {
        /// <summary>
        /// 下载数量
        /// </summary>
        public static string DownLoadCount(Object count)
        {
            return DownLoadManage.Instance.DownList.Count.ToString();
        }

        public static string DownLoadSpeed(Object count)
        {
            return MusicDownStateViewModel.Instance.DownLoadTotalRate.ToString();
        }
    }
}
