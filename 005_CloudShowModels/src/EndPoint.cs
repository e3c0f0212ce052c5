namespace Cloud.ShowModels
{
    /// <summary>
    /// 端口地址
    /// </summary>
    public class EndPoint
    {
        /// <summary>
        /// 歌曲地址
        /// </summary>
        public static string MusicAddress { get; set; }

        /// <summary>
        /// 歌曲丢失地址
        /// </summary>
        public static string MusicLostAddress { get; set; }

        /// <summary>
        /// 歌曲主题地址
        /// </summary>
        public static string MusicThemeAddress { get; set; }


        /// <summary>
        /// 歌曲套餐地址
        /// </summary>
        public static string MusicMealAddress { get; set; }

        /// <summary>
        /// KTV信息地址
        /// </summary>
        public static string KtvInfoCountAddress { get; set; }

        /// <summary>
        /// 打开KTV应用的服务的地址
        /// </summary>
        public static string OpenAddress { get; set; }

        /// <summary>
        /// 角色地址
        /// </summary>
        public static string RoleActionAddress { get; set; }

        /// <summary>
        /// 角色权限
        /// </summary>
        public static string RoleAddress { get; set; }

        /// <summary>
        /// 歌手地址
        /// </summary>
        public static string SingerAddress { get; set; }

        /// <summary>
        /// 系统日志
        /// </summary>
        public static string SysLogAddress { get; set; }

        /// <summary>
        /// 交易记录
        /// </summary>
        public static string TradeRecordAddress { get; set; }

        /// <summary>
        /// 上传歌曲地址
        /// </summary>
        public static string UploadMusicAddress { get; set; }

        /// <summary>
        /// 用户角色
        /// </summary>
        public static string UserRoleAddress { get; set; }

        /// <summary>
        /// 用户的信息
        /// </summary>
        public static string UserInfoAddress { get; set; }

        /// <summary>
        /// 用户的服务
        /// </summary>
        public static string ActionAddress { get; set; }

        /// <summary>
        /// 用户套餐
        /// </summary>
        public static string UserMealAddress { get; set; }

        /// <summary>
        /// 音乐库
        /// </summary>
        public static string MusicDepotAddress { get; set; }

        /// <summary>
        /// 上传文件
        /// </summary>
        public static string UploadFileAddress { get; set; }

        /// <summary>
        /// 消息地址
        /// </summary>
        public static string MessageAddress { get; set; }

        /// <summary>
        /// 应用程序升级地址
        /// </summary>
        public static string AppUpdateAddress { get; set; }

        /// <summary>
        /// 验证码
        /// </summary>
        public static string ValidCodeAddress { get; set; }

        /// <summary>
        /// 授权的区域
        /// </summary>
        public static string AuthAreaAddress { get; set; }

        /// <summary>
        /// 消息服务器端口
        /// </summary>
        public static string P2PServicesAPI { get; set; }

        /// <summary>
        /// 云内容查询服务
        /// </summary>
        public static string CloudContentAddress{get;set;}

        /// <summary>
        /// 影片地址
        /// </summary>
        public static string MovieAddress { get; set; }
 
        /// <summary>
        /// 应用商店地址
        /// </summary>
        public static string StoreAddress { get; set; }

        /// <summary>
        /// 系统预警状态
        /// </summary>
        public static string WaringMsgAddress { get; set; }

        /// <summary>
        /// Every address here is static and starts as null. Whatever assigns them must run before
        /// the first caller reads one, and a later assignment changes the value for the whole
        /// process.
        /// </summary>
        public static string OpenKtvAPI { get; set; }

        /// <summary>
        /// 广告地址
        /// </summary>
        public static string ktv_90API { get; set; }

        /// <summary>
        /// 日志上传地址
        /// </summary>
        public static string ktv_logAPI { get; set; }

        /// <summary>
        /// LINUXAPI
        /// </summary>
        public static string LinuxMuiscAPI { get; set; }

        /// <summary>
        /// 1.音乐库2.服务器
        /// </summary>
        public static int SqlType { get; set; }

        /// <summary>
        /// Mysql 连接字符串
        /// </summary>
        public static string MysqlConnstring
        {
            // The string is rebuilt on every read, so a change to the Karaok database settings
            // appears in the next connection string without a restart.
            get
            {
                // The port is fixed at 3306 whatever dbip holds. Pooling=true lets connections
                // opened with an identical string share one pool. Allow User Variables=True makes
                // MySQL Connector/NET accept @name user variables in SQL text instead of treating
                // them as missing parameters. CharSet=utf8 keeps the Chinese song and singer names
                // intact.
                return string.Format("Data Source={0};User ID={1};Password={2};Initial Catalog={3};Pooling=true;CharSet=utf8;port=3306;Allow User Variables=True", Common.db.Thunder.Ins.Karaok.dbip,Common.db.Thunder.Ins.Karaok.user,Common.db.Thunder.Ins.Karaok.pwd,Common.db.Thunder.Ins.Karaok.db);
            }
        }
    }
}
