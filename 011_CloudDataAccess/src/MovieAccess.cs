/*
 * Fetches movie catalogue data from a remote web service, mirrors parts of it in a local SQL
 * Server or MySQL database, and keeps download and push state in Redis. Each web call builds a
 * parameter list with an "op" name, a Unix time and a random GUID, signs it through
 * HttpUtils.Ins.ParamSign, sends it to an EndPoint address and accepts the reply only when its
 * JSON "code" is 1. The "_sql" readers query the local movie table first and fall back to the
 * matching web call when the query yields no usable data. The Redis methods share the fields below
 * and pair each sorted-set or list entry with a hash or string key that the readers later rebuild
 * from the same pattern.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Cloud.ShowModels;
using Common.com;
using Cloud.ShowModels.Json;
using Common.cache;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;
using System.Data;

namespace Cloud.DataAccess
{
    public class MovieAccess
    {
        /// <summary>
        /// Redis wrappers shared by every Redis method in this class; each write method and its
        /// reader must go through the same wrapper and key pattern to find each other's data.
        /// </summary>
        RedisSortedSet redis_sortedset = new RedisSortedSet(2);
        RedisHash redis_hash = new RedisHash(2);
        RedisList Redis_list = new RedisList(2);
        RedisString Redis_str = new RedisString(2);
        /// <summary>
        /// Used both as the Redis list key and as the prefix of each per-item string key, so a
        /// pushed entry with no "A12" and MovieType "1" lives in list "MoviePush" as
        /// "MoviePush:A12_1".
        /// </summary>
        string MovieDownKey = "MoviePush";

        public MovieAccess()
        {
        }


        /// <summary>
        /// 获取电影列表
        /// </summary>
        /// <param name="size"></param>
        /// <param name="index"></param>
        /// <param name="storeid"></param>
        /// <returns></returns>
        public ObservableCollection<MovieInfo> GetMovieList(int size, int index, int storeid,out int count)
        {
            // Returned even when the request fails, so callers get an empty collection rather than
            // null.
            ObservableCollection<MovieInfo> list = new ObservableCollection<MovieInfo>();
            try
            {
                List<Parameter> lstPar = new List<Parameter>()
                {
                    new Parameter("op","getmovielist"),
                    new Parameter("time",Utils.GetUnixTime()),
                    new Parameter("index",index),
                    new Parameter("size",size),
                    new Parameter("ktvid",storeid),
                    new Parameter("random",Guid.NewGuid())
                };

                string paras = HttpUtils.Ins.ParamSign(lstPar);

                string Url = EndPoint.MovieAddress;

                string rl = HttpUtils.Ins.GET(Url, paras);
                // count is set only after the GET returns; if the GET throws, the catch block sets
                // it instead, so the out parameter is assigned on every path.
                count = 0;
                if (!String.IsNullOrEmpty(rl))
                {
                    JsonResult<MovieInfo> jsonresult = JsonHelper.DeserializeObject<JsonResult<MovieInfo>>(rl);
                    // Any other code, or a missing result, leaves count at 0 and the list empty.
                    if (jsonresult.code == 1 && jsonresult.result != null)
                    {
                        count = jsonresult.result.total;
                        foreach (MovieInfo item in jsonresult.result.matches)
                        {
                            // Only the picture whose Type is 3 becomes PicUrl; items without one
                            // keep whatever PicUrl the JSON gave them.
                            if (item.Movie_picList.Count > 0)
                            {
                                Movie_pic mp = item.Movie_picList.Find(m => m.Type == 3);
                                if (mp != null)
                                {
                                    item.PicUrl = mp.URL;
                                }
                            }
                            list.Add(item);

                        }
                    }
                }
            }
            catch (Exception)
            {
                // Items already added before the exception stay in the returned list, but count is
                // reset to 0.
                count = 0;
                ClassLoger.Error("CloudClient", "MovieAccess:GetMovieList");
            }
            return list;
        }

        /// <summary>
        /// 获取电影资源列表
        /// </summary>
        /// <param name="movieid"></param>
        /// <param name="storeid"></param>
        /// <returns></returns>
        public List<Movie_file> GetMovieFile(int movieid, int storeid,int DownMode=0)
        {
            // Stays empty when the reply is empty, fails to parse or carries a code other than 1.
            List<Movie_file> list = new List<Movie_file>();
            try
            {
                List<Parameter> lstPar = new List<Parameter>()
                {
                    new Parameter("op","getmoviefile"),
                    new Parameter("time",Utils.GetUnixTime()),
                    new Parameter("storeid",storeid),
                    new Parameter("movieid",movieid),
                    new Parameter("validkey",UserValidateInfo.ValidInfo.validkey),
                    new Parameter("random",Guid.NewGuid())
                };

                string paras = HttpUtils.Ins.ParamSign(lstPar);

                string Url = EndPoint.MusicAddress.Replace("http", "https");

                // downmode is appended after ParamSign has built the query string, so it is not
                // among the parameters passed to ParamSign.
                string rl = HttpUtils.Ins.GET(Url, paras + String.Format("&downmode={0}", DownMode));

                if (!String.IsNullOrEmpty(rl))
                {
                    JsonResult<Movie_file> jsonresult = JsonHelper.DeserializeObject<JsonResult<Movie_file>>(rl);
                    if (jsonresult.code == 1)
                    {
                        if (jsonresult.result != null && jsonresult.result.matches != null && jsonresult.result.matches.Count > 0)
                        {
                            list = jsonresult.result.matches;
                        }
                        // A successful reply with no files still yields two placeholder entries,
                        // one of Type 0 and one of Type 1, whose URL is "error", so callers always
                        // see one entry of each type to test.
                        if (list == null || list.Count <= 0)
                        {
                            list = new List<Movie_file>();
                            list.Add(new Movie_file() { Type = 0, URL = "error" });
                            list.Add(new Movie_file() { Type = 1, URL = "error" });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", "MovieAccess:GetMovieFile", ex.ToStr());
            }
            return list;
        }

        /// <summary>
        /// 获取下架电影
        /// </summary>
        /// <returns></returns>
        public List<MovieInfo> GetOffShelf(int storeid)
        {
            List<MovieInfo> list = new List<MovieInfo>();
            try
            {
                List<Parameter> lstPar = new List<Parameter>()
                {
                    new Parameter("op","getoffshelf"),
                    new Parameter("time",Utils.GetUnixTime()),
                    new Parameter("ktvid",storeid),
                    new Parameter("random",Guid.NewGuid())
                };
                string paras = HttpUtils.Ins.ParamSign(lstPar);
                string rl = HttpUtils.Ins.GET(EndPoint.MovieAddress, paras);
                if (!String.IsNullOrEmpty(rl))
                {
                    JsonResult<MovieInfo> jsonresult = JsonHelper.DeserializeObject<JsonResult<MovieInfo>>(rl);
                    if (jsonresult.code == 1 && jsonresult.result != null)
                    {
                        // The service's match list is returned as is, replacing the empty list
                        // created above.
                        list = jsonresult.result.matches;
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", "MovieAccess:GetOffShelf", ex.ToStr());
            }
            return list;
        }

        /// <summary>
        /// 获取电影详情
        /// </summary>
        /// <param name="storeid"></param>
        /// <param name="movieid"></param>
        /// <returns></returns>
        public MovieInfo GetMovieById(int storeid, int movieid)
        {
            // An empty MovieInfo is returned when the call or parsing fails, so callers must not
            // assume the fields are filled.
            MovieInfo model = new MovieInfo();
            try
            {
                List<Parameter> lstPar = new List<Parameter>()
                {
                    new Parameter("op","getmoviebyid"),
                    new Parameter("time",Utils.GetUnixTime()),
                    new Parameter("ktvid",storeid),
                    new Parameter("random",Guid.NewGuid()),
                    new Parameter("movieid",movieid)
                };

                string paras = HttpUtils.Ins.ParamSign(lstPar);

                string rl = HttpUtils.Ins.GET(EndPoint.MovieAddress, paras);

                if (!String.IsNullOrEmpty(rl))
                {
                    JsonResult<MovieInfo> jsonresult = JsonHelper.DeserializeObject<JsonResult<MovieInfo>>(rl);
                    if (jsonresult.code == 1 && jsonresult.result != null)
                    {
                        model = jsonresult.result.matches[0];
                        // Formats the length for display, e.g. a Length of 120 becomes "120分钟".
                        model.SLength = model.Length + "分钟";
                        model.About = "电影简介:" + model.About;

                        foreach (Movie_actor m in model.Movie_actorList)
                        {
                            // Each actor name is followed by a line break and appended to any
                            // Actor text already present, so two actors give "A\r\nB\r\n";
                            // directors are built the same way below.
                            model.Actor = model.Actor + m.Actor + "\r\n";
                        }
                        foreach (Movie_director m in model.Movie_directorList)
                        {
                            model.Director = model.Director + m.Director + "\r\n";
                        }
                        // The picture whose Type is 3 is used when present; otherwise, and when
                        // there are no pictures at all, PicUrl falls back to the bundled local
                        // image path.
                        if (model.Movie_picList.Count > 0)
                        {
                            Movie_pic mp = model.Movie_picList.Find(m => m.Type == 3);
                            if (mp != null)
                            {
                                model.PicUrl = mp.URL;
                            }
                            else
                            {
                                model.PicUrl = "Resource/Images/加载明星图片.png";
                            }

                        }
                        else
                        {
                            model.PicUrl = "Resource/Images/加载明星图片.png";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", "MovieAccess:GetMovieById", ex.ToStr());
            }
            return model;
        }


        /// <summary>
        /// Reports a download record for the movie and user to the service, always with iscanplay
        /// set to 1; returns true only when the reply code is 1, and false on an empty reply,
        /// another code or any exception.
        /// </summary>
        public bool GetMoviDownList(int storeid, int movieid,int userid,int downtype=1)
        {
            MovieInfo model = new MovieInfo();
            try
            {
                List<Parameter> lstPar = new List<Parameter>()
                {
                    new Parameter("op","downrecord"),
                    new Parameter("time",Utils.GetUnixTime()),
                    new Parameter("ktvid",storeid),
                    new Parameter("random",Guid.NewGuid()),
                    new Parameter("movieid",movieid),
                    new Parameter("userid",userid),
                    new Parameter("iscanplay",1),
                    new Parameter("downtype",downtype)
                };

                string paras = HttpUtils.Ins.ParamSign(lstPar);

                string Url = EndPoint.MovieAddress;

                string rl = HttpUtils.Ins.GET(Url, paras);
                if (!String.IsNullOrEmpty(rl))
                {
                    JsonT<int> jsonresult = JsonHelper.DeserializeObject<JsonT<int>>(rl);
                    if (jsonresult.code == 1)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", "MovieAccess:GetMoviDownList", ex.ToStr());
            }
            return false;
        }

        /// <summary>
        /// Sends a batch of local download records in the request body instead of the query string;
        /// only the op, time and random parameters are signed.
        /// </summary>
        public bool PushLocalMoviDownList(List<Movie_json> movielist)
        {
            MovieInfo model = new MovieInfo();
            try
            {
                List<Parameter> lstPar = new List<Parameter>()
                {
                    new Parameter("op","updownrecordcanplay"),
                    new Parameter("time",Utils.GetUnixTime()),
                    new Parameter("random",Guid.NewGuid())
                };

                string paras = HttpUtils.Ins.ParamSign(lstPar);

                string Url = EndPoint.MovieAddress;
                string jsonstring = JsonHelper.SerializeObject(movielist);
                // The JSON text is encoded with the platform's default encoding before posting, so
                // the service must read the body with the same encoding.
                byte[] postData = Encoding.Default.GetBytes(jsonstring);
                string rl = HttpUtils.Ins.POST(Url, paras, postData);
                if (!String.IsNullOrEmpty(rl))
                {
                    JsonT<int> jsonresult = JsonHelper.DeserializeObject<JsonT<int>>(rl);
                    if (jsonresult.code == 1)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", "MovieAccess:GetMoviDownList", ex.ToStr());
            }
            return false;
        }

        /// <summary>
        /// Upserts the trailer and movie file paths for one movie id in the local movie_path table,
        /// branching on the configured database type.
        /// </summary>
        public void InserMoveInfo(int movieid, string phpath, string zppath)
        {
            string strsql;
            SqlParameter[] para;
            if (DataBaseCommon.Int.dbtype == 1)
            {
                // For dbtype 1 the existence check and the insert or update run as one T-SQL
                // batch, so only a single round trip is needed.
                strsql = @"if (select count(*) from movie_path where id=@id)=0 begin insert into movie_path (id,trailer_path,movie_path) values (@id,@ph,@zp) end else begin update movie_path set trailer_path=@ph,movie_path=@zp where id=@id end";
                para = new SqlParameter[]{
                    new SqlParameter("@id",movieid),
                    new SqlParameter("@ph",phpath),
                    new SqlParameter("@zp",zppath)
                };
                DataBaseCommon.Int.ExecuteSql(strsql, para);
                return;
            }

            // The other branch takes two steps: it counts rows for the id, then runs either an
            // update or an insert with the same parameter array.
            MySqlParameter[] parammy = new MySqlParameter[]{
                    new MySqlParameter("@id",movieid),
                    new MySqlParameter("@ph",phpath),
                    new MySqlParameter("@zp",zppath)
                };

            strsql = "select count(*) from movie_path where id=@id";
            DataTable dt = DataBaseCommon.Int.Query(strsql, parammy).Tables[0];
            // A missing table, no rows or a value that TryToInt cannot convert (giving -1) all
            // lead to the insert branch.
            if (dt != null && dt.Rows.Count > 0 && dt.Rows[0][0].TryToInt(-1) > 0)
            {
                strsql = @"update movie_path set trailer_path=@ph,movie_path=@zp where id=@id ";
            }
            else
            {
                strsql = @"insert into movie_path (id,trailer_path,movie_path) values (@id,@ph,@zp)";
            }
            DataBaseCommon.Int.ExecuteSql(strsql, parammy);
        }
        /// <summary>
        /// Returns true whenever the query runs, even if no row exists, in which case both paths
        /// stay empty strings; false means the query threw.
        /// </summary>
        public bool ShowMovieInfo(int movieid, out string phpath, out string zppath)
        {
            phpath = ""; zppath = "";
            try
            {
                string strsql = "select * from movie_path where id=" + movieid;
                DataTable dt = DataBaseCommon.Int.Query(strsql).Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    phpath = dt.Rows[0]["trailer_path"].ToStr();
                    zppath = dt.Rows[0]["movie_path"].ToStr();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 获取电影列表
        /// </summary>
        /// <param name="size"></param>
        /// <param name="index"></param>
        /// <param name="storeid"></param>
        /// <returns></returns>
        public ObservableCollection<MovieInfo> GetMovieList_sql(int size, int index, int storeid, out int count)
        {
            count = 0;
            string strsql = string.Empty;
            ObservableCollection<MovieInfo> list = new ObservableCollection<MovieInfo>();
            if (DataBaseCommon.Int.dbtype == 1)
            {
                // row_number is 1-based, so the page bounds below select rows @b to @e inclusive:
                // index 3 with size 10 gives @b = 21 and @e = 30.
                strsql = " select * from ( select *,row_number() over (order by id desc) as number from movie ) t where t.number between @b and @e;select count(*) from movie";
                if (size == 0)
                {
                    // A size of 0 returns the whole table; the @b and @e parameters are still
                    // passed but the query does not use them.
                    strsql = " select *  from movie order by id desc;select count(*) from movie ";
                }

                SqlParameter[] sqlpara = new SqlParameter[]{
                        new SqlParameter("@b",(index-1)*size+1),
                        new SqlParameter("@e",index*size)
                    };
                DataSet ds = DataBaseCommon.Int.Query(strsql, sqlpara);
                // Both the page and the count are needed; if fewer than two tables come back, the
                // method falls back to the web service version.
                if (ds != null && ds.Tables.Count > 1)
                {
                    // The count comes from the first row of the second table; a value that cannot
                    // be converted gives -1.
                    count = ds.Tables[1].Rows[0][0].TryToInt(-1);
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        list.Add(getmodel(dr));
                    }
                }
                else
                {
                    return GetMovieList(size, index, storeid, out count);
                }
            }
            else
            {
                strsql = @"select * from ( select *,row_number() over (order by id desc) as number from movie ) t where t.number between @b and @e;select count(*) from movie";
                if (size == 0)
                {
                    strsql = @"select *  from movie order by id desc;select count(*) from movie ";
                }
                MySqlParameter[] sqlpara = new MySqlParameter[]{
                        new MySqlParameter("@b",(index-1)*size+1),
                        new MySqlParameter("@e",index*size)
                    };
                DataSet ds = DataBaseCommon.Int.Query(strsql, sqlpara);
                if (ds != null && ds.Tables.Count > 1)
                {
                    count = ds.Tables[1].Rows[0][0].TryToInt(-1);
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        list.Add(getmodel(dr));
                    }
                }
                else
                {
                    return GetMovieList(size, index, storeid, out count);
                }
            }
            return list;
        }

        /// <summary>
        /// 获取电影详情
        /// </summary>
        /// <param name="storeid"></param>
        /// <param name="movieid"></param>
        /// <returns></returns>
        public MovieInfo GetMovieById_sql(int storeid, int movieid)
        {
            string strsql = string.Empty;
            if (DataBaseCommon.Int.dbtype == 1)
            {
                // The Object_id guard makes SQL Server return no result set when the movie table
                // is absent, which sends the call to the web fallback instead of raising an error.
                strsql = @"IF Object_id('movie') is NOT NULL begin select * from movie where id=@id end";
                DataSet ds = DataBaseCommon.Int.Query(strsql, new SqlParameter("@id", movieid));
                DataTable dt = (ds != null && ds.Tables.Count > 0) ? ds.Tables[0] : null;
                if (dt != null && dt.Rows.Count > 0)
                {
                    return getmodel(dt.Rows[0]);
                }
                else
                {
                    return GetMovieById(storeid, movieid);
                }
            }

            strsql = @"select * from movie where id=@id";
            DataTable dt2 = DataBaseCommon.Int.Query(strsql, new MySqlParameter("@id", movieid)).Tables[0];
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                return getmodel(dt2.Rows[0]);
            }
            else
            {
                return GetMovieById(storeid, movieid);
            }
        }

        /// <summary>
        /// Maps a local movie row to MovieInfo; both title fields come from moviename and both
        /// about fields from introduce, and PicUrl and SLength are read from movie_pic_2 and
        /// trailer_time rather than built as in the web version.
        /// </summary>
        private MovieInfo getmodel(DataRow DtRows)
        {

            // Indexing a DataRow by a column name the table lacks throws, so every column named
            // here must exist in the movie table.
            return new MovieInfo()
            {
                ID = DtRows["id"].TryToInt(-1),
                Title = DtRows["moviename"].ToStr(),
                movie_Title = DtRows["moviename"].ToStr(),
                PicUrl = DtRows["movie_pic_2"].ToStr(),
                Director = DtRows["directors"].ToStr(),
                Type = DtRows["movietype"].ToStr(),
                Actor = DtRows["actors"].ToStr(),
                SLength = DtRows["trailer_time"].ToStr(),
                About = DtRows["introduce"].ToStr(),
                movie_about = DtRows["introduce"].ToStr()
            };
        }

        /// <summary>
        /// Returns whatever DataBaseCommon.Int.Exists reports for a count over the movie table; the
        /// info log and the final false are reached only after that call throws.
        /// </summary>
        public bool ExistsMovieTable()
        {
            try
            {
                string strsql = "select count(*) from movie";
                return DataBaseCommon.Int.Exists(strsql);

            }
            catch (Exception)
            {
                ClassLoger.Error("ShowMovieCount", "表不存在");
            }
            ClassLoger.Info("ShowMovieCount", "Movie表不存在或无数据");
            return false;
        }

        /// <summary>
        /// Adds the movie id to the sorted set with orderid as its score, so readers get ids
        /// ordered by orderid; any exception is swallowed and reported as false.
        /// </summary>
        public bool InsertMovieListToRedis(string key,string movieid,int orderid)
        {
            try
            {
                redis_sortedset.zadd(key, movieid, orderid);
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }
        /// <summary>
        /// Unlike the insert above, exceptions from the removal are not caught here.
        /// </summary>
        public bool RemoveMovieListFromRedis( string key, string movieid)
        {
            return redis_sortedset.zrem(key, movieid);
        }

        /// <summary>
        /// Stores one movie as a hash under "movie:{MovieID}" with fields info, pic and file, each
        /// holding JSON; GetRedisInfoById reads this pattern when Type is 1.
        /// </summary>
        public bool InsertMovieInfoToRedis(Moviedetail movie, Movie_PicInfo pic, Movie_FileInfo file)
        {
            Dictionary<string,string> Dic=new Dictionary<string,string>();
            Dic.Add("info", JsonHelper.SerializeObject(movie));
            Dic.Add("pic", JsonHelper.SerializeObject(pic));
            Dic.Add("file", JsonHelper.SerializeObject(file));
            string key = string.Format("movie:{0}", movie.MovieID);
            return redis_hash.hmset(key, Dic);
        }
        public bool DeleteMovieInfoToRedis(string key)
        {
            return redis_hash.Del(key);
        }
        public bool ExistHashKey(string key)
        {
            return redis_hash.Exists(key);
        }

        /// <summary>
        /// Records a downloaded file in the hash "movie_{ID}", the pattern GetRedisInfoById uses
        /// for Type 0, keeping info plus a separate field for each file kind.
        /// </summary>
        public bool InsertDownMovie(MovieInfo movie,Movie_file mf,int type)
        {
            string key = string.Format("movie_{0}", movie.ID);
            try
            {
                string value = JsonHelper.SerializeObject(mf);
                // For an existing hash, all current fields are read back and rewritten, so fields
                // such as IsOff and the other file kind are kept.
                if (redis_hash.Exists(key))
                {
                    Dictionary<string, string> dic = redis_hash.hgetall(key);
                    string field = "zhengpian";
                    // In this branch any type other than 1 writes the zhengpian field.
                    if (type == 1)
                    {
                        field = "pianhua";
                    }
                    dic["info"] = JsonHelper.SerializeObject(movie);
                    dic[field] = value;

                    return redis_hash.hmset(key, dic);
                }
                else
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("info", JsonHelper.SerializeObject(movie));
                    // In this branch only types 0 and 1 add a file field; another type stores info
                    // and IsOff alone.
                    if (type == 0)
                    {
                        dic.Add("zhengpian", value);
                    }
                    if (type == 1)
                    {
                        dic.Add("pianhua", value);
                    }
                    // IsOff starts empty on new hashes; InsertOffMovieTime later sets it to a
                    // time.
                    dic.Add("IsOff", string.Empty);
                    return redis_hash.hmset(key, dic);
                }
            }
            catch(Exception ex)
            {
                ClassLoger.Error("CloudClient", "movieaccess.InsertDownMovie", ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Sets only the IsOff field of the given hash and returns the wrapper's hset result.
        /// </summary>
        public int InsertOffMovieTime(string key,string time)
        {
            return redis_hash.hset(key, "IsOff", time);
        }

        /// <summary>
        /// Builds a map from movie id to that movie's hash fields: Type 0 walks the "moviedown"
        /// sorted set with movie_ hashes, Type 1 walks "movielist" with movie: hashes.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetDownMovie(int Type=0)
        {
            Dictionary<string, Dictionary<string, string>> dic=new Dictionary<string, Dictionary<string, string>>();
            // A range of 0 to -1 reads the whole sorted set in score order; for Type 1 this first
            // result is replaced by the next read.
            List<string> keylist = redis_sortedset.zrang("moviedown", 0, -1);
            if(Type==1)
            {
                keylist = redis_sortedset.zrang("movielist", 0, -1);
            }
            foreach (string key in keylist)
            {
                Dictionary<string,string> dicval= GetRedisInfoById(key,Type);
                // Ids whose hash is missing or empty are left out of the result.
                if (dicval != null && dicval.Count > 0)
                {
                    dic.Add(key, dicval);
                }
            }
            return dic;
        }

        /// <summary>
        /// Picks the hash key pattern matching the writer: "movie_{0}" for InsertDownMovie data,
        /// "movie:{0}" when Type is 1 for InsertMovieInfoToRedis data.
        /// </summary>
        public Dictionary<string,string> GetRedisInfoById(string id,int Type=0)
        {
            string key = "movie_{0}";
            if (Type == 1)
            {
                key = "movie:{0}";
            }
            Dictionary<string, string> dic = new Dictionary<string, string>();

           return redis_hash.hgetall(string.Format(key, id));
        }

        /// <summary>
        /// Converts a MovieInfo and its file list into the three objects InsertMovieInfoToRedis
        /// stores under "movie:{ID}".
        /// </summary>
        public void AddRedisMovieInfo(MovieInfo item, List<Movie_file> listfile)
        {

            Moviedetail md = new Moviedetail();

            Movie_PicInfo p = new Movie_PicInfo();
            Movie_FileInfo f = new Movie_FileInfo();
            md.MovieID = item.ID;
            md.MovieActor = item.Movie_actorList;
            md.MovieDirectorName = item.Movie_directorList;
            md.MovieName = item.Title;
            md.MoviePrice = item.Price.ToStr();
            md.MovieRegion = item.Zone;
            md.MovieRepeatTime = item.Watchtime;
            md.MovieReview = item.About;
            md.MovieTime = item.Pre_Date;
            md.MovieTimeDuration = item.Length;
            md.MovieType = item.Type;
            md.MovieOrder = item.Morder;
            foreach (Movie_pic mp in item.Movie_picList)
            {
                // Only picture Types 1 and 2 are kept; if several pictures share a type, the last
                // one wins.
                switch (mp.Type)
                {
                    case 1:
                        p.shouye = mp.URL;
                        break;
                    case 2:
                        p.xiangxi = mp.URL;
                        break;
                }
            }
            foreach (Movie_file mf in listfile)
            {
                switch (mf.Type)
                {
                    case 0://正片
                        // File lengths that cannot be converted become -1; as with pictures, a
                        // later file of the same type overwrites an earlier one.
                        md.MovieFileLength = mf.Length.TryToInt(-1);
                        f.zhengpian = mf.Ktvsavepath;
                        break;
                    case 1://片花
                        md.MoviePreFileLength = mf.Length.TryToInt(-1);
                        f.pianhua = mf.Ktvsavepath;
                        break;
                }
            }

            // Only the Redis write is guarded; exceptions while building the objects above reach
            // the caller.
            try
            {
                this.InsertMovieInfoToRedis(md, p, f);
                ClassLoger.Info("CloudIISService", "DataAccesss:MovieAccess", "数据写入成功");
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudIISService", "DataAccesss:MovieAccess", ex.ToStr());
            }
        }

        /// <summary>
        /// Keeps one list entry and one string per no and MovieType pair: the LRem before the LPush
        /// puts the key at the head of the list, and the value is stored separately under that same
        /// key.
        /// </summary>
        public void AddPushDown(string no, string value, string MovieType)
        {
            Redis_list.LRem(MovieDownKey, MovieDownKey+":" + no + "_" + MovieType);
            Redis_list.LPush(MovieDownKey, MovieDownKey + ":" + no + "_" + MovieType);
            Redis_str.set(MovieDownKey + ":" + no + "_" + MovieType, value);
        }
        public List<string> GetPushDownList()
        {
            List<string> sl=new List<string>();
            // LRange 0 to -1 returns the full list, and with LPush the most recently added key
            // comes first, so values are returned in that order.
            List<string> ls=Redis_list.LRange(MovieDownKey,0,-1);
            if(ls!=null&&ls.Count>0)
            {
                foreach (string str in ls)
                {
                    sl.Add(Redis_str.get(str));
                }
            }
            return sl;
        }
        /// <summary>
        /// Removes both halves that AddPushDown wrote, the list entry and its string, so
        /// GetPushDownList no longer returns it.
        /// </summary>
        public void DelPushDown(string no,string MovieType)
        {
            Redis_list.LRem(MovieDownKey,MovieDownKey+":" + no + "_" + MovieType);
            Redis_str.Del(MovieDownKey + ":" + no + "_" + MovieType);
        }
    }
}
