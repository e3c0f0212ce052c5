using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace Common.com
{
    /// <summary>
    /// JSON 序列化 (JavaScriptSerializer: 对象为 Dictionary&lt;string,object&gt;, 数组为 object[]/ArrayList)
    /// </summary>
    public static class JsonHelper
    {
        private static JavaScriptSerializer Create()
        {
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        }

        public static string SerializeObject(object obj)
        {
            return Create().Serialize(obj);
        }

        public static T DeserializeObject<T>(this string json)
        {
            return Create().Deserialize<T>(json);
        }

        public static Dictionary<string, object> DeserializeObject(this string json)
        {
            return (Dictionary<string, object>)Create().DeserializeObject(json); // 数组为 object[] (调用方按 object[] 取)
        }
    }
}
