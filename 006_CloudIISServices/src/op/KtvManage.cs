using System;
using System.Collections.Generic;
using System.IO;
using Cloud.DataAccess;
using Cloud.ShowModels.Json;
using Cloud.ShowModels.local;
using Cloud.ViewModes;
using Cloud.ViewModes.IISService;
using Common.com;

namespace Cloud.IISServices.op
{
    /// <summary>
    /// 服务端的登录状态: 客户端经 21452/login 交来的登录信息, 门店权限, 推送记录
    /// </summary>
    public class KtvManage
    {
        private static KtvManage _ins;
        public static KtvManage Ins
        {
            get
            {
                if (_ins == null) _ins = new KtvManage();
                return _ins;
            }
        }

        /// <summary>
        /// 推送记录文件 (程序目录)
        /// </summary>
        private static readonly string recordfile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pushrecord.db");

        private KtvManage()
        {
            try
            {
                if (File.Exists(recordfile))
                    pushrecord = JsonHelper.DeserializeObject<PushRecord>(File.ReadAllText(recordfile));
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudIISService", "KtvManage:pushrecord", ex.Message);
            }
            if (pushrecord == null) pushrecord = new PushRecord();
            if (pushrecord.incer_record == null) pushrecord.incer_record = new List<string>();
            if (pushrecord.incer_down == null) pushrecord.incer_down = new List<string>();
        }

        /// <summary>
        /// 最后一次登录信息 (userstatus 返回给引擎)
        /// </summary>
        public LoginInfo Login { get; private set; }

        /// <summary>
        /// 引擎请求过登录
        /// </summary>
        public bool EngineLogin { get; set; }

        /// <summary>
        /// 门店权限 (删歌, 空记录, 定时下载)
        /// </summary>
        public StoreInfo strorinfo = new StoreInfo();

        public PushRecord pushrecord;

        /// <summary>
        /// 客户端登录: 记下登录信息, 填 Global 与 UserValidateInfo, 取门店权限
        /// </summary>
        public void login(LoginInfo li)
        {
            Login = li;
            LoginAPI.Ins.Login_Client(li);
            if (li != null && li.storeid > 0)
                strorinfo = ThunderAccess.GetStoreInfo_90(li.storeid.ToString(), Utils.DogName);
            ClassLoger.Info("CloudIISService", "KtvManage.login", li == null ? "" : li.uname + "," + li.storeid);
        }

        /// <summary>
        /// 用上次登录的 token 自动登录; status 为云端返回码 (2 成功)
        /// </summary>
        public void TryLogin(out int status)
        {
            status = 0;
            string msg;
            if (Login == null || ValidHelper.IsNull(Login.token))
                return;
            LoginInfo li = new OpenAccess().UserLogin(Login.uname, Login.token, Utils.DogName, ManageHelper.ClientVersion, out status, out msg);
            if (li != null)
                login(li);
        }

        /// <summary>
        /// 保存推送记录
        /// </summary>
        public void savepushtime()
        {
            File.WriteAllText(recordfile, JsonHelper.SerializeObject(pushrecord));
        }
    }
}
