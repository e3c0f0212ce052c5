/*
 * Runs an installation self-check and can email its findings. StartCheck hands Start to
 * AnsyHelper, and Start works through the broadcast service, client settings, dongle name,
 * CloudIISService state, file-server disks and nginx in that order, each step appending lines to
 * Results through ShowMsg. CheckSetting also stores _serverIp and _cloudIp, which Send later puts
 * into the report, so they are only filled after a check has run. SendMsg builds an HTML message
 * from those fields, UserInfo, Results and the current time, attaches the day's log file when it
 * exists and sends it over SMTP. ReStart clears the inputs and the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Windows.Input;
using Common.com;
using Cloud.ShowModels.local;
using Cloud.DataAccess.local;
using Cloud.ViewModes.IISService;
using System.Net;
using System.Windows;
using System.IO;
using Cloud.ViewModes.Tools;

namespace Cloud.ViewModes.Tools
{
    public class InstallCheckViewModel : Cloud.Foundations.ViewModelBase
    {
        RelayCommand _startCmd = null;
        RelayCommand _sendCmd = null;
        RelayCommand _reStartCmd = null;
        string _userInfo = null;
        string _results = null;
        bool _isCheck = false;
        string _cloudIp;
        string _serverIp = null;
        System.Windows.Visibility _isLoading = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// Data access used by CheckDir to fetch the file-server groups.
        /// </summary>
        DownLoadAccess _dlaccess = new DownLoadAccess();

        /// <summary>
        /// Reads setting 0 through AnsyHelper with no completion handler; CheckSetting reads it
        /// again before using it.
        /// </summary>
        public InstallCheckViewModel()
        {
            AnsyHelper<object> helper = new AnsyHelper<object>();
            helper.AsynDo(new Func<object>(this.Init));
        }

        private object Init()
        {
            ClientSettingHelper.ReadSetting(0);
            return null;
        }

        public ICommand StartCmd
        {
            get
            {
                // Each get builds a new RelayCommand; the parameter is ignored.
                this._startCmd = new RelayCommand(param =>
                {
                    this.StartCheck();
                });
                return this._startCmd;
            }
        }

        public ICommand SendCmd
        {
            get
            {
                this._sendCmd = new RelayCommand(param =>
                {
                    this.SendMsg();
                });
                return this._sendCmd;
            }
        }

        public ICommand ReStartCmd
        {
            get
            {
                this._reStartCmd = new RelayCommand(param =>
                {
                    this.ReStart();
                });
                return this._reStartCmd;
            }
        }

        public string UserInfo
        {
            get { return _userInfo; }
            set { _userInfo = value; OnPropertyChanged("UserInfo"); }
        }

        public string Results
        {
            get { return _results; }
            set { _results = value; OnPropertyChanged("Results"); }
        }

        /// <summary>
        /// Must be true for Send to do anything; when false, Send returns at once without a
        /// message.
        /// </summary>
        public bool IsChecked
        {
            get { return _isCheck; }
            set { _isCheck = value; OnPropertyChanged("IsChecked"); }
        }

        public System.Windows.Visibility IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; OnPropertyChanged("IsLoading"); }
        }

        /// <summary>
        /// Shows the indicator and runs Send through AnsyHelper; the object overload of
        /// helper_Executed hides the indicator when Send returns.
        /// </summary>
        private void SendMsg()
        {
            this.IsLoading = System.Windows.Visibility.Visible;
            AnsyHelper<object> helper = new AnsyHelper<object>();
            helper.Executed += new Asynandler<object>(this.helper_Executed);
            helper.AsynDo(new Func<object>(this.Send));
        }

        private void helper_Executed(object sender, EventArgs e)
        {
            this.IsLoading = System.Windows.Visibility.Collapsed;
        }

        private object Send()
        {
            if (!IsChecked) return null;
            StringBuilder sb = new StringBuilder();
            // A missing name stops here with a prompt, before any message is built.
            if (string.IsNullOrEmpty(UserInfo))
            {
                System.Windows.MessageBox.Show("请填写姓名");
                return null;
            }

            // Fields are joined with HTML line breaks because IsBodyHtml is set below.
            sb.Append("服务器IP:");
            sb.Append(this._serverIp);
            sb.Append("<br/>");
            sb.Append("本机IP:");
            sb.Append(this._cloudIp);
            sb.Append("<br/>");
            sb.Append("代理商名称:");
            sb.Append(UserInfo);
            sb.Append("<br/>");
            sb.Append("检测结果:");
            sb.Append(Results);
            sb.Append("<br/>");
            sb.Append("时间:");
            sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage(); // 实例化
            msg.To.Add("support@vendor.example");//收件人
            msg.From = new System.Net.Mail.MailAddress("checkreport@mail.example");

            msg.Subject = "云服务客户端自动测试" + "(" + UserInfo + ")";//邮件标题
            msg.Body = sb.ToString();
            msg.IsBodyHtml = true;
            msg.BodyEncoding = System.Text.Encoding.GetEncoding("gb2312");//邮件内容编码
            // Today's log path is built without zero padding: month 3 and day 5 give a folder
            // named with the year followed by 3 and a file named 5.Log. When that file is absent
            // the mail goes without an attachment.
            string logpath = @"C:\VendorMusicLogs\" + DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + @"\" + DateTime.Now.Day.ToString() + ".Log";
            if (File.Exists(logpath))
            {
                System.Net.Mail.Attachment data = new System.Net.Mail.Attachment(logpath);
                msg.Attachments.Add(data);
            }
            System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient();
            client.Host = "smtp.sina.cn";
            client.Credentials = new NetworkCredential("checkreport@mail.example", "YOUR_SMTP_PASSWORD");//用户名,密码
            client.Port = 25;//端口
            try
            {
                client.Send(msg);////发送邮件
            }
            catch (Exception ex)
            {
                // Send failures are logged and reported to the user.
                Common.com.ClassLoger.Error("CloudClient", "检测--InstallCheckViewModel.SendMsg()" + ex.Message);
                System.Windows.MessageBox.Show("检测结果提交失败！");
                return null;
            }

            System.Windows.MessageBox.Show("检测结果提交成功！");
            return null;
        }

        /// <summary>
        /// Runs Start through AnsyHelper; the string overload of helper_Executed hides the
        /// indicator when Start returns.
        /// </summary>
        private void StartCheck()
        {
            AnsyHelper<string> helper = new AnsyHelper<string>();
            helper.Executed += new Asynandler<string>(this.helper_Executed);
            helper.AsynDo(new Func<string>(this.Start));
        }

        private void helper_Executed(string sender, EventArgs e)
        {
            this.IsLoading = System.Windows.Visibility.Collapsed;
        }

        private string Start()
        {
            this.IsLoading = System.Windows.Visibility.Visible;
            try
            {
                // BroadcastServer is started when stopped; the success line is appended only when
                // neither call throws, and an exception adds no line at all.
                Common.com.WinServiceUtils svr = new Common.com.WinServiceUtils("BroadcastServer");
                if (!svr.IsStart())
                {
                    svr.Start();
                }
                ShowMsg("BroadCastServer服务正常运行");
            }
            catch
            {
            }
            CheckSetting();
            // ValidHelper.IsNull decides between naming the dongle and reporting that none was
            // found.
            string dogName = Common.com.Utils.DogName;
            if (!Common.com.ValidHelper.IsNull(dogName))
                ShowMsg(string.Format("您目前使用的加密狗为: 【{0}】", dogName));
            else
                ShowMsg(string.Format("我们没有检测到您加密狗的信息"));
            
            try
            {
                Common.com.WinServiceUtils svr = new Common.com.WinServiceUtils("CloudIISService");
                if (!svr.IsStart())
                {
                    svr.Start();
                }
                // A cloudiiserveruse result of 1 adds the running line, 0 adds a line asking to
                // check the service, and any other value adds nothing; an exception from the
                // service start or from this call adds the failure line instead.
                int state = LoginAPI.Ins.cloudiiserveruse();
                if (state == 1)
                {
                    ShowMsg("CloudIISService服务正常运行");
                }
                if (state == 0)
                {
                    ShowMsg("请检查CloudIISService服务是否正常运行");
                }
            }
            catch
            {
                ShowMsg("CloudIISService服务运行失败！请下载完整安装包点击 server.bat 安装");
            }
            CheckDir();
            CheckNginx();
            // The empty string only fits AnsyHelper<string>; the output is read from Results.
            return "";
        }

        /// <summary>
        /// Looks for nginx.exe in the application base directory. If it is present, the method
        /// starts it when no process named nginx is running and then reports it as running;
        /// otherwise it reports an incomplete install. Exceptions leave no line.
        /// </summary>
        private void CheckNginx()
        {
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "nginx.exe");
                if (File.Exists(path))
                {
                    Process[] localByName = Process.GetProcessesByName("nginx");
                    if (localByName.Length == 0)
                    {
                        Process.Start(path);
                    }
                    this.ShowMsg("NGINX 服务运行正常");
                }
                else
                {
                    this.ShowMsg("云端服务器安装不完整，请下载完整安装包点击 server.bat 安装");
                }
            }
            catch (Exception)
            {
            }
        }

        private void CheckDir()
        {
            try
            {
                int mainstate = 0;
                // Groups come keyed by group number, with mainstate as an out value. A null or
                // empty result stops the check with one message; a negative and a zero mainstate
                // each append their own warning, and a positive value adds nothing before the
                // per-server listing.
                Dictionary<int, List<FileServer>> servers = _dlaccess.GetFileServer(out mainstate);
                if (servers == null || servers.Count <= 0)
                {
                    ShowMsg("没有检测到可用视频服务器列表，请检测主服务器是否启动或点歌系统配置是否正确");
                    return;
                }
                if (mainstate < 0)
                {
                    ShowMsg("视频服务器有多个组为主组，请重新设置主组服务器");
                }
                if (mainstate == 0)
                {
                    ShowMsg("当前视频服务器组没有主组，请重新设置主组服务器");
                }
                foreach (int groupno in servers.Keys)
                {
                    foreach (FileServer server in servers[groupno])
                    {
                        ShowMsg(string.Format("服务器[{0}]的空间剩余情况", server.ip));

                        // Free space per path for this server; a null or empty result writes one
                        // line saying the server or its service is not running instead.
                        Dictionary<string, long> checkpaths = DiskCheckViewModel.Ins.GetFileServerDisk(server.ip, "");
                        if (checkpaths == null || checkpaths.Count <= 0)
                        {
                            ShowMsg("视频服务器未启动 或 服务未启动，请检查");
                        }
                        else
                        {
                            foreach (string path in checkpaths.Keys)
                            {
                                // Paths on D: or Z:, in either letter case, are skipped; Contains
                                // matches them anywhere in the key.
                                if (path.Contains("D:\\") || path.Contains("d:\\") || path.Contains("Z:\\") || path.Contains("z:\\"))
                                { continue; }
                                double rest = 0;
                                // Bytes to GiB: 53687091200 bytes divides down to 50 and prints as
                                // 50.00GB.
                                rest = checkpaths[path] * 1.00 / 1024 / 1024 / 1024;
                                ShowMsg(string.Format("磁盘- [{0}] 可用空间为: {1}", path, rest.ToString("0.00GB")));
                            }
                        }
                    }

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Re-reads setting 0 and lists its fields; MainPath appears only in manual path mode, and
        /// FromPath only when ServerModel also equals the string compared below.
        /// </summary>
        private void CheckSetting()
        {
            ClientSettingHelper.ReadSetting(0);
            ShowMsg(string.Format("云端服务器下载路径：{0}", ClientSettingHelper.Setting.DownLoadPath));
            ShowMsg(string.Format("视频服务器加歌时间段：{0} - {1}", ClientSettingHelper.Setting.StartTime, ClientSettingHelper.Setting.EndTime));
            ShowMsg(string.Format("视频服务器类型：{0}", ClientSettingHelper.Setting.ServerType));
            ShowMsg(string.Format("视频服务器模式：{0}", ClientSettingHelper.Setting.ServerModel));
            ShowMsg(string.Format("视频服务器加歌模式：{0}", ClientSettingHelper.Setting.IsAutoPath ? "程序自动分配" : "手动设置"));
            if (!ClientSettingHelper.Setting.IsAutoPath)
            {
                ShowMsg(string.Format("主视频服务器加歌路径：{0}", ClientSettingHelper.Setting.MainPath));
                if (ClientSettingHelper.Setting.ServerModel == "主从组")
                {
                    ShowMsg(string.Format("从视频服务器加歌路径：{0}", ClientSettingHelper.Setting.FromPath));
                }
            }
            try
            {
                // Compares HostIp with this machine's addresses by the prefix up to its last dot:
                // with HostIp a.b.c.d the prefix is a.b.c. Each local address containing it is
                // added to _cloudIp with a trailing semicolon until an exact match stops the loop,
                // and no exact match appends the mismatch line. An empty HostIp skips all of this;
                // a HostIp with no dot makes Substring throw, and the empty catch leaves no line.
                IPAddress[] addresslist = Dns.GetHostByName(Dns.GetHostName()).AddressList;
                _serverIp = ClientSettingHelper.Setting.HostIp;
                if (!string.IsNullOrEmpty(_serverIp))
                {
                    bool exsited = false;
                    for (int i = 0; i < addresslist.Length; i++)
                    {
                        if (addresslist[i].ToString().Contains(_serverIp.Substring(0, _serverIp.LastIndexOf("."))))
                        {
                            _cloudIp += addresslist[i].ToString() + ";";
                            if (string.Equals(addresslist[i].ToString(), _serverIp))
                            {
                                ShowMsg(string.Format("云服务器内网IP地址正常 目前为:{0}", ClientSettingHelper.Setting.HostIp));
                                exsited = true;
                                break;
                            }
                        }
                    }
                    if (!exsited)
                    {
                        ShowMsg(string.Format("云服务器内网IP地址异常,需将其IP地址修改为:【{0}】", _serverIp));
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Appends msg and CRLF; the null starting value of Results concatenates as empty, and each
        /// append raises a property change for the bound output.
        /// </summary>
        private void ShowMsg(string msg)
        {
            Results = Results + msg + "\r\n";
        }

        /// <summary>
        /// Clears Results, unticks IsChecked, empties UserInfo and hides the indicator.
        /// </summary>
        private void ReStart()
        {
            Results = "";
            IsChecked = false;
            UserInfo = "";
            IsLoading = System.Windows.Visibility.Collapsed;
        }
    }
}
