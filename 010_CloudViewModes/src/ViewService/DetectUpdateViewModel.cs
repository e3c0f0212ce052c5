/*
 * Checks for a newer client build, downloads its package and starts it. On the first successful
 * call it also registers a song-setup URL built from the app's own folder with the local store. It
 * then reads the version of CloudClient.exe and asks the update service for a newer build. It
 * keeps a matching package already in the cloudUpdate folder or downloads a fresh one, registers a
 * song URL for a sibling folder named after the new version, and launches the package. Any
 * exception ends the check silently.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using Common.com;
using Cloud.DataAccess;
using Cloud.ShowModels;

namespace Cloud.ViewModes.ViewService
{
    public class DetectUpdateViewModel
    {
        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        private static DetectUpdateViewModel _instance;
        public static DetectUpdateViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DetectUpdateViewModel();
                }
                return _instance;
            }
        }


        AppUpdateAccess _appupdate = new AppUpdateAccess();
        LocalAccess _local = new LocalAccess();
        /// <summary>
        /// Set only after the song-setup registration returns, so if that call throws, the
        /// registration is tried again on the next call.
        /// </summary>
        bool isupdate = false;

        /// <summary>
        /// 检测更新
        /// </summary>
        public void StartDetect()
        {
            try
            {
                if (!isupdate)
                {
                    string filepath = string.Format("http://{0}:{1}/{2}/SongSetup.exe", ClientSettingHelper.Setting.HostIp,(21456).ToString(), AppDomain.CurrentDomain.BaseDirectory.Replace(":", "").Replace(@"\", @"/").TrimEnd( '/'));
                    _local.Karaok_UpdateSongVersion(filepath);
                    isupdate = true;
                }
                string version = FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudClient.exe")).FileVersion;

                // A null result ends the check with nothing done.
                AppVersion av = _appupdate.GetVersion(version);
                if (av != null)
                {
                    string url = av.packurl;
                    string newVersion = av.version;
                    // The file name is the text after the last '/'. If the URL has no '/', the
                    // whole URL is used.
                    string filename = url.Substring(url.LastIndexOf("/") + 1);
                    string upPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloudUpdate");
                    if (!Directory.Exists(upPath))
                    {
                        Directory.CreateDirectory(upPath);
                    }
                    upPath = upPath + "\\" + filename;
                    
                    Version haveDownVersion = null;
                    if (File.Exists(upPath))
                    {
                        // A cached file whose FileVersion is missing or unparsable is deleted and
                        // treated as absent.
                        if (!Version.TryParse(FileVersionInfo.GetVersionInfo(upPath).FileVersion, out haveDownVersion))
                        {
                            haveDownVersion = null;
                            File.Delete(upPath);
                        }
                    }

                    // A malformed or null version string throws here, and the outer catch ends the
                    // check.
                    Version curVersion = new Version(version);
                    Version avVersion = new Version(newVersion);

                    // Only a strictly newer version goes on. An equal or older one does nothing.
                    if (avVersion.CompareTo(curVersion) > 0)
                    {
                        bool isdown = true;
                        if (haveDownVersion != null )
                        {
                            // A cached package for another version is replaced. One for exactly
                            // this version is reused without downloading.
                            if (avVersion.CompareTo(haveDownVersion) != 0)
                            {
                                File.Delete(upPath);
                            }
                            else
                            {
                                isdown = false;
                            }
                        }
                        if (isdown)
                        {
                            // At most four download attempts, stopping at the first success.
                            for (int i = 0; i < 4; i++)
                            {
                                if (HttpUtils.Ins.DownFile(url, upPath, false))
                                {
                                    break;
                                }
                            }
                            // With no file after the attempts, nothing is registered or launched.
                            if (!File.Exists(upPath))
                            {
                                return;
                            }
                        }

                        #region 新版本歌曲
                        // The trailing backslash is trimmed so GetParent returns the real parent.
                        // For example, C:\App\ gives C:\, so downpath is C:\2.0.0.0.
                        string downpath = Path.Combine(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\')).FullName,newVersion);
                        string songdownurl = string.Format("http://{0}:{1}/{2}/SongSetup.exe", ClientSettingHelper.Setting.HostIp, (21456).ToString(), downpath.Replace(":", "").Replace(@"\", @"/").TrimEnd('/'));
                        _local.Karaok_AddSongVersion(songdownurl, av.clientver);
                        #endregion

                        // Passes "new_auto" when the update is marked automatic, otherwise an
                        // empty argument.
                        Process.Start(upPath, av.isauto ? "new_auto" : "");
                    }
                }
            }
            catch
            {
            }

        }




    }
}
