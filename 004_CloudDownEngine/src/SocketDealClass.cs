using System.Net;
using Cloud.DownEngine.DownManage;
using Cloud.DownEngine.op;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Cloud.ShowModels.local;
using Cloud.ViewModes.IISService;
using Common.com;

namespace Cloud.DownEngine
{
    /// <summary>
    /// TCP 21454 各命令的处理. 命令行为 "命令 键:值 键:值 ...", 值按位置取 (PublicFunc.GetStrValue),
    /// 最后一个值可带空格. 查询的命令回 int32 个数 + 结构体, 出错回 tagErrorCodes.
    /// </summary>
    public class SocketDealClass
    {
        private static SocketDealClass _ins;
        public static SocketDealClass Ins
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new SocketDealClass();
                }
                return _ins;
            }
        }

        private PublicFunc _func = new PublicFunc();

        private object[] Values(string cmdLine, int count)
        {
            object[] values = new object[count];
            _func.GetStrValue(cmdLine, values);
            return values;
        }

        /// <summary>StartSynchronization: 歌曲磁盘修复 (CloudIISService)</summary>
        public void ResetRecoveryWork(string cmdLine, SocketClient c)
        {
            JsonT<int> ret = LoginAPI.Ins.recoverymedia();
            if (ret == null || ret.code != 1)
            {
                PublicFunc.SendErrorCodes(c, "歌曲修复服务不可用");
            }
        }

        /// <summary>SENDMESSAGE msgid:N data:内容</summary>
        public void SenMsgInfo(string cmdLine, SocketClient c)
        {
            object[] v = Values(cmdLine, 2);
            LoginAPI.Ins.sendmsg(ValidHelper.ToStr(v[0]), ValidHelper.ToStr(v[1]));
        }

        /// <summary>SendMediaDownLoad musicno:N type:T uniqueno:U, 点歌的房间为连接的对端</summary>
        public void AddMusicDownLoad(string cmdLine, SocketClient c)
        {
            object[] v = Values(cmdLine, 3);
            int no = ValidHelper.TryToInt(v[0], -1);
            if (no <= 0)
            {
                PublicFunc.SendErrorCodes(c, "歌曲编号错误");
                return;
            }
            string clientip = ((IPEndPoint)c.Sock.RemoteEndPoint).Address.ToString();
            AlwayDown.Ins.AddMusicDownInfo(no, ValidHelper.TryToInt(v[1], 0), ValidHelper.ToStr(v[2]), clientip);
        }

        /// <summary>GetMediaDownLoadInfo musicno:N → int32 1 + MediaDownLoadSockt</summary>
        public void GetMusicStatus(string cmdLine, SocketClient c)
        {
            object[] v = Values(cmdLine, 1);
            MediaDownStatus status = AlwayDown.Ins.GetMusicStatus(ValidHelper.TryToInt(v[0], -1));
            MediaDownLoadSockt info = new MediaDownLoadSockt
            {
                nDownLoadState = (uint)status.status,
                nDownLoadPercent = (uint)status.percent,
                szMediaPath = status.mediafile ?? "",
                nGroupID = (uint)status.groupid,
                nSongID = (uint)status.nsongid
            };
            c.Sock.Send(PublicFunc.IntToIntPtr(1));
            c.Sock.Send(PublicFunc.StructToBytes(info));
        }

        /// <summary>GetCloudServerState → int32 (1 实时下载可用, 0 不可用)</summary>
        public void GetCloudServerState(string cmdLine, SocketClient c)
        {
            c.Sock.Send(PublicFunc.IntToIntPtr(SettingCheck.Ins.DownStatus()));
        }

        /// <summary>UpdateCloudSetting: 客户端保存设置后重读</summary>
        public void UpdateCloudSetting(string cmdLine, SocketClient c)
        {
            SettingCheck.Ins.ReadSetting(true);
        }

        /// <summary>DEBUG debug:N (CloudDebug): 日志级别</summary>
        public void DEBUG(string cmdLine, SocketClient c)
        {
            ClassLoger.LogLevel = ValidHelper.TryToInt(Values(cmdLine, 1)[0], 0);
        }

        /// <summary>CloudDownMusic no:N filetype:F movietype:M clientbury:B: 客户端要求的下载 (下载到云端)</summary>
        public void CloudDownMusic(string cmdLine, SocketClient c)
        {
            object[] v = Values(cmdLine, 4);
            DownHelper.Instance.CloudDownStart(ValidHelper.ToStr(v[0]), ValidHelper.TryToInt(v[1], 0), ValidHelper.TryToInt(v[2], 0), ValidHelper.TryToInt(v[3], 0));
        }

        /// <summary>CloudMusicState no:N: 把歌曲的下载状态记入日志</summary>
        public void CloudMusicState(string cmdLine, SocketClient c)
        {
            DownHelper.Instance.GetMusicState(ValidHelper.ToStr(Values(cmdLine, 1)[0]));
        }

        /// <summary>SENDWARNINGSMS msgid:N content:… ip:… (报警短信, 经 CloudIISService 发出)</summary>
        public void SendWaringMsg(string cmdLine, SocketClient c)
        {
            ktv_warningsms model = new ktv_warningsms();
            _func.GetWaringMsg(cmdLine, model);
            LoginAPI.Ins.sendmsgnew(JsonHelper.SerializeObject(model));
        }

        /// <summary>CloudLogin Type:N: 1 客户端登录, 其他为退出</summary>
        public void CloudLogin(string cmdLine, SocketClient c)
        {
            CloudDown.Ins.ClientLogin(ValidHelper.TryToInt(Values(cmdLine, 1)[0], 0));
        }
    }
}
