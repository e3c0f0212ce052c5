/*
 * Keeps an in-memory cache of song lists fetched from the cloud (new, replaced, downloaded,
 * ranked, priority) plus a local movie list, and answers filtered, paged queries for the view
 * models. StartGetList runs RefMusicState on its own thread; it reloads the black lists and the
 * three main dictionaries, derives the two new-song lists, and on the first and every 24th
 * successful pass rebuilds the rank list before stripping banned songs. GetPrirorityList_no starts
 * a second loop that reloads the priority dictionary, and GetList_Bf blocks until that loop has
 * made one attempt. The query methods read the shared fields without locking while the loops
 * replace them, and ChangeState moves one song between the dictionaries after a user action.
 */
using Cloud.DataAccess;
using Cloud.ShowModels;
using Common.com;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

namespace Cloud.ViewModes.Client
{
    /// <summary>
    /// Reached only through the lazily created Ins singleton, so every view model shares the same
    /// dictionaries and loader threads.
    /// </summary>
    public class MusicStateList
    {
        /// <summary>
        ///  单例
        /// </summary>
        private static MusicStateList _ins;

        /// <summary>
        /// Songs fetched with state "0,1"; ChangeState and GetBannedMusic remove entries from it in
        /// place between refreshes.
        /// </summary>
        private Dictionary<int, ShowMusic> _newlist;
        public Dictionary<int, ShowMusic> _replacelist;//提供给换门店判断是否重复下载
        /// <summary>
        /// Songs fetched with state "3", the same code ChangeState uses by default to file a song
        /// here.
        /// </summary>
        private Dictionary<int, ShowMusic> _downlist;

        /// <summary>
        /// Filled by RefMovieState, which GetPageMovieList calls on every page request.
        /// </summary>
        private List<MovieInfo> _downmovielist;

        

        /// <summary>
        /// Set to true once RefMovieState has finished classifying the movie list.
        /// </summary>
        public bool LoadMovie;

        public static MusicStateList Ins
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new MusicStateList();
                }
                return _ins;
            }
        }

        private MusicAccess _access = new MusicAccess();
        private LocalAccess _localaccess = new LocalAccess();
        private MovieAccess _movieaccess = new MovieAccess();


        //新歌(是精选集)
        private List<ShowMusic> _newmusiclist;
        //新歌(非精选集)
        private List<ShowMusic> _cloudmusiclist;

        /// <summary>
        /// Keyed by song number as text; the query filters drop any song whose Music_No is a key
        /// here.
        /// </summary>
        private Dictionary<string, string> _blacklist;
        /// <summary>
        /// Keyed by singer name; a song is dropped when any of its four singer fields is a key.
        /// </summary>
        private Dictionary<string, string> _blacksingerlist = new Dictionary<string, string>();
        
        /// <summary>
        /// Song numbers from the last successful GetBannedMusic call, passed back into
        /// KaraokGetMusicList on later refreshes.
        /// </summary>
        private List<string> _bannedlist = new List<string>();

        /// <summary>
        /// Number of priority songs from the latest successful GetPriorityDic call, read through
        /// Tolte.
        /// </summary>
        private int _totle;

        public int Tolte
        {
            get { return _totle; }
        }

        public int LoadNumber;

        /// <summary>
        /// Rebuilt by GetRankMusic in ranking order; each entry's No holds its position.
        /// </summary>
        private Dictionary<int, ShowMusic> _ranklist;

        /// <summary>
        /// Starts true and is cleared after the first priority fetch attempt or when the user has
        /// no group; GetList_Bf waits on it.
        /// </summary>
        public bool LoadPriority = true;

        private Dictionary<int, PriorityMusic> _prioritynolist = new Dictionary<int, PriorityMusic>();

        public Dictionary<int, PriorityMusic> Prioritynolist
        {
            get { return _prioritynolist; }
        }

        /// <summary>
        /// Extra song numbers from Getgreatmusiclist that GetRankMusic appends after the ranked
        /// songs.
        /// </summary>
        public List<int> _ranklist_qk;

        /// <summary>
        /// Set by the priority loop itself so that GetPrirorityList_no does not start a second loop
        /// once one is running.
        /// </summary>
        private bool OneLoad;



        /// <summary>
        /// 构造函数
        /// </summary>
        private MusicStateList()
        {
        }

        public Dictionary<int, ShowMusic> DownList
        {
            get { return _downlist; }
        }

        public Dictionary<int, ShowMusic> NewList
        {
            get { return _newlist; }
        }

        public Dictionary<int, ShowMusic> ReplaceList
        {
            get { return _replacelist; }
        }

        public Dictionary<int, ShowMusic> RankList
        {
            get { return _ranklist; }
        }

        public Dictionary<string, string> BlackList
        {
            get { return _blacklist; }
        }

        public Dictionary<string, string> BlacksingerList
        {
            get { return _blacksingerlist; }
        }

        public List<MovieInfo> DownmovieList
        {
            get { return _downmovielist; }
        }


        /// <summary>
        /// 改变某首歌曲状态（操作最新、已更换、已下载之间的歌曲）
        /// 目前针对的是已更换操作 主要用于针对替换歌曲的时候判断歌曲是否已经在已更换列表中 按照目前的需求要把源列表删除该另一歌曲
        /// </summary>
        /// <param name="musicno"></param>
        /// <param name="op"></param>
        public void ChangeState(int musicno, string op = "3")
        {
            // The downloaded list may still be null if no refresh has finished yet, so it is
            // created before anything can be added to it.
            if (_downlist == null)
            {
                _downlist = new Dictionary<int, ShowMusic>();
            }
            ShowMusic m = null;
            // A song found here is also removed from the two derived new-song lists, so paged
            // queries stop showing it without waiting for the next refresh.
            if (_newlist != null && _newlist.Keys.Contains(musicno))
            {
                m = _newlist[musicno];
                _newlist.Remove(musicno);

                _newmusiclist.Remove(m);
                _cloudmusiclist.Remove(m);
            }
            // Checked after the new list, so if the number is in both, the replaced list's
            // instance is the one moved or updated below.
            if (_replacelist != null && _replacelist.Keys.Contains(musicno))
            {
                m = _replacelist[musicno];
                _replacelist.Remove(musicno);
            }
            // Rank and priority entries are only relabelled in place, never moved; a song found
            // only here leaves the downloaded list unchanged.
            if (_ranklist != null && _ranklist.Keys.Contains(musicno))
            {
                _ranklist[musicno].Operation = op;
                _ranklist[musicno].OldOperation = op;
            }
            if (_prioritynolist != null && _prioritynolist.Keys.Contains(musicno))
            {
                _prioritynolist[musicno].Operation = op;
            }
            // With op "3" the song is filed under the downloaded list. Any other op removes it
            // from there, although it has already been taken out of the new and replaced lists.
            if (m != null)
            {
                m.OldOperation = op;
                m.Operation = op;
                if (op == "3")
                {
                    _downlist[musicno] = m;
                }
                else if (_downlist.Keys.Contains(musicno))
                {
                    _downlist.Remove(musicno);
                }
            }
        }

        /// <summary>
        /// The thread is not marked as background, so it keeps running until StopGetList clears
        /// isWork; the method always returns null.
        /// </summary>
        public Object StartGetList()
        {
            Thread thread = new Thread(RefMusicState);
            thread.Start();
            return null;
        }

        /// <summary>
        /// Shared stop flag for both the music refresh loop and the priority loop; each checks it
        /// once per second.
        /// </summary>
        public bool isWork = true;

        /// <summary>
        /// Loops exit at their next check of isWork, after the current one-second sleep or fetch
        /// has finished.
        /// </summary>
        public void StopGetList()
        {
            isWork = false;
        }


        /// <summary>
        /// 三个主列表加本地数据检查机制
        /// </summary>
        private void RefMusicState()
        {
            // secondcount is the number of one-second ticks to wait before the next refresh; zero
            // makes the first pass run immediately.
            int secondcount = 0;
            int minutecount = 0;
            int count = 0;
            
            while (isWork)
            {

                // minutecount counts ticks since the last attempt. After a success (1800) the next
                // refresh runs about 30 minutes later, after a failure (15) about 15 seconds
                // later.
                minutecount++;
                if (minutecount < secondcount)
                {
                    Thread.Sleep(1000);
                    continue;
                }
                try
                {
                    try
                    {
                        // If either call throws, the word black list becomes empty while the
                        // singer black list keeps whatever it held before.
                        _blacklist = _localaccess.GetBlackList();
                        _blacksingerlist = _localaccess.GetBlackSingerList();
                    }
                    catch
                    {
                        _blacklist = new Dictionary<string, string>();
                    }
                    // The three dictionaries are replaced wholesale on each pass, so references
                    // held by callers keep the old contents.
                    _newlist = _access.KaraokGetMusicList("0,1", ClientSettingHelper.Setting.IsNormal, _bannedlist);
                    _replacelist = _access.KaraokGetMusicList("1", ClientSettingHelper.Setting.IsNormal, _bannedlist);
                    _downlist = _access.KaraokGetMusicList("3", ClientSettingHelper.Setting.IsNormal, _bannedlist);

                    // Featured new songs are those flagged IsOftenNew and still at operation "0".
                    // If there are none and isexistIsoften returns false, the IsOften flag is used
                    // as the criterion instead.
                    _newmusiclist = (from q in _newlist where q.Value.Music_IsOftenNew && q.Value.Operation == "0" select q.Value).ToList();
                    if (_newmusiclist == null || _newmusiclist.Count <= 0)
                    {
                        if (!_access.isexistIsoften())
                        {
                            _newmusiclist = (from q in _newlist where q.Value.Music_IsOften && q.Value.Operation == "0" select q.Value).ToList();
                        }
                    }

                    // Non-featured songs are every entry not flagged IsOftenNew, whatever its
                    // operation; the same IsOften fallback applies when that set is empty.
                    _cloudmusiclist = (from q in _newlist where !q.Value.Music_IsOftenNew select q.Value).ToList();
                    if (_cloudmusiclist == null || _cloudmusiclist.Count <= 0)
                    {
                        if (!_access.isexistIsoften())
                        {
                            _cloudmusiclist = (from q in _newlist where !q.Value.Music_IsOften select q.Value).ToList();
                        }
                    }

                    // count rises only on passes that get this far, so the rank and banned lists
                    // reload on the first such pass and then on every 24th, about every 12 hours
                    // at the 30-minute interval.
                    if (count == 0 || count % 24 == 0)
                    {
                        _ranklist_qk = _access.Getgreatmusiclist();
                        // The rank list is built before the banned list is applied, so banned
                        // songs are then removed from the fresh rank list as well.
                        GetRankMusic();
                        GetBannedMusic();
                    }
                    count++;

                    // Still zero only when no earlier pass has completed or failed, so the
                    // new-song and replaced views are told to query only once.
                    if (secondcount == 0)
                    {
                        NewMusicViewModel.Instance.QueryCommand.Execute(true);
                        ReplaceViewModel.Instance.QueryCommand.Execute(true);
                    }
                    secondcount = 1800;
                }
                catch (Exception ex)
                {
                    // A failed pass retries after about 15 ticks, and the view query above stays
                    // skipped afterwards because secondcount is no longer zero.
                    secondcount = 15;
                    ClassLoger.Error("RefMusicState", ex.Message);
                }
                minutecount = 0;

            }
        }

        /// <summary>
        /// Runs synchronously for each GetPageMovieList call and overwrites both the movie list and
        /// the summary counts.
        /// </summary>
        private void RefMovieState(object obj)
        {
            int count = 0;
            _downmovielist = _movieaccess.GetMovieList_sql(0, 1, Global.Instance.StoreId, out count).ToList();
            foreach (var movie in _downmovielist)
            {
                // State 2 means MovieListBool returned false. Otherwise the state is 1 when
                // neither MovieDowndBool check with 0 or 1 is true, and 0 when either is.
                if (MovieInfoViewModel.Instance.MovieListBool(movie.ID))
                {
                    if (!MovieInfoViewModel.Instance.MovieDowndBool(movie.ID, 0) &&
                     !MovieInfoViewModel.Instance.MovieDowndBool(movie.ID, 1))
                    {
                        movie.Movie_State = 1;
                    }
                    else
                    {
                        movie.Movie_State = 0;
                    }
                }
                else
                {
                    movie.Movie_State = 2;
                }
            }
            // LocalMovie counts state-2 movies and LostMovie the rest; for 40 movies with 30 at
            // state 2 the totals shown are 40, 30 and 10.
            ShowMovieCommon.Int.TotalMovie = ValidHelper.ToStr(_downmovielist.Count);

            var T_localMovie = _downmovielist.Where(T => T.Movie_State == 2);
            ShowMovieCommon.Int.LocalMovie = ValidHelper.ToStr(T_localMovie.Count());
            ShowMovieCommon.Int.LostMovie = ValidHelper.ToStr(_downmovielist.Count() - T_localMovie.Count());

            LoadMovie = true;
        }

        /// <summary>
        /// A non-zero group shows the priority panel and starts the priority loop once. Group 0
        /// only clears LoadPriority so that GetList_Bf stops waiting and returns an empty page.
        /// </summary>
        public void GetPrirorityList_no(int groupid)
        {
            try
            {
                if (groupid != 0)
                {
                    MainWindowViewModel.Instance.IsPriorityMusic = Visibility.Visible;
                    if (!OneLoad)
                    {
                        Thread GetPriortlist = new Thread(GetPriortList)
                        {
                            IsBackground = true
                        };
                        GetPriortlist.Start(groupid);

                    }
                    
                }
                else
                {
                    LoadPriority = false;
                    Common.com.ClassLoger.DEBUG("CloudClient", "当前用户不拥有对应的组");
                }
            }
            catch (Exception ex)
            {
                Common.com.ClassLoger.Error("CloudClient", new string[] { "MusicStateList:GetPrirorityList_no", ex.Message });
            }

        }

        /// <summary>
        /// 从云平台获取优先下载列表
        /// </summary>
        /// <param name="groupid"></param>
        public void GetPriortList(object groupid)
        {
            // Set from inside the new thread, so the OneLoad check in GetPrirorityList_no only
            // sees it after this loop has started.
            OneLoad = true;
            // Starting at the interval makes the first tick (1801) fetch after about one second,
            // then again after every 1800 ticks.
            int secondcount = 1800;//间隔
            
            while (isWork)
            {
                Thread.Sleep(1000);
                secondcount++;
                if (secondcount >= 1800)
                {
                    secondcount = 0;
                    try
                    {
                        _prioritynolist = _access.GetPriorityDic(ValidHelper.ToStr(groupid));
                        // Cleared whether the fetch succeeds or throws, which releases any caller
                        // blocked in GetList_Bf.
                        LoadPriority = false;
                        _totle = _prioritynolist.Count();
                    }
                    catch (Exception ex)
                    {
                        LoadPriority = false;
                        ClassLoger.Error("CloudClient", new string[] { "MusicStateList:GetPriortList", ex.Message });
                    }
                }
            }
        }


        /// <summary>
        /// Returns one 1-based page of priority songs keyed by Music_id parsed to int (-1 when
        /// unparsable), with count set to the full list size.
        /// </summary>
        public Dictionary<int, PriorityMusic> GetList_Bf(int type, int index, int size, out int count)
        {
            // Blocks the calling thread, checking once a second, until GetPriortList has finished
            // a fetch attempt or the user is found to have no group.
            while (LoadPriority)
            {
                System.Threading.Thread.Sleep(1000);
            }

            count = 0;
            var result = new Dictionary<int, PriorityMusic>();
            List<PriorityMusic> list_source = new List<PriorityMusic>();
            // An empty or missing priority list gives an empty page with count left at 0.
            if (_prioritynolist == null || _prioritynolist.Count <= 0)
            {
                return result;
            }
            if (_prioritynolist!=null && _prioritynolist.Count>0)
            {
                 list_source = _prioritynolist.Values.ToList();
            }
           
            count = _prioritynolist.Count;

            // Example with 25 songs and size 10: index 3 starts at 20, max stays 25, and items 20
            // to 24 are returned; index 4 starts at 30 and returns nothing.
            if ((index - 1) * size <= _prioritynolist.Count)
            {
                int max = _prioritynolist.Count;//当前最大显示数
                if (_prioritynolist.Count > index * size)
                {
                    max = index * size;
                }
                for (int j = (index - 1) * size; j < max; j++)
                {
                    result.Add(ValidHelper.TryToInt(list_source[j].Music_id, -1), list_source[j]);
                }
            }
            return result;
        }

        /// <summary>
        /// 从查询列表中获取歌曲
        /// </summary>
        /// <param name="type">0新歌 1已换</param>
        /// <param name="index">第几页</param>
        /// <param name="size">每页显示几条</param>
        /// <param name="lname">语言</param>
        /// <param name="theme">主题</param>
        /// <param name="btime">更新时间 开始</param>
        /// <param name="etime">更新时间 结束</param>
        public Dictionary<int, ShowMusic> GetList(int type, int index, int size,
            string lname, string theme, DateTime? btime, DateTime? etime, int isoften, int sort,
            int state, int newsong, string DescKey, out int count, int newmusictype = 0)
        {

            // type picks the source (0 new, 1 replaced, 2 rank); any other type, or an empty
            // source, gives an empty page and count 0.
            count = 0;
            var result = new Dictionary<int, ShowMusic>();
            List<ShowMusic> list_source = null;
            if (_newlist != null && _newlist.Count > 0 && type == 0)
            {
                // newmusictype 0 pages the featured new songs; any other value pages the
                // non-featured ones built in RefMusicState.
                if (newmusictype == 0)
                {
                    list_source = _newmusiclist;
                }
                else
                {
                    list_source = _cloudmusiclist;
                }
            }
            if (_replacelist != null && _replacelist.Count > 0 && type == 1)
            {
                list_source = _replacelist.Values.ToList();
            }
            if (_ranklist != null && _ranklist.Count > 0 && type == 2)
            {
                list_source = _ranklist.Values.ToList();
            }
            if (list_source == null || list_source.Count <= 0)
            {
                return result;
            }

            // count is the size after filtering and sorting, not the size of the source list.
            List<ShowMusic> list = GetList(lname, theme, btime, etime, isoften, sort, state, newsong, DescKey, list_source);
            count = list.Count;

            // Same 1-based paging as GetList_Bf: index 2 with size 20 over 45 songs takes
            // positions 20 to 39.
            if ((index - 1) * size <= list.Count)
            {
                int max = list.Count;//当前最大显示数
                if (list.Count > index * size)
                {
                    max = index * size;
                }
                for (int j = (index - 1) * size; j < max; j++)
                {
                    // The indexer is used, so songs sharing a number (or several unparsable
                    // numbers, all -1) overwrite one another and the page can hold fewer than size
                    // entries.
                    result[ValidHelper.TryToInt(list[j].Music_No, -1)] = list[j];
                }
            }
            return result;
        }

        //排序： 时间（近期在首位），是否常点，更新时间降
        private List<ShowMusic> GetList(string lname, string theme, DateTime? btime, DateTime? etime, int isoften, int sort,
             int state, int newsong, string DescKey, List<ShowMusic> list_source)
        {
            List<ShowMusic> list = new List<ShowMusic>();
            // ts is the absolute span between btime and etime and only chooses the sort order; the
            // date filter itself uses btime and etime directly.
            TimeSpan ts1 = new TimeSpan(ValidHelper.TryToDateTime(btime).Ticks); TimeSpan ts2 = new TimeSpan(ValidHelper.TryToDateTime(etime).Ticks);
            TimeSpan ts = ts1.Subtract(ts2).Duration();
            // A span of 60 days or less (e.g. 45 days) sorts newest first by Music_Unixtime. A
            // longer span sorts by numeric operation, then Music_Count, then Music_Unixtime, all
            // descending.
            if (ts.Days <= 60)
            {
                // Each empty or -1 argument disables its filter. The date window (btime, etime]
                // applies only when both are given. state keeps songs whose operation matches it
                // and always keeps operation "1". DescKey "" disables the description match.
                list = (from r in list_source
                        where (ValidHelper.IsNull(lname) || (!ValidHelper.IsNull(lname) && r.Music_Language == lname)) &&
                        (ValidHelper.IsNull(theme) || (!ValidHelper.IsNull(theme) && r.Music_Type.Contains(theme))) &&
                        (isoften == -1 || (isoften == 0 && r.Music_IsOften) || (isoften == 1 && !r.Music_IsOften) || (isoften == 2 && r.Music_IsHd == "高清")) &&
                        ((btime == null || etime == null) || ((btime != null && etime != null) && ValidHelper.TryToDateTime(r.Music_LastVersionDate) > btime &&
                        ValidHelper.TryToDateTime(r.Music_LastVersionDate) <= etime)) &&
                        (!_blacksingerlist.ContainsKey(r.Music_SingerNameTwo) && !_blacksingerlist.ContainsKey(r.Music_SingerName) && !_blacksingerlist.ContainsKey(r.Music_SingerNameFour) && !_blacksingerlist.ContainsKey(r.Music_SingerNameThree)) &&
                        (state == -1 || ValidHelper.ToStr(state) == r.Operation || r.Operation == "1") &&
                        (newsong == -1 || (newsong == 1 && r.Music_IsNew) || (newsong == 0 && !r.Music_IsNew)) &&
                         (DescKey == "" || r.MusicDesc.Equals(DescKey)) && (!_blacklist.ContainsKey(r.Music_No))
                        orderby r.Music_Unixtime descending
                        select r).ToList();
            }
            else
            {
                // Same filter as above; only the ordering differs.
                list = (from r in list_source
                        where (ValidHelper.IsNull(lname) || (!ValidHelper.IsNull(lname) && r.Music_Language == lname)) &&
                        (ValidHelper.IsNull(theme) || (!ValidHelper.IsNull(theme) && r.Music_Type.Contains(theme))) &&
                        (isoften == -1 || (isoften == 0 && r.Music_IsOften) || (isoften == 1 && !r.Music_IsOften) || (isoften == 2 && r.Music_IsHd == "高清")) &&
                        ((btime == null || etime == null) || ((btime != null && etime != null) && ValidHelper.TryToDateTime(r.Music_LastVersionDate) > btime &&
                        ValidHelper.TryToDateTime(r.Music_LastVersionDate) <= etime)) &&
                        (!_blacksingerlist.ContainsKey(r.Music_SingerNameTwo) && !_blacksingerlist.ContainsKey(r.Music_SingerName) && !_blacksingerlist.ContainsKey(r.Music_SingerNameFour) && !_blacksingerlist.ContainsKey(r.Music_SingerNameThree)) &&
                        (state == -1 || ValidHelper.ToStr(state) == r.Operation || r.Operation == "1") &&
                        (newsong == -1 || (newsong == 1 && r.Music_IsNew) || (newsong == 0 && !r.Music_IsNew)) &&
                        (DescKey == "" || r.MusicDesc.Equals(DescKey)) && (!_blacklist.ContainsKey(r.Music_No))
                        orderby ValidHelper.TryToInt(r.Operation, -1) descending, r.Music_Count descending, r.Music_Unixtime descending
                        select r).ToList();
            }

            return list;
        }

        /// <summary>
        /// Unpaged and unsorted filter. Type 0 uses new songs updated within the last six months,
        /// type 1 the replaced list and type 2 the non-featured new songs; null is returned instead
        /// of an empty list when the source is missing or empty.
        /// </summary>
        public List<ShowMusic> GetList(int type, string lname, string theme, DateTime? btime, DateTime? etime, int isoften)
        {
            List<ShowMusic> list_source = null;
            if (_newlist != null && _newlist.Count > 0 && type == 0)
            {
                long BetweenTime = ValidHelper.TryToUnixTime(DateTime.Now.AddMonths(-6));
                list_source = (from q in _newlist where q.Value.Music_Unixtime > BetweenTime select q.Value).ToList();
            }
            if (type == 2)
            {
                if (_cloudmusiclist != null && _cloudmusiclist.Count > 0)
                {
                    list_source = _cloudmusiclist;
                }
            }
            if (_replacelist != null && _replacelist.Count > 0 && type == 1)
            {
                list_source = _replacelist.Values.ToList();
            }

            if (list_source == null || list_source.Count <= 0)
            {
                return null;
            }
            // Unlike the private overload, there is no state, new-song or description filter here,
            // and HD (isoften 2) means Music_IsHd parses to 1.
            List<ShowMusic> list = (from r in list_source
                                    where (ValidHelper.IsNull(lname) || (!ValidHelper.IsNull(lname) && r.Music_Language == lname)) &&
                                    (ValidHelper.IsNull(theme) || (!ValidHelper.IsNull(theme) && r.Music_Type.Contains(theme))) &&
                                     (isoften == -1 || (isoften == 0 && r.Music_IsOften) || (isoften == 1 && !r.Music_IsOften) || (isoften == 2 && ValidHelper.TryToInt(r.Music_IsHd, -1) == 1)) &&
                                    ((btime == null || etime == null) || ((btime != null && etime != null) && ValidHelper.TryToDateTime(r.Music_LastVersionDate) > btime &&
                                    ValidHelper.TryToDateTime(r.Music_LastVersionDate) <= etime))
                                    && (!_blacksingerlist.ContainsKey(r.Music_SingerNameTwo) && !_blacksingerlist.ContainsKey(r.Music_SingerName) && !_blacksingerlist.ContainsKey(r.Music_SingerNameFour) && !_blacksingerlist.ContainsKey(r.Music_SingerNameThree)) && (!_blacklist.ContainsKey(r.Music_No))
                                    select r).ToList();
            return list;
        }


        /// <summary>
        /// Applies the same filter as the unpaged GetList to the rank list and keeps its ranking
        /// order; type is not read, and a missing rank list gives an empty result rather than null.
        /// </summary>
        public List<ShowMusic> GetRankList(int type, string lname, string theme, DateTime? btime, DateTime? etime, int isoften)
        {
            List<ShowMusic> list_source = _ranklist != null ? _ranklist.Values.ToList() : new List<ShowMusic>();

            List<ShowMusic> list = (from r in list_source
                                    where (ValidHelper.IsNull(lname) || (!ValidHelper.IsNull(lname) && r.Music_Language == lname)) &&
                                    (ValidHelper.IsNull(theme) || (!ValidHelper.IsNull(theme) && r.Music_Type.Contains(theme))) &&
                                    (isoften == -1 || (isoften == 0 && r.Music_IsOften) || (isoften == 1 && !r.Music_IsOften) || (isoften == 2 && ValidHelper.TryToInt(r.Music_IsHd, -1) == 1)) &&
                                    ((btime == null || etime == null) || ((btime != null && etime != null) && ValidHelper.TryToDateTime(r.Music_LastVersionDate) > btime &&
                                    ValidHelper.TryToDateTime(r.Music_LastVersionDate) <= etime))
                                    && (!_blacksingerlist.ContainsKey(r.Music_SingerNameTwo) && !_blacksingerlist.ContainsKey(r.Music_SingerName) && !_blacksingerlist.ContainsKey(r.Music_SingerNameFour) && !_blacksingerlist.ContainsKey(r.Music_SingerNameThree)) && (!_blacklist.ContainsKey(r.Music_No))
                                    select r).ToList();
            return list;
        }

        /// <summary>
        /// 根据云平台下载被禁播歌曲列表，防止替换时替换到相同版本或不想替换的歌曲
        /// </summary>
        private void GetBannedMusic()
        {
            try
            {
                //读取被禁播列表
                string url = _access.GetBannedMusicUrl(Utils.DogName.Trim(), Global.Instance.StoreId, Global.Instance.UID);
                var ss = HttpUtils.Ins.GET(url);
                // The response is read as one song number per line; blank lines are dropped by the
                // split.
                var musicnoList = ss.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                if (musicnoList != null && musicnoList.Count > 0)
                {
                    foreach (var item in musicnoList)
                    {
                        // Lines that are not numbers become -1 and match nothing unless a list
                        // holds a song numbered -1.
                        int musicno = ValidHelper.TryToInt(item, -1);
                        if (_newlist != null && _newlist.Keys.Contains(musicno))
                        {
                            _newlist.Remove(musicno);
                        }
                        if (_replacelist != null && _replacelist.Keys.Contains(musicno))
                        {
                            _replacelist.Remove(musicno);
                        }
                        if (_ranklist != null && _ranklist.Keys.Contains(musicno))
                        {
                            _ranklist.Remove(musicno);
                        }
                    }
                }
                // Stored only after a successful download, so on any failure the previous banned
                // list stays in use for the next KaraokGetMusicList calls.
                _bannedlist = musicnoList;
            }
            catch
            {
            }
        }

        /// <summary>
        /// 根据云平台版本下载热歌榜
        /// </summary>
        private void GetRankMusic()
        {
            try
            {
                // Builds a new rank dictionary from a ranked list of song numbers and swaps it in
                // only if at least one song was resolved.
                string url = _access.GetRankMusicUrl(Utils.DogName.Trim(), Global.Instance.StoreId, Global.Instance.UID);
                var ss = HttpUtils.Ins.GET(url);
                var musicnoList = ss.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                Dictionary<int, ShowMusic> resultList = new Dictionary<int, ShowMusic>();
                int count = 1;
                foreach (var item in musicnoList)
                {
                    string str = item;
                    // \d* always succeeds, so str becomes the leading digits of the line; a line
                    // that starts with a non-digit gives an empty value and -1.
                    Match match = Regex.Match(item, @"\d*");
                    if (match.Success)
                    {
                        str = match.Value;
                    }
                    int _musicno = ValidHelper.TryToInt(str, -1);
                    ShowMusic m = null;
                    // The lookups run in order, so a song in several lists ends up as the
                    // downloaded instance, then the replaced one, then the new one.
                    if (_newlist.ContainsKey(_musicno))
                    {
                        m = _newlist[_musicno];
                    }
                    if (_replacelist.ContainsKey(_musicno))
                    {
                        m = _replacelist[_musicno];
                    }
                    if (_downlist.ContainsKey(_musicno))
                    {
                        m = _downlist[_musicno];
                    }

                    // Songs missing locally are fetched one at a time; numbers that still cannot
                    // be resolved are skipped and do not use up a rank position.
                    if (m == null)
                    {
                        var temp = _access.GetMusicList(ValidHelper.ToStr(_musicno), ClientSettingHelper.Setting.IsNormal);
                        if (temp != null && temp.Keys.Contains(_musicno))
                        {
                            m = temp[_musicno];
                        }
                    }
                    if (m != null)
                    {
                        // No is written onto the shared ShowMusic instance, so the same object in
                        // the new, replaced or downloaded list also shows the rank.
                        m.No = count;
                        resultList[_musicno] = m;
                        count++;
                    }
                }
                if (_ranklist_qk != null && _ranklist_qk.Count > 0)
                {
                    // Numbering for the extra songs is moved back by their count. With 10 ranked
                    // songs count is 11; 3 extra songs then get No 8, 9 and 10, the same numbers
                    // as the last three ranked songs.
                    count -= _ranklist_qk.Count;
                    foreach (var item in _ranklist_qk)
                    {
                        ShowMusic m = null;
                        if (_newlist.ContainsKey(item))
                        {
                            m = _newlist[item];
                        }
                        if (_replacelist.ContainsKey(item))
                        {
                            m = _replacelist[item];
                        }
                        if (_downlist.ContainsKey(item))
                        {
                            m = _downlist[item];
                        }
                        if (m == null)
                        {
                            var temp = _access.GetMusicList(ValidHelper.ToStr(item), ClientSettingHelper.Setting.IsNormal);
                            if (temp != null && temp.Keys.Contains(item))
                            {
                                m = temp[item];
                            }
                        }
                        if (m != null)
                        {
                            // Gives the extra songs a very large download count on the shared
                            // instance; an extra song that is already ranked is overwritten with
                            // its new No.
                            m.Music_DownLoadCount = 9999999;
                            m.No = count;
                            resultList[item] = m;
                            count++;
                        }
                    }
                }
                // An empty result, or any exception, leaves the previous rank list in place.
                if (resultList != null && resultList.Count > 0)
                {
                    _ranklist = resultList;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 查询状态列表
        /// </summary>
        /// <param name="pagesiz">每页记录数</param>
        /// <param name="pageindex">页码</param>
        /// <param name="pagecount">返回总记录数（仅第一页）</param>
        /// <param name="type">类型。 0(表示缺失列表) 2(本地已有列表) 其他 全部列表</param>
        /// <returns></returns>
        public List<MovieInfo> GetPageMovieList(int pagesiz, int pageindex, out int pagecount, int type)
        {
            // Reloads and reclassifies the whole movie list before every page, so each call
            // reflects the current local state.
            RefMovieState(null);
            List<MovieInfo> _list_source = new List<MovieInfo>();
            // Matches the documented types: 2 keeps only state-2 movies, 0 keeps every other
            // state, and any other value keeps all movies.
            if (type == 2)
            {
                _list_source = _downmovielist.Where(T => T.Movie_State == 2).ToList();
            }
            else if (type == 0)
            {
                _list_source = _downmovielist.Where(T => T.Movie_State != 2).ToList();
            }
            else
            {
                _list_source = _downmovielist;
            }

            pagecount = 0;

            // The total is reported only for page 1; other pages return 0 so the caller must keep
            // the first page's count.
            if (pageindex == 1)
            {
                pagecount = _list_source.Count;
            }

            List<MovieInfo> result = new List<MovieInfo>();
            // Example with 45 movies and pagesiz 20: page 3 covers positions 40 to 44, and a page
            // that starts past the end returns an empty list.
            int max = (pageindex * pagesiz) > _list_source.Count ? _list_source.Count : (pageindex * pagesiz);

            for (int j = (pageindex - 1) * pagesiz; j < max; j++)
            {
                result.Add(_list_source[j]);
            }
            return result;
        }
    }
}
