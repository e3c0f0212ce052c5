/*
 * Windows service shell: OnStart runs the work on its own thread, which reads settings, waits for
 * a database connection, then starts DownLoadHelper and watches it. isWork is the shared stop
 * flag, cleared by OnStop and by a close notice from the helper.
 */
using System;
using System.ServiceProcess;
using System.Threading;

namespace Cloud.UpdateSong
{
    public partial class ServerMain : ServiceBase
    {
        public delegate void StopServiceDelegate();

        private DownLoadHelper helper;

        public ServerMain()
        {
            InitializeComponent();
        }

        private bool isWork = true;

        protected override void OnStart(string[] args)
        {
            // OnStart must return quickly, so the waiting and retrying happen on a separate
            // thread.
            ThreadStart SlThreadStart = new ThreadStart(Start);
            Thread Th_Thread = new Thread(SlThreadStart);
            Th_Thread.Start();
            ClassLog.Log("下载服务已启动");
        }

        public void test()
        {
            Start();
        }

        /// <summary>
        /// Type 0 notices are only logged; any other type clears isWork, which ends both loops in
        /// Start.
        /// </summary>
        private void helper_Error(object sender, ErrorMsg args)
        {
            if(args.Type==0)
            {
                ClassLog.Log(args.Error);
                return;
            }
            //收到关闭通知时停止服务程序
            isWork = false;
        }

        void Start()
        {
            helper = DownLoadHelper.Instance;
            //读取配置文件信息
            helper.ReadIni();
            //连接数据库
            int iloop = 0;
            // The first connection attempt comes after 30 one-second sleeps, and attempts repeat
            // every 30 seconds until OpenSql returns true or isWork turns false.
            while (isWork)
            {
                Thread.Sleep(1000);
                iloop++;
                //每30秒连接一次数据库
                if (iloop >= 30)
                {
                    iloop = 0;
                    if (Access.Instance.OpenSql())
                    {
                        //链接完毕后退出循环
                        break;
                    }
                }
            }

            //服务被停止了
            if (!isWork)
                return;

            helper.DownEventArgs += helper_Error;
            helper.Start(21456);
            while (isWork)
            {
                // When helper.IsError is set, the service stops itself through ServiceBase.Stop,
                // which runs OnStop.
                if (helper.IsError)
                {
                    this.Stop();
                    return;
                }
                Thread.Sleep(1000);
            }
        }

        protected override void OnStop()
        {
            isWork = false;
            DownLoadHelper.Instance.Stop();
        }
    }
}
