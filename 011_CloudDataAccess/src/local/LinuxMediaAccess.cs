using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Common.com;
using System;
using System.Collections.Generic;
namespace Cloud.DataAccess.local
{
    /// <summary>
    /// Linux下点播系统接口
    /// </summary>
    public class LinuxMediaAccess
    {
        /// <summary>
        /// 添加歌星
        /// </summary>
        public int addactors(Singer s)
        {
            // Always returns 1, whether the POST succeeded or threw. Failures appear only in the
            // error log.
            try
            {
                ClassLoger.DEBUG("LinuxMediaAccess", new string[] { "addactors", string.Format("启动加歌星,歌星编号{0}", s.Singer_Id) });
                // Despite its name, sql holds a JSON body. Every value, including the numeric id,
                // is sent as a quoted string.
                string sql = "{\"actor_no\":\"" + JsonEscape(s.Singer_Id) + "\",\"actor_name\":\"" + JsonEscape(s.Singer_Name) + "\",\"actor_typename\":\"" + JsonEscape(s.Singer_TypeName) +
                "\",\"actor_jianpin\":\"" + JsonEscape(s.Singer_JianPin) + "\",\"actor_pinyin\":\"" + JsonEscape(s.Singer_PinYin) + "\"}";
                ClassLoger.DEBUG("加歌歌星内容", sql);
                HttpUtils.Ins.POST(string.Format("{0}/sql/addActor", EndPoint.LinuxMuiscAPI), sql);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("LinuxMediaAccess", new string[] { "addactors", string.Format("加歌星失败,歌星编号{0}", s.Singer_Id) + ex.Message });
            }
            return 1;
        }
        /// <summary>
        /// 添加歌曲
        /// </summary>
        /// <param name="music"></param>
        /// <param name="slist"></param>
        /// <param name="groupid"></param>
        /// <param name="savepath"></param>
        public int addmedias(Music music, List<Singer> slist, int groupid,string savepath)
        {
            try
            {
                // Singers are pushed one POST each before the song. A failed singer is only logged
                // inside addactors and does not stop the song. A null slist skips this step.
                if (slist != null)
                {
                    foreach (var item in slist)
                    {
                        addactors(item);
                    }
                }
                // isnew is sent as "1" or "0". groupid and savepath go in as the groupid and
                // filename fields.
                string sql = "{\"iname\":\"" + JsonEscape(music.Music_Caption) + "\",\"lname\":\"" + JsonEscape(music.Music_Language) +
                    "\",\"type1\":\"" + JsonEscape(music.Music_3d1) + "\",\"type2\":\"" + JsonEscape(music.Music_3d2) + "\",\"jianpin\":\"" + JsonEscape(music.Music_JianPin) +
                    "\",\"pinyin\":\"" + JsonEscape(music.Music_PinYin) + "\",\"sname1\":\"" + JsonEscape(music.Music_SingerName) +
                    "\",\"sname2\":\"" + JsonEscape(music.Music_SingerNameTwo) + "\",\"sname3\":\"" + JsonEscape(music.Music_SingerNameThree) +
                    "\",\"sname4\":\"" + JsonEscape(music.Music_SingerNameFour) + "\",\"volume\":\"" + JsonEscape(music.Music_Volume) +
                    "\",\"stroke\":\"" + JsonEscape(music.Music_Stroke) + "\",\"bihua\":\"" + JsonEscape(music.Music_Bihua) +
                    "\",\"ztrack\":\"" + JsonEscape(music.Music_ZTrack) + "\",\"ytrack\":\"" + JsonEscape(music.Music_YTrack) +
                    "\",\"isnew\":\"" + (music.Music_IsNew ? "1" : "0") + "\",\"ltype\":\"" + JsonEscape(music.Music_LanguageType) +
                    "\",\"videoformat\":\"" + JsonEscape(music.Music_VideoFormat) + "\",\"audioformat\":\"" + JsonEscape(music.Music_AudioFormat) +
                    "\",\"videotype\":\"" + JsonEscape(music.Music_VideoType) +
                    "\",\"groupid\":\"" + groupid + "\",\"filename\":\"" + JsonEscape(savepath) + "\",\"serialno\":\"" + JsonEscape(music.Music_No) + "\",\"lyric\":\"" + JsonEscape(music.Music_Lyric) + "\"}";
                ClassLoger.DEBUG("加歌内容", sql);
                HttpUtils.Ins.POST(string.Format("{0}/sql/addMusic", EndPoint.LinuxMuiscAPI), sql);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("LinuxMediaAccess", new string[] { "addMusic", "加歌失败" + ex.Message });
                return 0;
            }
            return 1;
        }
        private static string JsonEscape(object value)
        {
            if (value == null) return string.Empty;
            var sb = new System.Text.StringBuilder();
            foreach (char c in value.ToString())
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// 删除Linux歌曲
        /// </summary>
        public int delmedias(int mediaid)
        {
            // There is no try/catch here, so an exception from GET reaches the caller, unlike the
            // add methods. Otherwise it always returns 1.
            HttpUtils.Ins.GET(string.Format("{0}/medias/delete?Media_ID={1}", EndPoint.LinuxMuiscAPI, mediaid));
            return 1;
        }
        /// <summary>
        /// 发送相应的文件
        /// </summary>
        /// <param name="cloud_pi_file"> 如果htpasswd文件，则通知重启路由</param>
        public int pushmusicrecord(string cloud_pi_file)
        {
            // The file name is inserted into the query string without encoding.
            string url = string.Format("{0}/sql/cloud_batch_add?filename={1}", EndPoint.LinuxMuiscAPI, cloud_pi_file);
            // The response is only logged, and the method returns 1 whatever it contains.
            var writelist = HttpUtils.Ins.GET(url);
            ClassLoger.Info("CloudIISServices", new string[] { "pushmusicrecord", cloud_pi_file, "执行结果" + writelist });
            return 1;
        }
    }
}
