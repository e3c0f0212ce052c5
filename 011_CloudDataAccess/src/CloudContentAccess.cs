/*
 * Serves the cloud client's content and music task data from three sources: signed GET requests to
 * the cloud content and music depot services, the local cloud_tasklist and Cloud_MusicShadow
 * tables, and a Redis hash of history tasks. Database methods build SqlParameter objects when
 * DataBaseCommon.Int.dbtype is 1 and MySqlParameter objects otherwise, so the same SQL text runs
 * on either server. Saving a task or a shadow first deletes any row with the same key and then
 * inserts. GetTaskSave joins the two tables when a task's type is 3. The HTTP methods log failures
 * through ClassLoger and return null or an empty list instead of throwing.
 */
using System;
using System.Data;
using System.IO;
using System.Data.SqlClient;
using System.Collections.Generic;
using Cloud.ShowModels;
using Common.cache;
using System.Web.Script.Serialization;
using Common.com;
using MySql.Data.MySqlClient;
using System.Diagnostics;


namespace Cloud.DataAccess
{
    public class CloudContentAccess
    {

        /// <summary>
        /// Returns null when the reply's code is not 1 or when the request or parsing throws. With
        /// code 1 it returns an object filled from the first match; when the result is null or has
        /// no matches, Content_path is set to "error" instead. Callers must therefore check both
        /// for null and for that marker.
        /// </summary>
        public KtvCloud_Content GetContentInfobyId(int conid)
        {
            string dogname = Utils.DogName.Trim();
            KtvCloud_Content content = null;
            // The current Unix time and a fixed storeid of "0" go into the signed parameters along
            // with the content id.
            long unixtime = Utils.GetUnixTime();
            List<Parameter> listPara = new List<Parameter>();
            listPara.Add(new Parameter("dogname", dogname));
            listPara.Add(new Parameter("storeid", "0"));
            listPara.Add(new Parameter("time", unixtime.ToString()));
            listPara.Add(new Parameter("contentid", Common.com.ValidHelper.ToStr(conid)));
            listPara.Add(new Parameter("op", "getdownloadinfo"));
            string url = HttpUtils.Ins.ParamSign(listPara);
            // Unlike the other requests here, the signed query is appended to the address by hand,
            // and the whole URL is passed to GET.
            url = string.Format("{0}?{1}", EndPoint.CloudContentAddress, url);

            try
            {
                string result = HttpUtils.Ins.GET(url, 5000);
                JavaScriptSerializer jss = new JavaScriptSerializer();
                // The reply is parsed loosely into dictionaries. A missing "code", "result" or
                // "matches" key, or a value of an unexpected type, raises an exception that the
                // catch below turns into a null return.
                Dictionary<string, object> dic = (Dictionary<string, object>)jss.DeserializeObject(result);
                if (dic != null && ValidHelper.TryToInt(dic["code"], -1) == 1)
                {
                    content = new KtvCloud_Content();
                    if (dic["result"] != null)
                    {
                        object[] matches = (object[])((Dictionary<string, object>)dic["result"])["matches"];
                        if (matches.Length > 0)
                        {
                            Dictionary<string, object> dicconent = (Dictionary<string, object>)matches[0];
                            content.Content_id = ValidHelper.TryToInt(dicconent["Content_Id"], -1);
                            content.Content_name = ValidHelper.ToStr(dicconent["Content_Name"]);
                            content.Content_path = ValidHelper.ToStr(dicconent["Content_Path"]);
                        }
                        else
                        {
                            content.Content_path = "error";
                        }
                    }
                    else
                    {
                        content.Content_path = "error";
                    }
                }
            }
            catch (Exception o)
            {
                ClassLoger.Error("CloudClient", new string[]{"CloudContentAccess.GetContentInfobyId",o.Message});
                content = null;
            }
            return content;
        }

        /// <summary>
        /// Asks the music depot for the client's task list; taskid defaults to 0. A code other than
        /// 1 or any exception gives an empty list, so an empty result does not distinguish a
        /// failure from having no tasks.
        /// </summary>
        public List<musictask> GetTaskList(string ver, string dogname, int taskid = 0)
        {
            try
            {

                string address = EndPoint.MusicDepotAddress;
                List<Parameter> listPara = new List<Parameter>{
                new Parameter("op", "getclientmusictasklist"),
                    new Parameter("taskid",taskid),
                    new Parameter("ver", ver),
                    new Parameter("dogname", dogname)
            };
                string url = HttpUtils.Ins.ParamSign(listPara);

                string result = HttpUtils.Ins.GET(address, url);
                // Parse failures thrown by the deserializer end in the catch block and produce the
                // empty list.
                Cloud.ShowModels.Json.JsonT<List<musictask>> apiResult = JsonHelper.DeserializeObject<Cloud.ShowModels.Json.JsonT<List<musictask>>>(result);
                if (apiResult.code == 1)
                {
                    return apiResult.result;
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudEngine", new string[]{"GetTaskList",ex.Message});
            }
            return new List<musictask>();
        }
        /// <summary>
        /// Uses the same request shape as GetTaskList, but with op getmusictasklist and a web flag
        /// of 1, and without version or dog name. Failures are logged under the same "GetTaskList"
        /// label.
        /// </summary>
        public List<musictask> GetTaskModel(int taskid)
        {
            try
            {

                string address = EndPoint.MusicDepotAddress;
                List<Parameter> listPara = new List<Parameter>{
                new Parameter("op", "getmusictasklist"),
                    new Parameter("taskid",taskid),
                    new Parameter("web",1)
            };
                string url = HttpUtils.Ins.ParamSign(listPara);

                string result = HttpUtils.Ins.GET(address, url);
                Cloud.ShowModels.Json.JsonT<List<musictask>> apiResult = JsonHelper.DeserializeObject<Cloud.ShowModels.Json.JsonT<List<musictask>>>(result);
                if (apiResult.code == 1)
                {
                    return apiResult.result;
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudEngine", new string[]{"GetTaskList",ex.Message});
            }
            return new List<musictask>();
        }

        /// <summary>
        /// Redis hash helper for the history tasks; all entries live in the single hash named by
        /// taskkey, with one field per task id.
        /// </summary>
        private RedisHash _rhash = new RedisHash(3);
        private string taskkey = "historytask";

        #region 任务
        /// <summary>
        /// Replaces the cloud_tasklist row for model.taskid: the delete runs first so only one row
        /// exists per task id, then the insert writes it with taskstate 1. On SQL Server the
        /// fileserver column takes model.servertype, while on MySQL it takes the mian argument.
        /// Returns true when the insert affected a row.
        /// </summary>
        public bool TaskSaveSql(musictask model, int mian)
        {
            int rowsAffected = 0;
            DelCloudTask(model.taskid);
            string sql = "insert into cloud_tasklist (taskid,tasksavepath,fileserver,taskfiletype,taskstate,taskname,tasktype,md5) values (@taskid,@tasksavepath,@fileserver,@taskfiletype,@taskstate,@taskname,@tasktype,@md5)";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                SqlParameter[] parameters = {   
                                    new SqlParameter("@taskid", model.taskid),
                new SqlParameter("@tasksavepath",model.taskpath),
                      new SqlParameter("@fileserver",model.servertype),
                      new SqlParameter("@taskfiletype",model.taskfiletype),
                      new SqlParameter("@taskstate",1),
                      new SqlParameter("@taskname",model.taskname),
                      new SqlParameter("@tasktype",model.tasktype),
                       new SqlParameter("@md5",model.filemd5)
                                         };
                rowsAffected = DataBaseCommon.Int.ExecuteSql(sql, parameters);
            }
            else
            {
                MySqlParameter[] parameters = {   
                                    new MySqlParameter("@taskid", model.taskid),
                new MySqlParameter("@tasksavepath",model.taskpath),
                      new MySqlParameter("@fileserver",mian),
                      new MySqlParameter("@taskfiletype",model.taskfiletype),
                      new MySqlParameter("@taskstate",1),
                      new MySqlParameter("@taskname",model.taskname),
                      new MySqlParameter("@tasktype",model.tasktype),
                       new MySqlParameter("@md5",model.filemd5)
                                         };
                rowsAffected = DataBaseCommon.Int.ExecuteSql(sql, parameters);
            }
            return rowsAffected > 0;
        }

        /// <summary>
        /// Returns true only when at least one row was removed, so deleting an absent task yields
        /// false; TaskSaveSql ignores this result.
        /// </summary>
        public bool DelCloudTask(int taskid)
        {
            string sql = "delete from cloud_tasklist where taskid=" + taskid;
            int rowsAffected = DataBaseCommon.Int.ExecuteSql(sql);
            return rowsAffected > 0;
        }

        public DataTable GetAllTaskTable()
        {
            // Reads every row with no filter and returns the first table of the DataSet.
            string sql = "select  * from Cloud_Tasklist";
            DataSet ds = DataBaseCommon.Int.Query(sql);
            return ds.Tables[0];
        }

        /// <summary>
        /// Only servertype, taskpath and filemd5 are filled from the row. taskid and every other
        /// field keep their default values, as do all fields when no row has that task id.
        /// </summary>
        public musictask GetTaskSave(int taskid)
        {
            musictask task = new musictask();
            string sql = "select * from Cloud_Tasklist where taskid=@id";
            DataTable dts = new DataTable();
            if (DataBaseCommon.Int.dbtype == 1)
            {
                dts = DataBaseCommon.Int.Query(sql, new SqlParameter[] { new SqlParameter("@id", taskid) }).Tables[0];
            }
            else
            {
                dts = DataBaseCommon.Int.Query(sql, new MySqlParameter[] { new MySqlParameter("@id", taskid) }).Tables[0];

            }
            if (dts != null && dts.Rows.Count > 0)
            {
                DataRow drs = dts.Rows[0];
                // tasktype is used only to choose the branch below and is not copied onto the
                // result.
                int tasktype = ValidHelper.TryToInt(drs["tasktype"], -1);
                task.servertype = ValidHelper.TryToInt(drs["fileserver"], -1);
                task.taskpath = ValidHelper.ToStr(drs["tasksavepath"]);
                task.filemd5 = ValidHelper.ToStr(drs["md5"]);
                // For type 3, the row's taskname holds a Cloud_MusicShadow shadow number. For
                // example, taskname "42" leads to ShowMusicShadow(42), whose savepath replaces the
                // task path while the md5 from the task row is kept.
                if (tasktype == 3)
                {
                    //影子背景：覆盖的版本存放于 cloud_MusicShadow表
                    int shadow_no = ValidHelper.TryToInt(drs["taskname"], -1);//影子音乐表id
                    //查询影子类型
                    Cloud_MusicShadowModel shmodel = ShowMusicShadow(shadow_no);
                    if (shmodel != null && !ValidHelper.IsNull(shmodel.savepath))
                    {
                        task.taskpath = shmodel.savepath;
                    }
                    else
                    {
                        // Without a shadow row or a savepath, both path and md5 are emptied, so
                        // the caller sees no file for the task.
                        task.taskpath = "";
                        task.filemd5 = "";
                    }
                }
            }
            return task;
        }

        /// <summary>
        /// Returns the first Cloud_MusicShadow row for the shadow number, or null when none exists;
        /// the integer columns are read through TryToInt with -1 as the fallback.
        /// </summary>
        public Cloud_MusicShadowModel ShowMusicShadow(int shadow_no)
        {
            string sql = "select * from Cloud_MusicShadow where shadow_no=@id";
            DataTable dt = new DataTable();
            if (DataBaseCommon.Int.dbtype == 1)
            {
                dt = DataBaseCommon.Int.Query(sql, new SqlParameter[] { new SqlParameter("@id", shadow_no) }).Tables[0];
            }
            else
            {
                dt = DataBaseCommon.Int.Query(sql, new MySqlParameter[] { new MySqlParameter("@id", shadow_no) }).Tables[0];

            }
            if (dt != null && dt.Rows.Count > 0)
            {
                return new Cloud_MusicShadowModel
                {
                    id = ValidHelper.TryToInt(dt.Rows[0]["id"], -1),
                    music_type = ValidHelper.ToStr(dt.Rows[0]["music_type"]),
                    savepath = ValidHelper.ToStr(dt.Rows[0]["savepath"]),
                    Shadow_no = ValidHelper.TryToInt(dt.Rows[0]["shadow_no"], -1)
                };
            }
            return null;
        }

        /// <summary>
        /// Stores model.taskpath and model.Shadowtype under the shadow number parsed from
        /// model.taskname, the same field GetTaskSave reads for type 3 tasks. The delete for that
        /// number runs first, so this method does not add a second row for it. A taskname that is
        /// not a number is passed to TryToInt with -1 as the fallback.
        /// </summary>
        public bool AddMusicShadow(musictask model)
        {
            DelMusicShadow(ValidHelper.TryToInt(model.taskname, -1));
            string sql = "insert into Cloud_MusicShadow (shadow_no,savepath,music_type) values(@no,@savepath,@type)";
            IDataParameter[] parameters = null;
            if (DataBaseCommon.Int.dbtype == 1)
            {
                parameters = new SqlParameter[] { new SqlParameter("@no", ValidHelper.TryToInt(model.taskname, -1)), new SqlParameter("@savepath", model.taskpath), new SqlParameter("@type", model.Shadowtype) };
            }
            else
            {
                parameters = new MySqlParameter[] { new MySqlParameter("@no", ValidHelper.TryToInt(model.taskname, -1)), new MySqlParameter("@savepath", model.taskpath), new MySqlParameter("@type", model.Shadowtype) };
            }
            int rowsAffected = DataBaseCommon.Int.ExecuteSql(sql, parameters);
            return rowsAffected > 0;
        }

        /// <summary>
        /// Parameterised delete by shadow number; returns true when at least one row was removed.
        /// </summary>
        public bool DelMusicShadow(int shadow_no)
        {
            string sql = "delete from Cloud_MusicShadow where shadow_no=@id";
            IDataParameter[] parameters = null;
            if (DataBaseCommon.Int.dbtype == 1)
            {
                parameters = new SqlParameter[] { new SqlParameter("@id", shadow_no) };
            }
            else
            {
                parameters = new MySqlParameter[] { new MySqlParameter("@id", shadow_no) };

            }
            int rowsAffected = DataBaseCommon.Int.ExecuteSql(sql, parameters);
            return rowsAffected > 0;
        }

        public List<MLSShadowModel> GetMLSShadowList(string dogname, string boxver)
        {
            try
            {
                // The running client's version is taken from CloudClient.exe in the application
                // directory and is sent along with the box version given by the caller.
                string ver = FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudClient.exe")).FileVersion;

                string address = EndPoint.MusicDepotAddress;
                List<Parameter> listPara = new List<Parameter>{
               new Parameter("op", "showmlsshadowlist"),
               new Parameter("ver",ver),
               new Parameter("dogname", dogname),
               new Parameter("boxver",boxver)
            };
                string url = HttpUtils.Ins.ParamSign(listPara);

                string result = HttpUtils.Ins.GET(address, url);
                var apiResult = JsonHelper.DeserializeObject<ShowModels.Json.JsonResult<MLSShadowModel>>(result);
                // On code 1, the matches list is returned exactly as received from the service.
                if (apiResult.code == 1)
                {
                    return apiResult.result.matches;
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudIISServer", new string[]{"GetMLSShadowList",ex.Message});
            }
            return new List<MLSShadowModel>();
        }
        #endregion

        #region 历史任务
        /// <summary>
        /// Reads every field of the history hash and deserializes each JSON value into a musictask,
        /// keyed by its field name, which InsertTask sets to the task id. Any exception is
        /// swallowed, so the caller may get an empty dictionary or only the entries read before the
        /// failure.
        /// </summary>
        public Dictionary<string, musictask> GetHistoryTask()
        {
            Dictionary<string, musictask> tasklist = new Dictionary<string, musictask>();

            try
            {
                Dictionary<string, string> dictList = _rhash.hgetall(taskkey);
                foreach (String key in dictList.Keys)
                {
                    var json = dictList[key];
                    tasklist[key] = JsonHelper.DeserializeObject<musictask>(json);
                }
            }
            catch { }

            return tasklist;
        }

        /// <summary>
        /// Serializes the whole task to JSON and writes it into the history hash under its task id
        /// text. Errors are ignored, so a failed write goes unreported.
        /// </summary>
        public void InsertTask(musictask model)
        {
            try
            {
                string json = JsonHelper.SerializeObject(model);
                _rhash.hset(taskkey, ValidHelper.ToStr(model.taskid), json);
            }
            catch { }
        }

        /// <summary>
        /// 通过任务ID获取任务信息
        /// </summary>
        /// <param name="taskid"></param>
        /// <returns></returns>
        public musictask GetTaskInfo(string taskid)
        {
            try
            {
                // The text id is parsed with -1 as the fallback and looked up in cloud_tasklist.
                // GetTaskSave returns a new object even when no row matches, so this method
                // returns null only when the lookup throws.
                var t = GetTaskSave(ValidHelper.TryToInt(taskid,-1));
                if(t != null)
                {
                    return t;
                }
            }
            catch { }

            return null;
        }

        #endregion
    }
}
