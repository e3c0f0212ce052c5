/*
 * Fetches music languages and themes from the signed HTTP service at EndPoint.MusicThemeAddress
 * and maps them to numbered display models. It also reads and writes the local Cloud_Theme table,
 * choosing SqlParameter or MySqlParameter from DataBaseCommon.Int.dbtype. Importing deletes any
 * rows with the same name and type before inserting, so one successful import leaves exactly one
 * row for that pair.
 */
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Common.com;
using Common.db;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Cloud.DataAccess
{
    public class MusicThemeAccess
    {
        /// <summary>
        /// 获取曲库语种
        /// </summary>
        /// <returns></returns>
        public List<ShowMusicLanguage> GetMusicLanguageInfo()
        {
            // Only appid and the op are sent; unlike the theme request, no type is sent.
            List<Parameter> pas = new List<Parameter>                
                { 
                    new Parameter("appid", AuthApp.AppID), 
                    new Parameter("op", "getmusiclanguage")                    
                };
            var param = HttpUtils.Ins.ParamSign(pas, AuthApp.AppKey);

            List<ShowMusicLanguage> list = new List<ShowMusicLanguage>();
            string str = HttpUtils.Ins.GET(EndPoint.MusicThemeAddress, param, 5000, null);
            if (!string.IsNullOrEmpty(str))
            {
                JsonResult<CustomType> ja = JsonHelper.DeserializeObject<JsonResult<CustomType>>(str);
                // Any code other than 1, or a missing result, returns an empty list.
                if (ja.code == 1 && ja.result != null && ja.result.matches != null)
                {
                    // Display numbering starts at 1.
                    int num = 1;
                    foreach (var j in ja.result.matches)
                    {
                        list.Add(new ShowMusicLanguage { ID = j.id, Value = j.name, No = num });
                        num++;
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 获取曲库主题
        /// </summary>
        /// <returns></returns>
        public List<ShowMusicTheme> GetMusicShowTheme()
        {
            List<Parameter> pas = new List<Parameter>                
                { 
                    new Parameter("appid", AuthApp.AppID), 
                    new Parameter("op", "getmusicshowtheme"),
                    new Parameter("type",1)
                };
            var param = HttpUtils.Ins.ParamSign(pas, AuthApp.AppKey);

            List<ShowMusicTheme> list = new List<ShowMusicTheme>();
            string str = HttpUtils.Ins.GET(EndPoint.MusicThemeAddress, param, 5000, null);
            if (!string.IsNullOrEmpty(str))
            {
                JsonResult<CustomType> ja = JsonHelper.DeserializeObject<JsonResult<CustomType>>(str);
                if (ja.code == 1 && ja.result != null && ja.result.matches != null)
                {
                    int num = 1;
                    foreach (var j in ja.result.matches)
                    {
                        // ThemeType holds the server type as a string; karaok_ImportShowTheme
                        // later stores it in the type column.
                        list.Add(new ShowMusicTheme { ID = j.id, Value = j.name, ThemeType = ValidHelper.ToStr(j.type), No = num });
                        num++;
                    }
                }
            }
            return list;
        }

        #region 本地曲库主题操作

        /// <summary>
        /// 获取本地曲库主题
        /// </summary>
        /// <param name="type">1主题 2语种</param>
        /// <returns></returns>
        public DataTable karaok_GetLocalMusicShowTheme(string type)
        {
            // The trailing space keeps the appended where clause separate from the table name.
            string sql = "SELECT showId,name,type FROM Cloud_Theme ";
            // A null or empty type skips the filter and returns every row.
            if (!string.IsNullOrEmpty(type))
            {
                sql += "where type=@type";
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    return DataBaseCommon.Int.Query(sql, new SqlParameter("@type", type)).Tables[0];
                }
                return DataBaseCommon.Int.Query(sql, new MySql.Data.MySqlClient.MySqlParameter("@type", type)).Tables[0];
            }
            return DataBaseCommon.Int.Query(sql).Tables[0];
        }
        /// <summary>
        /// 导入GetMusicShowTheme数据
        /// </summary>
        /// <param name="theme">主题</param>
        /// <returns>操作成功 1 失败 0</returns>
        public int karaok_ImportShowTheme(ShowMusicTheme theme)
        {
            // The delete result is ignored; its only purpose is to clear existing copies so
            // repeated imports do not add duplicates.
            karaok_DelShowTheme(theme.Value, theme.ThemeType);
            string sql = "insert into Cloud_Theme (name,type) values(@name,@type)";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                SqlParameter[] para = new SqlParameter[]
                {
                    new SqlParameter("@name",theme.Value),
                    new SqlParameter("@type",theme.ThemeType)
                };
                // Returns ExecuteSql's affected-row count, which is 1 for a single-row insert.
                return DataBaseCommon.Int.ExecuteSql(sql, para);
            }
            else
            {
                return DataBaseCommon.Int.ExecuteSql(sql, new MySql.Data.MySqlClient.MySqlParameter("@name", theme.Value), new MySql.Data.MySqlClient.MySqlParameter("@type", theme.ThemeType));
            }
        }
        /// <summary>
        /// 删除制定 主题或语种
        /// </summary>
        /// <returns>操作成功 1 失败 0</returns>
        public int karaok_DelShowTheme(string name, string type)
        {
            // Every row matching both name and type is removed, so the count can exceed 1 if
            // duplicates exist.
            string sql = "delete from Cloud_Theme where Name=@name and Type=@type";
            if (DataBaseCommon.Int.dbtype == 1)
            {
                SqlParameter[] para = new SqlParameter[]
                {
                    new SqlParameter("@name",name),
                    new SqlParameter("@type",type)
                    
                };
                return DataBaseCommon.Int.ExecuteSql(sql, para);
            }
            else
            {
                return DataBaseCommon.Int.ExecuteSql(sql, new MySql.Data.MySqlClient.MySqlParameter("@name", name), new MySql.Data.MySqlClient.MySqlParameter("@type", type));
            }
        }

        #endregion
    }
}
