/*
 * Decides once, when the singleton is first built, whether music library type conversion is
 * enabled. The Cloud_AppSetting row named 曲库类型 must hold 0, and the version returned by procedure
 * sp_ReadNewKaraokVersion must be at least 5.0.0.41. GetStrChange separately rewrites a string
 * character by character through Word.Instance.WordsConDic.
 */
using GalriLor.Character;
using Common.com;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using Common.db;
using MySql.Data.MySqlClient;

namespace Cloud.DataAccess
{
    public class MusicChanage
    {
        private static MusicChanage _int;
        public static MusicChanage Int
        {
            get
            {
                if (_int == null)
                {
                    _int = new MusicChanage();
                }
                return _int;
            }
        }
        /// <summary>
        /// 是否需要曲库转换；
        /// </summary>

        public bool ChanageBool = false;

        public MusicChanage()
        {
            // Both database reads run inside the constructor, so the first access to
            // MusicChanage.Int queries the database; the version check runs only when the setting
            // passes.
            if (this.GetQukuType("曲库类型"))
            {
                this.ChanageBool = this.GetMusicChange();
            }
        }

        //获取卡拉OK版本
        public string GetKaraokVersion()
        {
            // Returned unchanged when the procedure yields no table or throws, including when the
            // first table has no rows.
            string karaokVersion = "";
            try
            {
                //用sql跑出来的
                string sql = "sp_ReadNewKaraokVersion";
                DataSet ds = DataBaseCommon.Int.Query(sql);
                if (ds != null && ds.Tables.Count > 0)
                {
                    karaokVersion = ds.Tables[0].Rows[0]["KaraokVersion"].ToString();
                }
            }
            catch (Exception)
            {
            }
            return karaokVersion;
        }
        /// <summary>
        /// 该门店需要曲库类型转换，这个选项在数据库有一个设置项，若这里为真，则可以进行曲库类型的转换
        /// </summary>
        /// <param name="Wselect">获取的类型</param>
        /// <returns></returns>
        public bool GetQukuType(string Wselect)
        {
            string userstr = "select Setting_Value from Cloud_AppSetting where Setting_Name=@name";
            // Defaults to 2, so a missing setting row gives false; an unparsable value becomes -1,
            // which also gives false.
            int type = 2;
            DataTable dt = new DataTable();
            // dbtype 1 takes SqlParameter; any other value takes MySqlParameter.
            if (DataBaseCommon.Int.dbtype == 1)
            {
                dt = DataBaseCommon.Int.Query(userstr, new SqlParameter("@name", Wselect)).Tables[0];
            }
            else
            {
                dt = DataBaseCommon.Int.Query(userstr, new MySqlParameter("@name", Wselect)).Tables[0];
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                type = ValidHelper.TryToInt(dt.Rows[0][0], -1);
            }
            // Only the value 0 enables conversion.
            return type == 0;
        }
        /// <summary>
        /// 比较卡拉OK的版本号
        /// 前提：该门店需要曲库类型转换：属性表示是否需要曲库类型转换：如果IsYes==true , 表示 则可以进行 曲库类型的转换
        /// 如果版本大于某个版本，就表示可以进行转换
        /// </summary>
        /// <returns></returns>
        public bool GetMusicChange()
        {
            string neekVersion = "5.0.0.41";
            string karaokVersion = this.GetKaraokVersion();
            // An empty version skips the comparison and yields false.
            if (!ValidHelper.IsNull(karaokVersion))
            {
                Version v1 = new Version(neekVersion);
                Version v2 = new Version(karaokVersion);
                if (v2.CompareTo(v1) >= 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 简繁体转换
        /// </summary>
        /// <param name="strcon"></param>
        /// <returns></returns>
        public string GetStrChange(string strcon)
        {
            try
            {
                // The loop walks the characters of the original string, while strcon itself is
                // rewritten as it goes.
                char[] charr = strcon.ToArray();
                // Single uppercase ASCII letters A-Z are left as they are; every other character
                // is looked up in the dictionary.
                Regex regexZm = new Regex("^[A-Z]+$");
                foreach (var ch in charr)
                {
                    string strcon2 = "";
                    if (!regexZm.IsMatch(ValidHelper.ToStr(ch)))
                    {
                        if (Word.Instance.WordsConDic.Keys.Contains(ValidHelper.ToStr(ch)))
                        {
                            strcon2 = Word.Instance.WordsConDic[ValidHelper.ToStr(ch)];
                        }
                        if (!ValidHelper.IsNull(strcon2))
                        {
                            // Replace swaps every occurrence of the character, so a repeated
                            // character is converted on its first visit.
                            strcon = strcon.Replace(ValidHelper.ToStr(ch), strcon2);
                        }
                    }
                }
            }
            catch
            {
            }
            // If an exception occurs partway through, the string is returned with only the
            // replacements made so far.
            return strcon;
        }
    }
}
