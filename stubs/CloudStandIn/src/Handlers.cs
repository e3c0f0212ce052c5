// 替身: 云平台替身的各操作 (*.aspx 服务与 API 路径) 的回答.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Common.com;

namespace Cloud.StandIn
{
    /// <summary>各操作: 键为 "文件名.aspx/op" 或路径</summary>
    public partial class Server
    {
        string FileHost { get { return C.Setting("filehost").TrimEnd('/'); } }

        IEnumerable<Song> Depot(int depot)
        {
            return C.Songs.Where(s => depot <= 0 || s.depots.Count == 0 || s.depots.Contains(depot));
        }

        IEnumerable<Song> Valid(int depot) { return Depot(depot).Where(s => s.state == 1); }

        static bool IsMp3(Song s) { return (s.file ?? "").EndsWith(".mp3", StringComparison.OrdinalIgnoreCase); }

        int Plays(Song s) { lock (S) return s.downloads + S.Plays(s.no); }

        static DateTime Date(object o) { return ValidHelper.TryToDateTime(o, DateTime.MinValue); }

        void Register()
        {
            // ---- MusicService.aspx ----
            string m = "musicservice.aspx/";
            On(m + "cloudextension", r => JT(C.Setting("extension")));
            On(m + "getmusicclasslist", r => JR(Valid(r.I("depot")).OrderBy(s => s.no).Select(ToMusic), r.I("pageindex", 1), r.I("pagesize", 20)));
            On(m + "getgreatmusiclist", r => JR(C.Songs.Where(s => s.great && s.state == 1).Select(s => s.no)));
            // 点播库资料 (type 0 歌曲, 1 歌星): 该类资料由新到旧, baseurl 为生成的资料文件
            On(m + "getrefmusiclibrary", r => JR(C.Materials.Where(x => x["kind"].TryToInt() == r.I("type")).OrderByDescending(x => x["id"].TryToInt()).Select(x => new MaterialInfo
            {
                id = x["id"].TryToInt(), filename = x["filename"].ToStr(), name = x["name"].ToStr(), savepath = x["savepath"].ToStr(),
                version = x["version"].ToStr(), type = x["type"].TryToInt(), cdate = Date(x["cdate"]), state = x["state"].TryToInt(),
                baseurl = string.Format("{0}/files/library.txt?id={1}&depot={2}&normal={3}", FileHost, x["id"], r.I("depot"), r.I("normal"))
            })));
            On(m + "addmusicdownload", r => JR(new[] { Change(() =>
            {
                S.downloads.Add(new Dictionary<string, object> { { "no", r.I("no") }, { "userid", r.I("userid") }, { "storeid", r.I("storeid") }, { "caption", r.Q("caption") },
                    { "url", r.Q("url") }, { "type", r.I("type") }, { "version", r.Q("version") }, { "isreplace", r.Q("isreplace") }, { "adddate", r.Q("adddate") }, { "time", DateTime.Now } });
                return new Dictionary<string, object> { { "id", S.downloads.Count } };
            }) }));
            On(m + "getsyncmusic", r => JR(Depot(r.I("depot")).Where(s => s.unixtime > ValidHelper.TryToLong(r.Q("time")) && (r.I("ismp3") > 0 || !IsMp3(s)))
                .OrderBy(s => s.unixtime).ThenBy(s => s.no).Select(ToAnsy), r.I("index", 1), r.I("size", 100)));
            On(m + "getsyncinvalidmusic", r => JR(Depot(r.I("depot")).Where(s => s.state != 1).Select(s => s.no), r.I("index", 1), r.I("size", 100)));
            On(m + "getdelmusicbyjson", r => JR(C.Deleted.Where(d => d.id > ValidHelper.TryToLong(r.Q("id"))).OrderBy(d => d.id)
                .Select(d => new DeleteMusic { id = d.id, no = d.no.ToString(), name = d.name, actor = d.actor, version = d.version, type = d.type }), r.I("p", 1), r.I("z", 100)));
            On(m + "getmusicdownurl", MusicDownUrl);
            On(m + "getmusicinfobynos", r =>
            {
                var nos = r.Q("nos").Split(',').Select(x => x.TryToInt(-1)).ToList();
                return JR(Depot(r.I("depot")).Where(s => nos.Contains(s.no)).Select(ToMusic));
            });
            On(m + "getmusiclist", r => JR(Search(Valid(r.I("depot")), r.Q("key"), r.I("type")).OrderByDescending(Plays).ThenBy(s => s.no).Select(ToMusic), r.I("index", 1), r.I("size", 20)));
            // 搜索框提示: 歌名与歌星名中含关键词的 (名/拼音/简拼)
            On(m + "getkeywordlist", r => JR(Search(Valid(r.I("depot")), r.Q("keyword"), 1).Select(s => new KeyWord { name = s.name, jianpin = s.jianpin })
                .Concat(Singers(r.Q("keyword"), "").Select(x => new KeyWord { name = x.name, jianpin = x.jianpin })).GroupBy(k => k.name).Select(g => g.First())));
            On(m + "getansymusicfile", r => JT(string.Format("{0}/files/ansymusic.txt?depot={1}&mp3={2}", FileHost, r.I("depot"), r.I("badtype") == 11 ? 1 : 0)));
            On(m + "getallmusicfile", r => new[] { 3, 4, 5, 7, 12, 15 }.Contains(r.I("musictype"))
                ? JT(string.Format("{0}/files/all.txt?depot={1}&type={2}", FileHost, r.I("depot"), r.I("musictype")))
                : Fail(0, "无此类文件"));
            On(m + "getktvgroupmusiclist", r => JR(C.Songs.Where(s => s.state == 1 && s.groups.Contains(r.I("groupid"))).Select(s => s.no.ToString())));
            On(m + "getmusicsortlistnos", r => JT(FileHost + "/files/rank.txt"));
            On(m + "getbannedmusic", r => JT(FileHost + "/files/banned.txt"));
            On(m + "addmusicclickinfo", r => JT(Change(() =>
            {
                S.clicks.Add(new Dictionary<string, object> { { "no", r.I("musicno") }, { "storeid", r.I("storeid") }, { "times", r.I("times") }, { "utime", r.Q("utime") } });
                return S.clicks.Where(c => c["no"].TryToInt() == r.I("musicno")).Sum(c => c["times"].TryToInt());
            })));
            On(m + "getmediametabyno", r => JR(C.Songs.Where(s => s.no == r.I("no"))
                .Select(s => new MediaMetaInfo { media_no = s.no.ToString(), media_audiotype = s.audioformat, media_videotype = s.videoformat, media_videorate = s.videorate })));
            On(m + "songrank", r =>
            {
                lock (S)
                    return JT(S.clicks.GroupBy(c => c["no"].TryToInt()).Select(g => new Dictionary<string, object> { { "musicno", g.Key }, { "count", g.Sum(c => c["times"].TryToInt()) } })
                        .OrderByDescending(d => (int)d["count"]).ToList());
            });
            On(m + "getclientpushnumber", r => JT(C.Setting("pushnumber").TryToInt()));
            On(m + "control", r => JT(C.Settings["control"]));
            // 推送: 某天 (date) 上线的歌曲作空记录; 其中优质歌曲推送下载; 门店 (storeid) 尚无下载记录的优质歌曲
            On(m + "getpushmusiclist", r => JT(PushDay(r).Select(s => s.no.ToString()).ToList()));
            On(m + "getpushdownmusicnolist", r => JT(PushDay(r).Where(s => s.great).Select(s => s.no.ToString()).ToList()));
            On(m + "getpushdownmusiclist", r =>
            {
                lock (S)
                    return JT(Valid(0).Where(s => s.great && !S.downloads.Any(d => d["no"].TryToInt() == s.no && d["storeid"].TryToInt() == r.I("storeid")))
                        .Select(s => s.no.ToString()).ToList());
            });
            On("ktvinfocount.aspx/addcomputerinfo", r => JT(Change(() =>
            {
                S.logs.Add(new Dictionary<string, object> { { "kind", "computerinfo" }, { "body", r.Body }, { "time", DateTime.Now } });
                return 1;
            })));

            // ---- 生成的文本文件 (getansymusicfile / getallmusicfile / 排行 / 禁播) ----
            On("/files/ansymusic.txt", r => Lines(Valid(r.I("depot")).Where(s => r.I("mp3") > 0 || !IsMp3(s)).Select(s => string.Join("|", s.id, T(s, 0), T(s, 1), Plays(s),
                B(s.ishd), B(s.isnew), B(s.isoften), B(s.isreplace), s.version, s.language, s.no, T(s, 0), T(s, 1), B(s.state == 1), s.unixtime, s.versiondate, s.name,
                string.Join(",", C.SingersOf(s).Select(x => x.name)), s.auth))));
            On("/files/all.txt", AllFile);
            On("/files/library.txt", Library);
            On("/files/rank.txt", r => Lines(Valid(0).OrderByDescending(Plays).ThenBy(s => s.no).Select(s => s.no.ToString())));
            On("/files/banned.txt", r => Lines(C.Songs.Where(s => s.banned).Select(s => s.no.ToString())));

            // ---- 歌星: 按关键词与类别 (空为全部) 分页 ----
            On("singerservice.aspx/getsingerlist_new", r => JR(Singers(r.Q("keyword"), r.Q("type")).Select(x => new Singer
            {
                Singer_Id = x.id, Singer_Name = x.name, Singer_PinYin = x.pinyin, Singer_JianPin = x.jianpin, Singer_TypeName = x.type, Singer_Head = ""
            }), r.I("pageindex", 1), r.I("pagesize", 20)));

            // ---- 授权: 没有加密狗, 一律拒绝 ----
            On("authareaservice.aspx/getktvauth", r => Fail(0, "加密狗未授权"));
            On("ktvservice.aspx/getktvbydog", r => Fail(0, "加密狗不存在"));
            On("ktvappservice.aspx/getstorejson", r => Fail(0, "加密狗不存在"));
            On("openservice.aspx/settingsnew", r => Fail(0, "加密狗未授权"));
            On("/cdn/downspeed", r => new Dictionary<string, object> { { "code", 0 }, { "msg", "加密狗未授权" } });
            On("/stb/stbtype", r => new Dictionary<string, object> { { "code", 1 }, { "list", C.Settings["stbtypes"] } });

            // ---- 登录 ----
            On("openservice.aspx/userlogin", r =>
            {
                Account a = C.Accounts.FirstOrDefault(x => x.uname == r.Q("username"));
                return a == null || a.password != r.Q("password") ? Fail(-1, "用户名或密码错误") : Login(a);
            });
            On("openservice.aspx/autologin", r =>
            {
                Account a = C.Accounts.FirstOrDefault(x => x.uname == r.Q("username"));
                bool ok;
                lock (S) ok = a != null && S.sessions.Any(x => x.uid == a.uid && x.token == r.Q("token"));
                return ok ? Login(a) : Fail(-1, "自动登录已失效");
            });
            On("openservice.aspx/hello", r => Change(() =>
            {
                Session s = S.ByKey(r.Q("validkey"));
                if (s == null || s.uid != r.I("userid")) return Fail(-1, "登录已失效");
                s.expire = DateTime.Now.AddHours(2);
                return JR(new[] { new UserValidKey { uid = s.uid.ToString(), storeid = r.Q("storeid"), uname = r.Q("username"), validkey = s.validkey, expire = s.expire } });
            }));
            On("openservice.aspx/logout", r => Change(() => S.sessions.RemoveAll(x => x.validkey == r.Q("validkey")) > 0 ? JR(new UserValidKey[0]) : Fail(-1, "登录已失效")));

            // ---- P2P / MLS 开关 ----
            On("p2pservices.aspx/getp2pclient", r => JT(C.Setting("p2pclient")));
            On("p2pservices.aspx/getmlsshadowlist", r => JT(C.Setting("mlsclient")));
            On("p2pservices.aspx/getopenmls", r => JT(C.Setting("openmls")));
            On("p2pservices.aspx/p2psetting", r => JT(C.Settings["p2psetting"]));
            On("p2pservices.aspx/p2pdowncontrol", r => JT(C.Settings["p2pdowncontrol"]));

            // ---- 消息, 日志, 告警 ----
            On("messageservice.aspx/getmsghisbyuser", r => JR(C.Messages.Where(x => x["storeid"].TryToInt() == 0 || x["storeid"].TryToInt() == r.I("storeid"))
                .Select(x => new MessageInfo { id = x["id"].TryToInt(), msgtitle = x["msgtitle"].ToStr(), msgcontent = x["msgcontent"].ToStr(), msgdate = Date(x["msgdate"]), state = x["state"].TryToInt() })));
            On("messageservice.aspx/uploadlogcon", r => JT(Change(() =>
            {
                var list = r.Body.DeserializeObject<List<Dictionary<string, object>>>() ?? new List<Dictionary<string, object>>();
                foreach (var x in list) { x["dogname"] = r.Q("dogname"); x["time"] = DateTime.Now; S.logs.Add(x); }
                return list.Count;
            })));
            On("thundersir.aspx/addwarningsms", r => JT(Change(() =>
            {
                S.warnings.Add(r.Body.DeserializeObject());
                return S.warnings.Count;
            })));

            // ---- 上传 ----
            string u = "uploadmusicservice.aspx/";
            On(u + "adduploadmusic", r => JT(Change(() =>
            {
                S.uploads.Add(new Dictionary<string, object> { { "Upload_Id", S.uploads.Count + 1 }, { "Upload_Name", r.Q("name") }, { "Upload_Singer", r.Q("singer") },
                    { "Upload_Path", r.Q("path") }, { "Upload_Theme", r.Q("theme") }, { "Upload_Language", r.Q("language") }, { "Upload_Size", ValidHelper.TryToLong(r.Q("size")) },
                    { "Upload_Uid", r.I("userid") }, { "storeid", r.I("storeid") }, { "Upload_State", 0 }, { "Upload_Record", "" }, { "Upload_Date", DateTime.Now } });
                return S.uploads.Count;
            })));
            On(u + "getuploadmusicbyuser", r =>
            {
                lock (S)
                    return JR(S.uploads.Where(x => x["Upload_Uid"].TryToInt() == r.I("userid") && (r.I("state") < 0 || x["Upload_State"].TryToInt() == r.I("state")))
                        .OrderByDescending(x => x["Upload_Id"].TryToInt()).ToList(), r.I("pageindex", 1), r.I("pagesize", 20));
            });
            On(u + "getuploadpath", r => JT(string.Format(C.Setting("uploadpath"), r.I("storeid"), r.I("userid"))));

            // ---- 版本 ----
            On("appupdateservice.aspx/getappver", r => JR(C.Versions.Where(x => x["state"].TryToInt() == 1)
                .OrderByDescending(x => new Version(x["version"].ToStr())).Take(1).Select(x => new AppVersion
                {
                    id = x["id"].TryToInt(), version = x["version"].ToStr(), uplastversion = x["uplastversion"].ToStr(), versioninfo = x["versioninfo"].ToStr(),
                    appdate = x["appdate"].ToStr(), state = 1, packurl = FileHost + "/media/" + x["pack"].ToStr(), clientver = x["clientver"].ToStr(), isauto = x["isauto"].TryToBoolean()
                })));
            On("appupdateservice.aspx/getupgrade", r => JT(C.Setting("upgrade")));

            // ---- 主题, 语种, 曲库, 任务 ----
            On("musicthemeservice.aspx/getmusicshowtheme", r => JR(C.Types["themes"].Select(ToType)));
            On("musicthemeservice.aspx/getmusiclanguage", r => JR(C.Types["languages"].Select(ToType)));
            On("musicdepotservice.aspx/getallmusicdepot", r => JR(C.Types["depots"].Select(ToType)));
            On("musicdepotservice.aspx/getmusictasklist", r => JT(C.Tasks.Where(x => r.I("taskid") == 0 || x["taskid"].TryToInt() == r.I("taskid")).Select(x => new musictask
            {
                taskid = x["taskid"].TryToInt(), taskname = x["taskname"].ToStr(), taskurl = FileHost + "/media/" + x["file"].ToStr(), taskno = x["taskno"].ToStr(),
                taskpath = x["taskpath"].ToStr(), linuxpath = x["linuxpath"].ToStr(), tasktime = Date(x["tasktime"]), tasktype = x["tasktype"].TryToInt(),
                taskfiletype = x["taskfiletype"].TryToInt(), servertype = x["servertype"].TryToInt(), filemd5 = C.Md5(x["file"].ToStr()), Shadowtype = x["Shadowtype"].ToStr()
            }).ToList()));
            On("musicdepotservice.aspx/showmlsshadowlist", r => JR(((System.Collections.IEnumerable)C.Settings["mlsshadow"]).Cast<object>().Select(n => C.Song(n.TryToInt())).Where(s => s != null)
                .Select(s => new MLSShadowModel { music_no = s.no, ShadowUrl = FileHost + "/media/" + s.file, UrlMD5 = C.Md5(s.file) })));

            // ---- 影片 ----
            string v = "thundermovie.aspx/";
            On(v + "getmovielist", r => JR(C.Movies.Where(x => !x.offshelf).Select(x => ToMovie(x, r.I("ktvid"))), r.I("index", 1), r.I("size", 20)));
            On(v + "getoffshelf", r => JR(C.Movies.Where(x => x.offshelf).Select(x => ToMovie(x, r.I("ktvid")))));
            On(v + "getmoviebyid", r => JR(C.Movies.Where(x => x.id == r.I("movieid")).Select(x => ToMovie(x, r.I("ktvid")))));
            On(v + "downrecord", r => JT(Change(() =>
            {
                S.moviedowns.Add(new Dictionary<string, object> { { "storeid", r.I("ktvid") }, { "movieid", r.I("movieid") }, { "userid", r.I("userid") },
                    { "iscanplay", r.I("iscanplay") }, { "downtype", r.I("downtype") }, { "time", DateTime.Now } });
                return S.moviedowns.Count;
            })));
            On(v + "updownrecordcanplay", r => JT(Change(() =>
            {
                var list = r.Body.DeserializeObject<List<Movie_json>>() ?? new List<Movie_json>();
                foreach (var x in list)
                    S.moviedowns.Add(new Dictionary<string, object> { { "storeid", x.storeId }, { "movieid", x.movieid }, { "iscanplay", 1 }, { "time", DateTime.Now } });
                return list.Count;
            })));

            RegisterVod();
        }

        IEnumerable<Song> PushDay(Req r)
        {
            string d = r.Q("date").Replace("-", "");
            return Valid(r.I("depot")).Where(s => Date(s.versiondate).ToString("yyyyMMdd") == d);
        }

        static string B(bool b) { return b ? "1" : "0"; }

        static string T(Song s, int i) { return s.themes.Count > i ? s.themes[i] : ""; }

        static string Lines(IEnumerable<string> lines) { return string.Join("\r\n", lines) + "\r\n"; }

        static CustomType ToType(NamedItem x) { return new CustomType { id = x.id, name = x.name, type = x.type }; }

        /// <summary>名/拼音/简拼之一含关键词 (不分大小写)</summary>
        static bool Has(string key, params string[] texts)
        {
            return texts.Any(t => (t ?? "").IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>关键词在歌名/拼音/简拼 (type 0,1) 或歌星名/拼音/简拼 (type 0,2) 中, 不分大小写</summary>
        IEnumerable<Song> Search(IEnumerable<Song> songs, string key, int type)
        {
            if (string.IsNullOrEmpty(key)) return songs;
            return songs.Where(s => (type != 2 && Has(key, s.name, s.pinyin, s.jianpin))
                || (type != 1 && C.SingersOf(s).Any(x => Has(key, x.name, x.pinyin, x.jianpin))));
        }

        /// <summary>歌星名/拼音/简拼含关键词 (空为全部), 类别为 type (空为全部)</summary>
        IEnumerable<SingerData> Singers(string key, string type)
        {
            return C.Singers.Where(x => (string.IsNullOrEmpty(type) || x.type == type) && (string.IsNullOrEmpty(key) || Has(key, x.name, x.pinyin, x.jianpin)));
        }

        Music ToMusic(Song s)
        {
            var sg = C.SingersOf(s);
            Func<int, SingerData> at = i => sg.Count > i ? sg[i] : new SingerData();
            return new Music
            {
                Music_Id = s.id, Music_No = s.no, Music_Caption = s.name, Music_PinYin = s.pinyin, Music_JianPin = s.jianpin,
                Music_SingerID = at(0).id, Music_SingerTowID = at(1).id, Music_SingerThreeID = at(2).id, Music_SingerFourID = at(3).id,
                Music_SingerName = at(0).name, Music_SingerNameTwo = at(1).name, Music_SingerNameThree = at(2).name, Music_SingerNameFour = at(3).name,
                Music_VideoType = s.videotype, Music_AudioFormat = s.audioformat, Music_VideoFormat = s.videoformat, Music_ZTrack = s.ztrack, Music_YTrack = s.ytrack,
                Music_Volume = s.volume, Music_Stroke = s.stroke, Music_Bihua = s.bihua, Music_Zwf = s.zwf, Music_DownLoadCount = Plays(s), Music_Star = s.star,
                Music_IsNew = s.isnew, Music_IsHD = s.ishd, Music_IsOften = s.isoften, Music_IsReplace = s.isreplace, Music_State = s.state,
                Music_LastVersion = s.version.TryToDouble(), Music_LastVersionDate = Date(s.versiondate), Music_UnixTime = s.unixtime, Music_Humming = "0",
                Music_Language = s.language, Music_LanguageType = s.languagetype, Music_Lyric = "",
                Music_Normal1 = T(s, 0), Music_Normal2 = T(s, 1), Music_3d1 = T(s, 0), Music_3d2 = T(s, 1)
            };
        }

        AnsyMusic ToAnsy(Song s)
        {
            return new AnsyMusic
            {
                Music_Id = s.id, Music_No = s.no, Music_Name = s.name, Music_Singer = string.Join(",", C.SingersOf(s).Select(x => x.name)), Music_Lname = s.language,
                Music_Normal1 = T(s, 0), Music_Normal2 = T(s, 1), Music_3d1 = T(s, 0), Music_3d2 = T(s, 1), Music_DownLoadCount = Plays(s),
                Music_IsNew = s.isnew, Music_IsHD = s.ishd, Music_State = s.state == 1, Music_LastVersion = s.version, Music_LastVersionDate = s.versiondate,
                Music_IsOften = s.isoften, Music_IsReplace = s.isreplace, Music_Unixtime = s.unixtime, Music_auto = s.auth
            };
        }

        MovieInfo ToMovie(MovieData x, int storeid)
        {
            bool down;
            lock (S) down = S.moviedowns.Any(d => d["movieid"].TryToInt() == x.id && d["storeid"].TryToInt() == storeid);
            int i = 0;
            return new MovieInfo
            {
                ID = x.id, MovieNo = x.no, MovieCode = x.no, Title = x.title, movie_Title = x.title, Type = x.type, Zone = x.zone, Length = x.length, About = x.about,
                movie_about = x.about, State = 1, OffshelfDate = x.offdate, Movie_State = down ? 1 : 0,
                Movie_picList = new List<Movie_pic> { new Movie_pic { ID = x.id, Movie_ID = x.id, Type = 3, URL = FileHost + "/media/" + x.pic } },
                Movie_actorList = x.actor.Split(',').Select(a => new Movie_actor { Movie_id = x.id, Actor = a }).ToList(),
                Movie_directorList = x.director.Split(',').Select(a => new Movie_director { Movie_id = x.id, Director = a }).ToList(),
                Movie_fileList = x.files.Select(f => new Movie_file { ID = x.id * 10 + i, Movie_ID = x.id, Type = i++, URL = FileHost + "/media/" + f, Length = (int)new FileInfo(C.MediaPath(f)).Length, Movie_Name = x.title }).ToList()
            };
        }

        /// <summary>登录成功 (code 2): 新会话; 无套餐 (mealtype -1, dcount 0), Wpayment 0 (未付款)</summary>
        object Login(Account a)
        {
            return Change(() =>
            {
                S.sessions.RemoveAll(x => x.uid == a.uid);
                var s = new Session { uid = a.uid, validkey = Guid.NewGuid().ToString("N"), token = Guid.NewGuid().ToString("N"), expire = DateTime.Now.AddHours(2) };
                S.sessions.Add(s);
                var info = new LoginInfo
                {
                    uid = a.uid, uname = a.uname, storeid = a.storeid, groupid = a.groupid, maxspeed = a.maxspeed, musicauth = a.musicauth, meal = a.meal, mealtype = a.mealtype,
                    dcount = a.dcount, validkey = s.validkey, token = s.token, expire = s.expire, btime = Date(a.btime), etime = Date(a.etime),
                    Wpayment = 0, paymentError = C.Setting("paymenterror")
                };
                var reply = JR(new[] { info });
                reply["code"] = 2;
                reply["msg"] = "登录成功";
                return reply;
            });
        }

        /// <summary>getmusicdownurl: 须有效的 validkey 且属 userid; 链接指向 /media 下的文件, 附大小与 MD5</summary>
        object MusicDownUrl(Req r)
        {
            Session ses;
            lock (S) ses = S.ByKey(r.Q("validkey"));
            if (ses == null || ses.uid != r.I("userid")) return Fail(-1, "登录已失效, 请重新登录");
            Song s = C.Song(r.I("musicno"));
            if (s == null || s.state != 1 || !File.Exists(C.MediaPath(s.file))) return Fail(-2, "歌曲不存在或已下架");
            return JR(new[] { new MusicLink
            {
                Music_No = s.no.ToString(), Music_Type = r.I("type"), Music_Link = FileHost + "/media/" + s.file, Music_Version = s.version.TryToDouble(),
                Music_Date = s.versiondate, Music_State = 1, Music_Path = s.file, Music_Size = new FileInfo(C.MediaPath(s.file)).Length,
                Coding_Standard = s.videoformat, SeedUrl = "", Url_Type = 0, Music_md5 = C.Md5(s.file)
            } });
        }

        /// <summary>
        /// 点播库资料文件 (getrefmusiclibrary): 首行 KTV+版本, 次行日期. 歌曲资料每首 "歌曲|名|语种|主题|歌星|视频格式|左声道|右声道|文件名|视频类型|音量|音频格式|简拼|
        /// 语种类型|笔画|笔画数|新歌|字数|哼唱|拼音", 歌星为 名,类别,简拼,拼音 (normal=1 为 名,类别); 歌星资料每人 编号|名|类别|拼音|简拼
        /// </summary>
        object Library(Req r)
        {
            var x = C.Materials.FirstOrDefault(m => m["id"].TryToInt() == r.I("id"));
            if (x == null) return null;
            string head = "KTV" + x["version"].ToStr() + "\r\n" + x["cdate"].ToStr() + "\r\n";
            if (x["kind"].TryToInt() == 1)
                return head + Lines(C.Singers.Select(g => string.Join("|", g.id, g.name, g.type, g.pinyin, g.jianpin)));
            return head + Lines(Valid(r.I("depot")).Select(s => string.Join("|", "歌曲", s.name, s.language, string.Join(",", s.themes),
                string.Join(",", C.SingersOf(s).Select(g => r.I("normal") == 1 ? g.name + "," + g.type : string.Join(",", g.name, g.type, g.jianpin, g.pinyin))),
                s.videoformat, s.ztrack, s.ytrack, Path.GetFileName(s.file), s.videotype, s.volume, s.audioformat, s.jianpin, s.languagetype, s.stroke, s.bihua,
                B(s.isnew), s.zwf, "0", s.pinyin)));
        }

        /// <summary>
        /// getallmusicfile 的文件: 3 歌星 (id|名|简拼|拼音|类别|热门), 4 媒体参数 (编号|音频|帧率|视频), 5 可删歌曲 (点唱少的在前),
        /// 7/12 歌曲记录 (23 段, 12 含 mp3), 15 替换歌曲编号
        /// </summary>
        object AllFile(Req r)
        {
            var songs = Valid(r.I("depot"));
            switch (r.I("type"))
            {
                case 3:
                    return Lines(C.Singers.Select(x => string.Join("|", x.id, x.name, x.jianpin, x.pinyin, x.type, B(x.hot))));
                case 4:
                    return Lines(songs.Select(s => string.Join("|", s.no, s.audioformat, s.videorate, s.videoformat)));
                case 5:
                    return Lines(songs.OrderBy(Plays).ThenBy(s => s.no).Select(s => s.no.ToString()));
                case 15:
                    return Lines(songs.Where(s => s.isreplace).Select(s => s.no.ToString()));
                default:
                    return Lines(songs.Where(s => r.I("type") == 12 || !IsMp3(s)).Select(s => string.Join("|", s.no, s.name, s.jianpin, s.pinyin, s.language, s.videoformat,
                        s.audioformat, s.volume, s.version, s.stroke, s.bihua, B(s.isnew), s.zwf, B(s.ishd), s.languagetype, s.ytrack, s.ztrack, s.videotype,
                        s.isreplace ? "替换" : "", string.Join(",", s.themes), string.Join(",", s.themes),
                        string.Join(",", C.SingersOf(s).Select(x => string.Join(",", x.id, x.name, x.type, x.jianpin, x.pinyin))), s.auth)));
            }
        }
    }
}
