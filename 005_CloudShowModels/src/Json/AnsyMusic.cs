/*
 * Serializable song record with flat get/set properties: id, number, name, singer, four file
 * names, counts, flags, version text and a Unix time. Several names match those in Music but have
 * other types.
 */
using System;

namespace Cloud.ShowModels.Json
{
    [Serializable]
    public class AnsyMusic
    {
        public int Music_Id { get; set; }
        public int Music_No { get; set; }
        public string Music_Name { get; set; }
        public string Music_Singer { get; set; }
        public string Music_Lname { get; set; }
        public string Music_Normal1 { get; set; }
        public string Music_Normal2 { get; set; }
        public string Music_3d1 { get; set;}
        public string Music_3d2 { get; set; }

        public int Music_DownLoadCount { get; set; }
        public bool Music_IsNew { get; set; }
        public bool Music_IsHD { get; set; }
        /// <summary>
        /// Music_State is a bool here but an int in Music, so copying between the two needs an
        /// explicit mapping.
        /// </summary>
        public bool Music_State { get; set; }
        public string Music_LastVersion { get; set; }
        public string Music_LastVersionDate { get; set; }
        public bool Music_IsOften { get; set; }
        public bool Music_IsReplace { get; set; }
        public long Music_Unixtime { get; set; }
        public string Music_auto { get; set; }
    }
}
