// 替身: 云平台替身的数据目录 (data/*.json) 的读取与其中的类型.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.com;

namespace Cloud.StandIn
{
    /// <summary>数据目录 accounts.json: 可登录的账号 (password 为 DESEncrypt.Encrypt 后的密文)</summary>
    public class Account
    {
        public int uid; public string uname; public string password; public int storeid; public int groupid;
        public int maxspeed; public int musicauth; public string meal; public int mealtype; public int dcount; public string btime; public string etime;
    }

    /// <summary>songs.json 的一首歌; singers 为 singers.json 的 id, themes 为主题名</summary>
    public class Song
    {
        public int id; public int no; public string name; public string pinyin; public string jianpin;
        public List<int> singers = new List<int>(); public string language; public int languagetype;
        public List<string> themes = new List<string>(); public List<int> depots = new List<int>(); public List<int> groups = new List<int>();
        public string file; public string version = "1"; public string versiondate; public long unixtime;
        public bool isnew; public bool ishd; public bool isoften; public bool isreplace; public bool great; public bool banned;
        public int state = 1; public string auth = "0"; public int downloads; public int star;
        public string videoformat = "MPEG2"; public string audioformat = "AC3"; public int videotype = 1; public string videorate = "25";
        public string ztrack = "1"; public string ytrack = "2"; public int volume = 50; public string stroke = ""; public int bihua; public string zwf = "";
    }

    public class SingerData { public int id; public string name; public string type; public string pinyin; public string jianpin; public bool hot; }

    public class NamedItem { public int id; public string name; public int type; }

    public class DeletedSong { public int id; public int no; public string name; public string actor; public string version; public int type; }

    public class MovieData
    {
        public int id; public string no; public string title; public string type; public string zone; public int length; public string about;
        public string director; public string actor; public string pic; public List<string> files = new List<string>(); public bool offshelf; public string offdate;
    }

    /// <summary>数据目录全部内容, 启动时读入</summary>
    public class Catalog
    {
        public string Dir;
        public List<Account> Accounts;
        public List<Song> Songs;
        public List<SingerData> Singers;
        public List<DeletedSong> Deleted;
        public List<MovieData> Movies;
        public Dictionary<string, object> Settings;
        public Dictionary<string, List<NamedItem>> Types;
        public List<Dictionary<string, object>> Messages, Versions, Materials, Tasks;

        public static Catalog Load(string dir)
        {
            Func<string, string> read = n => File.ReadAllText(Path.Combine(dir, n));
            var c = new Catalog { Dir = dir };
            c.Accounts = read("accounts.json").DeserializeObject<List<Account>>();
            c.Songs = read("songs.json").DeserializeObject<List<Song>>();
            c.Singers = read("singers.json").DeserializeObject<List<SingerData>>();
            c.Deleted = read("deleted.json").DeserializeObject<List<DeletedSong>>();
            c.Movies = read("movies.json").DeserializeObject<List<MovieData>>();
            c.Types = read("types.json").DeserializeObject<Dictionary<string, List<NamedItem>>>();
            c.Settings = read("settings.json").DeserializeObject();
            var lists = read("lists.json").DeserializeObject<Dictionary<string, List<Dictionary<string, object>>>>();
            c.Messages = lists["messages"]; c.Versions = lists["versions"]; c.Materials = lists["materials"]; c.Tasks = lists["tasks"];
            return c;
        }

        public Song Song(int no) { return Songs.FirstOrDefault(s => s.no == no); }

        public SingerData Singer(int id) { return Singers.FirstOrDefault(s => s.id == id); }

        public List<SingerData> SingersOf(Song s) { return s.singers.Select(Singer).Where(x => x != null).ToList(); }

        public string Setting(string key) { return Settings.ContainsKey(key) ? ValidHelper.ToStr(Settings[key]) : ""; }

        public string MediaPath(string file) { return Path.Combine(Dir, "media", Path.GetFileName(file ?? "")); }

        readonly Dictionary<string, string> md5s = new Dictionary<string, string>();

        /// <summary>媒体文件的 MD5 (小写十六进制), 也作 ETag</summary>
        public string Md5(string file)
        {
            lock (md5s)
            {
                string m;
                if (!md5s.TryGetValue(file, out m))
                {
                    m = Utils.GetFileMD5(MediaPath(file));
                    md5s[file] = m;
                }
                return m;
            }
        }
    }
}
