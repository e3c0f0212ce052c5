// 替身: Linux 点播盒 API (端口 8888), 写本机 MariaDB karaok 库.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.com;
using MySql.Data.MySqlClient;

namespace Cloud.StandIn
{
    /// <summary>
    /// Linux 点播盒 API (端口 8888) 的替身: 歌星/歌曲写入本机 MariaDB karaok 库 (stubs/db) 的 actors / medias / mediafiles, 按 Media_ID 删除.
    /// 数据库按 Common.db.Thunder 的方式取: 工作目录下 C:\thunder\thunder.ini [MainServer], 缺省取 settings.json 的 db.
    /// 只写表中实有的列 (SHOW COLUMNS). 歌曲文件编号为歌曲编号加 "00", 经 Media_Manage_ID 关联; Media_IsReserved4 为组.
    /// </summary>
    public partial class Server
    {
        string ConnString()
        {
            var db = (Dictionary<string, object>)C.Settings["db"];
            var ini = new IniFile("C:\\thunder\\thunder.ini");
            return string.Format("Data Source={0};User ID={1};Password={2};Initial Catalog=karaok;CharSet=utf8;port={3}",
                ini.ReadString("MainServer", "DataBaseServerIp", db["host"].ToStr()), ini.ReadString("MainServer", "UserName", db["user"].ToStr()),
                ini.ReadString("MainServer", "Password", db["pwd"].ToStr()), db["port"].TryToInt(3306));
        }

        void RegisterVod()
        {
            On("/sql/addActor", r => Db(c => new Dictionary<string, object> { { "code", 1 }, { "id", AddActor(c, r.Body.DeserializeObject()) } }));
            On("/sql/addMusic", r => Db(c =>
            {
                long id = AddMedia(c, r.Body.DeserializeObject());
                return new Dictionary<string, object> { { "code", id > 0 ? 1 : 0 }, { "msg", id > 0 ? "" : "歌曲已存在" }, { "id", id } };
            }));
            On("/medias/delete", r => Db(c =>
            {
                var p = new MySqlParameter("@id", r.I("Media_ID"));
                Exec(c, "delete from mediafiles where MediaFile_MediaManage_ID in (select Media_Manage_ID from medias where Media_ID=@id)", p);
                return new Dictionary<string, object> { { "code", 1 }, { "count", Exec(c, "delete from medias where Media_ID=@id", p) } };
            }));
            On("/sql/cloud_batch_add", r => Db(c => BatchAdd(c, Path.Combine("/tmp", Path.GetFileName(r.Q("filename"))))));
            // 磁盘 (df 式, KB): settings.json 的 vodisks 各挂载点, 大小与剩余取本机上其所在的文件系统
            On("/sql/get_disk_stat", r => ((System.Collections.IEnumerable)C.Settings["vodisks"]).Cast<object>().Select(o => DiskStat(o.ToStr())).ToList());
        }

        static Dictionary<string, object> DiskStat(string mp)
        {
            DriveInfo d = DriveInfo.GetDrives().Where(x => mp.StartsWith(x.Name)).OrderByDescending(x => x.Name.Length).First();
            return new Dictionary<string, object> { { "mp", mp }, { "size", d.TotalSize / 1024 }, { "left", d.AvailableFreeSpace / 1024 } };
        }

        object Db(Func<MySqlConnection, object> f)
        {
            try
            {
                using (var c = new MySqlConnection(ConnString()))
                {
                    c.Open();
                    return f(c);
                }
            }
            catch (Exception ex)
            {
                return Fail(-1, ex.Message);
            }
        }

        static int Exec(MySqlConnection c, string sql, params MySqlParameter[] ps)
        {
            using (var cmd = new MySqlCommand(sql, c))
            {
                cmd.Parameters.AddRange(ps.Select(p => new MySqlParameter(p.ParameterName, p.Value)).ToArray());
                return cmd.ExecuteNonQuery();
            }
        }

        static object Scalar(MySqlConnection c, string sql, params MySqlParameter[] ps)
        {
            using (var cmd = new MySqlCommand(sql, c))
            {
                cmd.Parameters.AddRange(ps);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>只插入表中存在的列, 返回新行的自增 id</summary>
        static long Insert(MySqlConnection c, string table, Dictionary<string, object> row)
        {
            var cols = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var cmd = new MySqlCommand("show columns from " + table, c))
            using (var rd = cmd.ExecuteReader())
                while (rd.Read()) cols.Add(rd.GetString(0));
            var use = row.Keys.Where(cols.Contains).ToList();
            using (var cmd = new MySqlCommand(string.Format("insert into {0} ({1}) values ({2})", table, string.Join(",", use), string.Join(",", use.Select(k => "@" + k))), c))
            {
                foreach (string k in use) cmd.Parameters.AddWithValue("@" + k, row[k] ?? DBNull.Value);
                cmd.ExecuteNonQuery();
                return cmd.LastInsertedId;
            }
        }

        /// <summary>歌星按名字去重: 已有则返回其 Actor_ID</summary>
        static long AddActor(MySqlConnection c, Dictionary<string, object> a)
        {
            string name = a["actor_name"].ToStr();
            object id = Scalar(c, "select Actor_ID from actors where Actor_Name=@n", new MySqlParameter("@n", name));
            if (id != null) return id.TryToLong();
            return Insert(c, "actors", new Dictionary<string, object> { { "Actor_No", a["actor_no"].TryToInt() }, { "Actor_Name", name }, { "Actor_TypeName", a["actor_typename"].ToStr() },
                { "Actor_JianPin", a["actor_jianpin"].ToStr() }, { "Actor_PinYin", a["actor_pinyin"].ToStr() }, { "Actor_PictureFilePath", "" } });
        }

        /// <summary>歌曲按编号去重 (已有返回 0); medias 一行, mediafiles 一行 (组 groupid 的主文件服务器)</summary>
        static long AddMedia(MySqlConnection c, Dictionary<string, object> m)
        {
            string no = m["serialno"].ToStr();
            if (Scalar(c, "select count(*) from medias where Media_SerialNo=@no", new MySqlParameter("@no", no)).TryToInt() > 0) return 0;
            Func<string, object> f = k => m.ContainsKey(k) ? m[k].ToStr() : "";
            int manage = Scalar(c, "select ifnull(max(Media_Manage_ID),0)+1 from medias").TryToInt(1);
            long id = Insert(c, "medias", new Dictionary<string, object>
            {
                { "Media_SerialNo", no }, { "Media_Name", f("iname") }, { "Media_Language", f("lname") }, { "Media_Type1", f("type1") }, { "Media_Type2", f("type2") },
                { "Media_JianPin", f("jianpin") }, { "Media_PinYin", f("pinyin") }, { "Media_Actor1", f("sname1") }, { "Media_Actor2", f("sname2") },
                { "Media_Actor3", f("sname3") }, { "Media_Actor4", f("sname4") }, { "Media_Volume", f("volume").TryToInt() }, { "Media_Stroke", f("stroke") },
                { "Media_Bihua", f("bihua").TryToInt() }, { "Media_ZTrack", f("ztrack") }, { "Media_YTrack", f("ytrack") }, { "Media_IsNew", f("isnew").TryToInt() },
                { "Media_LanguageType", f("ltype").TryToInt() }, { "Media_VideoFormat", f("videoformat") }, { "Media_AudioFormat", f("audioformat") },
                { "Media_VideoType", f("videotype").TryToInt() }, { "Media_Lyric", f("lyric") }, { "Media_Manage_ID", manage }, { "Media_IsKaraok", 1 }, { "Media_IsReserved4", f("groupid").TryToInt(1) }
            });
            object server = Scalar(c, "select FileServer_ID from fileservers where FileServer_Group_ID=@g order by FileServer_IsMainGroup desc, FileServer_ID limit 1",
                new MySqlParameter("@g", f("groupid").TryToInt(1)));
            Insert(c, "mediafiles", new Dictionary<string, object> { { "MediaFile_Name", f("filename") }, { "MediaFile_SerialNo", no + "00" }, { "MediaFile_MediaManage_ID", manage },
                { "MediaFile_ServerID", server.TryToInt(1) }, { "MediaFile_RegisterTime", DateTime.Now } });
            return id;
        }

        /// <summary>
        /// 录歌服务器格式的批量文件 (首行 KTV 与版本, 空行, 每行 "歌曲|名|语种|主题|歌星(名,类别,简拼,拼音,…)|格式|右声道|左声道|文件|…|简拼|…|笔画|…|拼音|…"):
        /// 逐行加歌星与歌曲
        /// </summary>
        object BatchAdd(MySqlConnection c, string path)
        {
            if (!File.Exists(path)) return Fail(0, "文件不存在: " + path);
            int added = 0, same = 0;
            foreach (string line in File.ReadAllLines(path).Where(l => l.StartsWith("歌曲|")))
            {
                string[] f = line.Split('|');
                if (f.Length < 22) continue;
                string[] sg = f[4].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var names = new List<string>();
                for (int i = 0; i + 3 < sg.Length; i += 4)
                {
                    AddActor(c, new Dictionary<string, object> { { "actor_no", 0 }, { "actor_name", sg[i] }, { "actor_typename", sg[i + 1] }, { "actor_jianpin", sg[i + 2] }, { "actor_pinyin", sg[i + 3] } });
                    names.Add(sg[i]);
                }
                string[] themes = f[3].Split(',');
                var m = new Dictionary<string, object>
                {
                    { "serialno", Path.GetFileNameWithoutExtension(f[8]) }, { "iname", f[1] }, { "lname", f[2] }, { "type1", themes[0] }, { "type2", themes.Length > 1 ? themes[1] : "" },
                    { "videoformat", f[5] }, { "ytrack", f[6] }, { "ztrack", f[7] }, { "filename", f[8] }, { "volume", f[10] }, { "audioformat", f[11] }, { "jianpin", f[12] },
                    { "bihua", f[14] }, { "stroke", f[15] }, { "pinyin", f[19] }, { "groupid", 1 }
                };
                for (int i = 0; i < names.Count && i < 4; i++) m["sname" + (i + 1)] = names[i];
                if (AddMedia(c, m) > 0) added++; else same++;
            }
            return new Dictionary<string, object> { { "code", 1 }, { "added", added }, { "same", same } };
        }
    }
}
