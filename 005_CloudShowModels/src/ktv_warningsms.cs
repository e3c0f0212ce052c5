/*
 * A serializable system-warning record with one auto-property per value and no logic. Codes such
 * as warning, issend and detectors are plain ints that are not range-checked here. indate stays
 * DateTime.MinValue until it is set.
 */
using System;

namespace Cloud.ShowModels
{
    /// <summary>
    /// 系统预警
    /// </summary>
    [Serializable]
    public class ktv_warningsms
    {
        public int id { get; set; }  

        public int ktvid { get; set; }  

        public string dogname { get; set; }  

        public int msgid { get; set; }  

        public string content { get; set; }  

        public string ip { get; set; }  

        public int detectors { get; set; }

        public int warning { get; set; }  

        public string disk { get; set; }  

        public string label { get; set; }  

        public string diskmodel { get; set; } 

        public string descs { get; set; }  

        public int space { get; set; }  

        public DateTime indate { get; set; }  

        public int issend { get; set; }

        public string PhoneName { get; set; }

        public string Phone { get; set; }
    }
}
