// 替身: 云平台替身保存调用方写入的状态 (state.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.com;

namespace Cloud.StandIn
{
    /// <summary>登录会话: validkey 与 token 对应的账号</summary>
    public class Session { public int uid; public string validkey; public string token; public DateTime expire; }

    /// <summary>
    /// 调用方写入的数据 (下载记录, 上传, 点歌次数, 日志, 告警, 影片下载记录, 会话), 存于状态目录 state.json, 后续回答据此计算
    /// </summary>
    public class State
    {
        public List<Session> sessions = new List<Session>();
        public List<Dictionary<string, object>> downloads = new List<Dictionary<string, object>>();
        public List<Dictionary<string, object>> uploads = new List<Dictionary<string, object>>();
        public List<Dictionary<string, object>> clicks = new List<Dictionary<string, object>>();
        public List<Dictionary<string, object>> logs = new List<Dictionary<string, object>>();
        public List<Dictionary<string, object>> warnings = new List<Dictionary<string, object>>();
        public List<Dictionary<string, object>> moviedowns = new List<Dictionary<string, object>>();

        [System.Web.Script.Serialization.ScriptIgnore] public string FilePath;

        public static State Load(string dir)
        {
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "state.json");
            State s = File.Exists(path) ? File.ReadAllText(path).DeserializeObject<State>() : new State();
            s.FilePath = path;
            return s;
        }

        /// <summary>在 lock(this) 内调用</summary>
        public void Save()
        {
            File.WriteAllText(FilePath + ".tmp", JsonHelper.SerializeObject(this));
            if (File.Exists(FilePath)) File.Delete(FilePath);
            File.Move(FilePath + ".tmp", FilePath);
        }

        public Session ByKey(string validkey)
        {
            return sessions.FirstOrDefault(x => !string.IsNullOrEmpty(validkey) && x.validkey == validkey && x.expire > DateTime.Now);
        }

        /// <summary>某歌曲的下载次数 (下载记录) 与点歌次数之和</summary>
        public int Plays(int no)
        {
            return downloads.Count(d => ValidHelper.TryToInt(d["no"], 0) == no)
                + clicks.Where(c => ValidHelper.TryToInt(c["no"], 0) == no).Sum(c => ValidHelper.TryToInt(c["times"], 0));
        }
    }
}
