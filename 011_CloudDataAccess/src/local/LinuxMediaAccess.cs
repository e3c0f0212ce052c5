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
                string sql = "{\"actor_no\":\"" + s.Singer_Id + "\",\"actor_name\":\"" + s.Singer_Name + "\",\"actor_typename\":\"" + s.Singer_TypeName +
                "\",\"actor_jianpin\":\"" + s.Singer_JianPin + "\",\"actor_pinyin\":\"" + s.Singer_PinYin + "\"}";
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
                string sql = "{\"iname\":\"" + music.Music_Caption + "\",\"lname\":\"" + music.Music_Language +
                    "\",\"type1\":\"" + music.Music_3d1 + "\",\"type2\":\"" + music.Music_3d2 + "\",\"jianpin\":\"" + music.Music_JianPin +
                    "\",\"pinyin\":\"" + music.Music_PinYin + "\",\"sname1\":\"" + music.Music_SingerName +
                    "\",\"sname2\":\"" + music.Music_SingerNameTwo + "\",\"sname3\":\"" + music.Music_SingerNameThree +
                    "\",\"sname4\":\"" + music.Music_SingerNameFour + "\",\"volume\":\"" + music.Music_Volume +
                    "\",\"stroke\":\"" + music.Music_Stroke + "\",\"bihua\":\"" + music.Music_Bihua +
                    "\",\"ztrack\":\"" + music.Music_ZTrack + "\",\"ytrack\":\"" + music.Music_YTrack +
                    "\",\"isnew\":\"" + (music.Music_IsNew ? "1" : "0") + "\",\"ltype\":\"" + music.Music_LanguageType +
                    "\",\"videoformat\":\"" + music.Music_VideoFormat + "\",\"audioformat\":\"" + music.Music_AudioFormat +
                    "\",\"videotype\":\"" + music.Music_VideoType +
                    "\",\"groupid\":\"" + groupid + "\",\"filename\":\"" + savepath + "\",\"serialno\":\"" + music.Music_No + "\",\"lyric\":\"" + music.Music_Lyric + "\"}";
                ClassLoger.DEBUG("加歌内容", sql);
                HttpUtils.Ins.POST(string.Format("{0}/sql/addMusic", EndPoint.LinuxMuiscAPI), sql);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("LinuxMediaAccess", new string[] { "addMusic", "加歌失败" + ex.Message });
            }
            return 1;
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
