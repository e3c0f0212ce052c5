/*
 * Holds one process-wide app id and key in static fields. AppID and AppKey return whatever was
 * last stored, and Init replaces both together, so it has to run before any code reads them.
 */
namespace Cloud.ShowModels
{
    public class AuthApp
    {
        private static string _appid = "YOUR_APP_ID";

        public static string AppID
        {
            get
            {
                return AuthApp._appid;
            }
        }

        private static string _appkey = "YOUR_APP_KEY";
        public static string AppKey
        {
            get
            {
                return AuthApp._appkey;
            }
        }

        /// <summary>
        /// 初始化修改appid和appkey
        /// </summary>
        /// <param name="appid"></param>
        /// <param name="appkey"></param>
        public static void Init(string appid, string appkey)
        {
            // Both values are stored as given, with no check for null or empty strings.
            AuthApp._appid = appid;
            AuthApp._appkey = appkey;
        }
    }
}
