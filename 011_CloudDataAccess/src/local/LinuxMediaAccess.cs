/*
 * Pushes singer and song records to a Linux playback system over HTTP at EndPoint.LinuxMuiscAPI,
 * and asks it to delete media or load a batch file. addmedias first sends each singer through
 * addactors and then posts the song, serializing each record from a string dictionary into a JSON
 * body. These two methods return 1 or 0. delmedias and pushmusicrecord send a GET and return 1
 * whatever the reply.
 */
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
            // Returns 1 when the box answered the POST, 0 when it could not be reached or the POST
            // threw. Failures also appear in the error log.
            try
            {
                ClassLoger.DEBUG("LinuxMediaAccess", new string[] { "addactors", string.Format("启动加歌星,歌星编号{0}", s.Singer_Id) });
                // The variable holds a JSON object, not SQL; its keys are the field names posted
                // to sql/addActor, each value passed through ToStr.
                string sql = JsonHelper.SerializeObject(new Dictionary<string, string> {
                    { "actor_no", s.Singer_Id.ToStr() }, { "actor_name", s.Singer_Name.ToStr() }, { "actor_typename", s.Singer_TypeName.ToStr() },
                    { "actor_jianpin", s.Singer_JianPin.ToStr() }, { "actor_pinyin", s.Singer_PinYin.ToStr() } });
                ClassLoger.DEBUG("加歌歌星内容", sql);
                // Only a null reply counts as failure; any non-null reply text returns 1 without
                // being inspected.
                if (HttpUtils.Ins.POST(string.Format("{0}/sql/addActor", EndPoint.LinuxMuiscAPI), sql) == null)
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("LinuxMediaAccess", new string[] { "addactors", string.Format("加歌星失败,歌星编号{0}", s.Singer_Id) + ex.Message });
                return 0;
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
                // Singers are pushed one POST each before the song. A failed singer stops the song,
                // so no song refers to a singer the box lacks. A null slist skips this step.
                if (slist != null)
                {
                    foreach (var item in slist)
                    {
                        // Singers already sent before a failing one stay on the box, because
                        // nothing is rolled back.
                        if (addactors(item) == 0)
                        {
                            return 0;
                        }
                    }
                }
                // Music_IsNew is a bool sent as "1" or "0"; groupid and savepath come from the
                // caller rather than from the Music object, with savepath sent as filename and
                // Music_No as serialno.
                string sql = JsonHelper.SerializeObject(new Dictionary<string, string> {
                    { "iname", music.Music_Caption.ToStr() }, { "lname", music.Music_Language.ToStr() },
                    { "type1", music.Music_3d1.ToStr() }, { "type2", music.Music_3d2.ToStr() }, { "jianpin", music.Music_JianPin.ToStr() },
                    { "pinyin", music.Music_PinYin.ToStr() }, { "sname1", music.Music_SingerName.ToStr() },
                    { "sname2", music.Music_SingerNameTwo.ToStr() }, { "sname3", music.Music_SingerNameThree.ToStr() },
                    { "sname4", music.Music_SingerNameFour.ToStr() }, { "volume", music.Music_Volume.ToStr() },
                    { "stroke", music.Music_Stroke.ToStr() }, { "bihua", music.Music_Bihua.ToStr() },
                    { "ztrack", music.Music_ZTrack.ToStr() }, { "ytrack", music.Music_YTrack.ToStr() },
                    { "isnew", music.Music_IsNew ? "1" : "0" }, { "ltype", music.Music_LanguageType.ToStr() },
                    { "videoformat", music.Music_VideoFormat.ToStr() }, { "audioformat", music.Music_AudioFormat.ToStr() },
                    { "videotype", music.Music_VideoType.ToStr() },
                    { "groupid", groupid.ToStr() }, { "filename", savepath.ToStr() }, { "serialno", music.Music_No.ToStr() }, { "lyric", music.Music_Lyric.ToStr() } });
                ClassLoger.DEBUG("加歌内容", sql);
                // Same rule as addactors: a null reply returns 0 and anything else counts as
                // success.
                if (HttpUtils.Ins.POST(string.Format("{0}/sql/addMusic", EndPoint.LinuxMuiscAPI), sql) == null)
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("LinuxMediaAccess", new string[] { "addMusic", "加歌失败" + ex.Message });
                return 0;
            }
            return 1;
        }
        /// <summary>
        /// 删除Linux歌曲
        /// </summary>
        public int delmedias(int mediaid)
        {
            // There is no try block, so an exception from the request reaches the caller, while
            // any reply, including null, still returns 1.
            HttpUtils.Ins.GET(string.Format("{0}/medias/delete?Media_ID={1}", EndPoint.LinuxMuiscAPI, mediaid));
            return 1;
        }
        /// <summary>
        /// 发送相应的文件
        /// </summary>
        /// <param name="cloud_pi_file"> 如果htpasswd文件，则通知重启路由</param>
        public int pushmusicrecord(string cloud_pi_file)
        {
            // The reply text is only logged, so the return value of 1 says nothing about whether
            // the batch load succeeded.
            string url = string.Format("{0}/sql/cloud_batch_add?filename={1}", EndPoint.LinuxMuiscAPI, cloud_pi_file);
            var writelist = HttpUtils.Ins.GET(url);
            ClassLoger.Info("CloudIISServices", new string[] { "pushmusicrecord", cloud_pi_file, "执行结果" + writelist });
            return 1;
        }
    }
}
