/*
 * Serializable result of a login: user id and name, store, speed and music limits, a key, a token,
 * expiry and begin and end times, a count, meal data, group and payment status.
 */
using System;

namespace Cloud.ShowModels.Json
{
    [Serializable]
    public class LoginInfo
    {
        public int uid { get; set; }
        public string uname { get; set; }
        public int maxspeed { get; set; }
        public int storeid { get; set; }
        public int musicauth { get; set; }
        public string validkey { get; set; }
        /// <summary>
        /// These DateTime fields read as DateTime.MinValue if never set.
        /// </summary>
        public DateTime expire { get; set; }
        public DateTime btime { get; set; }
        public DateTime etime { get; set; }
        public int dcount { get; set; }
        /// <summary>
        /// 套餐对应的id 故名
        /// </summary>
        public string meal { get; set; }

        /// <summary>
        /// 1 曲库服务 2 试用曲库 3 闯关模式
        /// </summary>
        public int mealtype { get; set; }
        public string token { get; set; }
        public int groupid { get; set; }
        public int Wpayment { get; set; }
        public string paymentError { get; set; }
    }
}
