/*
 * Keeps one static client settings object and builds it from three sources: an XML file written by
 * serializer, a fixed ini file that supplies the main server address and credentials, and, when
 * that address is set, a settings record read through SettingAccess. ReadSetting merges these in
 * that order and then overrides a few values from DownLoadManage. SaveSetting can push the object
 * to the database first, then rewrites the XML file and sends a TCP update notice. ServiceRead
 * loads only the XML file.
 */
using System;
using Cloud.ShowModels;
using System.IO;
using System.Xml.Serialization;
using Cloud.DataAccess;
using Cloud.ViewModes.IISService;
using Cloud.FileTransmit;
using Cloud.Foundations;
using Common.com;
using Cloud.FileTransmit.DownManage;

namespace Cloud.ViewModes
{
    public class ClientSettingHelper
    {
       
        private static bool isSave = false;
        private static SettingAccess setAccess = new SettingAccess();
        private static ShowCloudSettingInfo _setting;

        /// <summary>
        /// Path of the local settings file; despite the extension, its content is the XML written
        /// by serializer.
        /// </summary>
        private static string str = Cloud.Foundations.MemoryUser.FilePath + @"\setting.db"; 

        public static void ReadSetting( int type = 0)
        {

             // These defaults stay when the file is missing or cannot be deserialized. Assigning
             // Setting also sets _setting, so _setting is non-null for the rest of this method.
             Setting = new ShowCloudSettingInfo() {STBName="", PageSize = 10, DeleteTimeOut = 10,  ExitApp = true, MaxJob = 5, IsAutoStart = true, Datasyntime = 12, StartTime = 8, EndTime = 12};
           
             if (File.Exists(str))
             {
                                
                 try
                 {                  
                     using (FileStream fs = File.Open(str, FileMode.Open,FileAccess.ReadWrite,FileShare.ReadWrite))
                     {
                         Setting = (ShowCloudSettingInfo)serializer.Deserialize(fs);
                         // MaxJob is forced to 5 whatever the file held.
                         Setting.MaxJob = 5;
                     }                    
                    // The ini values are read after the file and overwrite any server address or
                    // credentials stored in it; the catch path also calls Read, so they are loaded
                    // even when deserialization fails.
                    Read();
                 }
                 catch
                 {
                     Read();
                 }
             }
             else
             {
                    Read();
             }

             // The database merge runs only when the ini gave a server address; otherwise the path
             // and time fields keep their file or default values.
             if (!string.IsNullOrEmpty(Setting.DataServerIp))
             {
                 try
                 {
                     //源ip
                     ShowCloudSettingInfo oldSetting = null;
                     if (setAccess.TableExists())
                     {
                         oldSetting = setAccess.Karaok_GetOldSetting();

                     }
                     else
                     {
                         oldSetting = setAccess.Karaok_GetSetting();
                     }

                     if (oldSetting!=null )
                     {
                         // Only the fields listed here are taken from the database record;
                         // everything else keeps its file or default value.
                         _setting.MainPath = oldSetting.MainPath;
                         _setting.FromPath = oldSetting.FromPath;
                         _setting.ServerModel = oldSetting.ServerModel;
                         _setting.DownLoadPath = oldSetting.DownLoadPath;
                        
                         _setting.StartTime = oldSetting.StartTime;
                         _setting.EndTime = oldSetting.EndTime;
                         _setting.HostIp = oldSetting.HostIp;
                         _setting.ServerType = oldSetting.ServerType;
                         _setting.IsNormal = oldSetting.IsNormal;
                         _setting.DepotType = oldSetting.DepotType;
                         _setting.Version = oldSetting.Version;
                         _setting.IsMemoryUser = oldSetting.IsMemoryUser;
                         _setting.DownSpeed = oldSetting.DownSpeed;
                         _setting.IsAutoPath = oldSetting.IsAutoPath;

                         _setting.STBID = oldSetting.STBID;
                         _setting.STBName = oldSetting.STBName;
                         _setting.IsAlwayDown = oldSetting.IsAlwayDown;


                         _setting.DownBTime = oldSetting.DownBTime;
                         _setting.DownETime = oldSetting.DownETime;

                         _setting.MoviePath = oldSetting.MoviePath;
                     
                     }
                     else
                     {
                         // Without a record, the paths and host are cleared and the download
                         // window is set to 0 and 20.
                         _setting.DownLoadPath = "";
                         _setting.MainPath = "";
                         _setting.FromPath = "";
                         _setting.HostIp = "";
                         _setting.DownBTime = 0;
                         _setting.DownETime = 20;
                     }
                     
                                     

                 }
                 catch 
                 {                   
                     // On a database error only the paths and host are cleared; the time fields
                     // keep what the file gave them.
                     _setting.DownLoadPath = "";
                     _setting.MainPath = "";
                     _setting.FromPath = "";
                     _setting.HostIp = "";
                 }
             }
             // Any type other than 0 keeps the DownSpeed from the file or database; IsAutoStart
             // and PageSize are overwritten in every case.
             if (type == 0)
             {
                 Setting.DownSpeed = DownLoadManage.Instance.SetDownloadRate;
             }
             Setting.IsAutoStart = DownLoadManage.Instance.IsAutoStart;
             
             Setting.PageSize = 10;

        }

        public static void SettingMaxJob()
        {
            SettingAccess settingAccess = new SettingAccess();
            p2pDownControlModel p2pDown = settingAccess.Getp2pDownControl();
            // A DownNumber of 0 falls back to 10 jobs; any other value is applied as is.
            if (p2pDown.DownNumber == 0)
            {
                DownLoadManage.Instance.MaxJobs = 10;
            }
            else
            {
                DownLoadManage.Instance.MaxJobs = p2pDown.DownNumber;
            }
        }
        /// <summary>
        /// Reads from a fixed ini path; a missing key gives an empty string.
        /// </summary>
        private static void Read()
        {
            // 得到主服务器地址
            IniFile ini = new IniFile("C:\\thunder\\thunder.ini");
             Setting.DataServerIp = ini.ReadString("MainServer", "DataBaseServerIp", "");
            Setting.UserId = ini.ReadString("MainServer", "UserName", "");
            Setting.Password = ini.ReadString("MainServer", "Password", "");
        }

        public static void SaveSetting(bool savetoserver)
        {
            // The database update and the updateappsetting call come before the local file is
            // written, so if either throws, the error is logged and rethrown and the file is left
            // unchanged.
            if (savetoserver)
            {
                try
                {
                    //修改
                    new SettingAccess().Karaok_EditSetting(Setting);//发送给数据库
                    LoginAPI.Ins.updateappsetting();
                }
                catch (Exception ex)
                {
                    Common.com.ClassLoger.Error(ComLoggerName.CloudClient, "ClientSettingHelper.SaveSet()+"+ex.Message);
                    throw ex;
                }                
            }
            try
            {
                // FileMode.Create truncates an existing file before the new XML is written.
                using (FileStream fs = File.Open(str, FileMode.Create,FileAccess .ReadWrite,FileShare.ReadWrite))
                {
                    if (Setting != null)
                    {
                        Setting.PageSize = 10;
                        serializer.Serialize(fs, Setting);
                    }
                }
                // The TCP notice goes out only after the file has been written.
                LoginAPI.Ins.SendTCP("UpdateCloudSetting");

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Unlike ReadSetting, this applies no ini values, no database merge and no DownLoadManage
        /// overrides. A missing or unreadable file sets Setting to null.
        /// </summary>
        public static void ServiceRead()
        {
                 if (File.Exists(str))
            {
                
                try
                {                  
                    using (FileStream fs = File.Open(str, FileMode.Open,FileAccess.ReadWrite,FileShare.ReadWrite))
                    {
                        Setting = (ShowCloudSettingInfo)serializer.Deserialize(fs);
                    }                    
               
                }
                catch
                {
                    Setting = null;
                }
            }
                 else
                 {
                     Setting = null;
                 }
        }


        #region 属性
        
        public static ShowCloudSettingInfo Setting {
            get
            {
               
                // When nothing is held, a new default instance is returned on each read and is not
                // stored, so assignments to its properties are not kept.
                if (_setting != null)
                {
                    return _setting;
                }
                else
                {
                    return new ShowCloudSettingInfo();
                }
            }
            set
            {
                _setting = value;
            } 
        }

        #endregion

        private static System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(ShowCloudSettingInfo));
    }
}
