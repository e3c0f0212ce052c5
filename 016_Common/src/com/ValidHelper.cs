using System;
using System.Collections;
using System.Data;
using System.Globalization;

namespace Common.com
{
    /// <summary>
    /// 空值安全的类型转换, 转换失败时返回默认值
    /// </summary>
    public static class ValidHelper
    {
        public static string ToStr(this object obj)
        {
            if (obj == null || obj == DBNull.Value)
                return "";
            return obj.ToString();
        }

        public static int TryToInt(this object obj, int def = 0)
        {
            if (obj is bool)
                return (bool)obj ? 1 : 0;
            if (obj is int)
                return (int)obj;
            int i;
            string s = obj.ToStr().Trim();
            if (int.TryParse(s, out i))
                return i;
            double d;
            if (double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d) && d >= int.MinValue && d <= int.MaxValue)
                return (int)d;
            return def;
        }

        public static long TryToLong(this object obj, long def = 0)
        {
            if (obj is bool)
                return (bool)obj ? 1 : 0;
            long l;
            string s = obj.ToStr().Trim();
            if (long.TryParse(s, out l))
                return l;
            double d;
            if (double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d) && d >= long.MinValue && d <= long.MaxValue)
                return (long)d;
            return def;
        }

        public static double TryToDouble(this object obj, double def = 0)
        {
            double d;
            return double.TryParse(obj.ToStr().Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : def;
        }

        public static float TryToFloat(this object obj, float def = 0)
        {
            float f;
            return float.TryParse(obj.ToStr().Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out f) ? f : def;
        }

        public static bool TryToBoolean(this object obj, bool def = false)
        {
            if (obj is bool)
                return (bool)obj;
            string s = obj.ToStr().Trim();
            if (s == "1")
                return true;
            if (s == "0")
                return false;
            bool b;
            return bool.TryParse(s, out b) ? b : def;
        }

        public static DateTime TryToDateTime(this object obj)
        {
            return obj.TryToDateTime(DateTime.MinValue);
        }

        public static DateTime TryToDateTime(this object obj, DateTime def)
        {
            if (obj is DateTime)
                return (DateTime)obj;
            DateTime dt;
            return DateTime.TryParse(obj.ToStr(), out dt) ? dt : def;
        }

        /// <summary>
        /// 时间转 Unix 时间戳(秒)
        /// </summary>
        public static long TryToUnixTime(this DateTime time)
        {
            return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        public static long TryToUnixTime(this DateTime? time)
        {
            return time.HasValue ? time.Value.TryToUnixTime() : 0;
        }

        /// <summary>
        /// null、DBNull、空串、空的数据集合与空字典都视为空
        /// </summary>
        public static bool IsNull(this object obj)
        {
            if (obj == null || obj == DBNull.Value)
                return true;
            if (obj is string)
                return ((string)obj).Length == 0;
            if (obj is DataSet)
                return ((DataSet)obj).Tables.Count == 0;
            if (obj is DataTableCollection)
                return ((DataTableCollection)obj).Count == 0;
            if (obj is DataRowCollection)
                return ((DataRowCollection)obj).Count == 0;
            if (obj is IDictionary)
                return ((IDictionary)obj).Count == 0;
            return false;
        }
    }
}
