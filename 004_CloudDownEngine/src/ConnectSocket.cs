/*
 * Turns one received byte buffer into a text command and passes it, trimmed, to a handler chosen
 * by its first word. The handlers live on the shared SocketDealClass.Ins instance, and each gets
 * the full text and the client it came from. Command extracts the first word and DealWith decodes,
 * trims and dispatches. Words that match no case are dropped without any reply.
 */
using System;
using System.Linq;
using System.Text;

using Common.com;
using Cloud.ShowModels;
namespace Cloud.DownEngine
{
    public class ConnectSocket
    {

        #region 建立连接
        private const string STARTSYNCHRONIZATIONCMD = "StartSynchronization ";
        /// <summary>
        /// Returns the leading word of a command line. Null or empty input gives "", and text with
        /// no inner space comes back whole after trimming; for example " CloudLogin user:a " gives
        /// "CloudLogin".
        /// </summary>
        public string Command(String strCommand)
        {
            if (string.IsNullOrEmpty(strCommand))
            {
                return "";
            }
            strCommand = strCommand.Trim();
            int iPosition = strCommand.IndexOf(" ");
            // After Trim the text cannot start with a space, so this branch only covers the case
            // where there is no space at all, and the whole text is then the command.
            if (iPosition <= 0)
            {
                return strCommand;
            }
            return strCommand.Substring(0, iPosition).Trim();
        }
        public void DealWith(byte[] bytes, SocketClient socketClient) //处理接收到数据
        {
            // Each call decodes exactly the bytes passed in, using the machine's default code
            // page. No text is kept between calls.
            string resultContext = System.Text.Encoding.Default.GetString(bytes);
            // Only CR, LF and tab are trimmed here; leading and trailing spaces are removed later
            // by Command.
            resultContext = resultContext.Trim(new char[] { '\r', '\n', '\t' });
            string cmd = this.Command(resultContext);
            // The test uses Contains on the whole text, so any message that mentions this word is
            // logged, not only that command.
            if (resultContext.Contains("GetCloudServerState"))
            {
                ClassLoger.DEBUG("CloudEngine", "ConnectSocket:DealWith_cmd", resultContext);
            }
            // Matching is exact and case-sensitive, so "cloudlogin" falls through to default and
            // is ignored.
            switch (cmd)
            {
                case "StartSynchronization":
                    SocketDealClass.Ins.ResetRecoveryWork(resultContext, socketClient);
                    break;
                case "SENDMESSAGE":
                    SocketDealClass.Ins.SenMsgInfo(resultContext, socketClient);
                    break;
                case "SendMediaDownLoad":
                    SocketDealClass.Ins.AddMusicDownLoad(resultContext, socketClient);
                    break;
                case "GetMediaDownLoadInfo":
                    SocketDealClass.Ins.GetMusicStatus(resultContext, socketClient);
                    break;

                case "GetCloudServerState":
                    SocketDealClass.Ins.GetCloudServerState(resultContext, socketClient);
                    break;
                case "UpdateCloudSetting":
                    SocketDealClass.Ins.UpdateCloudSetting(resultContext, socketClient);
                    break;
                case "DEBUG":
                    SocketDealClass.Ins.DEBUG(resultContext, socketClient);
                    break;
                case "CloudDownMusic":
                    SocketDealClass.Ins.CloudDownMusic(resultContext, socketClient);
                    break;
                case "CloudMusicState":
                    SocketDealClass.Ins.CloudMusicState(resultContext, socketClient);
                    break;
                case "SENDWARNINGSMS":
                    SocketDealClass.Ins.SendWaringMsg(resultContext, socketClient);
                    break;
                case "CloudLogin":
                    SocketDealClass.Ins.CloudLogin(resultContext, socketClient);
                    break;
                case "EngineSpeed":
                    // The arguments of this command are not read; the speed call always receives
                    // 0.
                    Cloud.DownEngine.DownManage.EmuleDown.Instance.DownSingleSpeedManage(0);
                    break;
                default:
                    break;
            }
        }

        #endregion 建立连接
    }
}
