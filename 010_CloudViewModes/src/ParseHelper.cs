/*
 * Reads plain-text song and singer package files and turns each usable line into a
 * KaraokImportMedia or KaraokActor model. Each model is handed to subscribers through an event as
 * soon as it is built; no collection is kept here. ParseMusic takes a version from the first line
 * and an update time from the second, parses song lines by position and attaches lyrics from a
 * matching text file in the lyric folder. When the whole file has been read, it raises
 * ParseCompleted. ParseActor skips the first line and maps five fields per line. GetAllFiles
 * separately collects the files under a set of folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Cloud.Foundations;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Cloud.ViewModes.IISService;

namespace Cloud.ViewModes
{
    /// <summary>
    /// 解析歌库包
    /// </summary>
    public sealed class ParseHelper
    {
        #region Event

        /// <summary>
        /// Handlers run synchronously on the parsing thread for each song line; an exception from a
        /// handler is rethrown out of ParseMusic and stops the parse.
        /// </summary>
        public event ParsedMusicHander MusicParsed;
        public event EventHandler<Complete> ParseCompleted;

        /// <summary>
        /// Raises MusicParsed only when there is a subscriber; without one, each parsed model is
        /// dropped.
        /// </summary>
        private void OnMusicParsed(object sender, KaraokImportMedia e)
        {
            if (MusicParsed != null)
            {
                MusicParsed(sender, e);
            }
        }

        public event ParsedActorHander ActorParsed;

        /// <summary>
        /// Called from inside ParseActor's try block, so an exception thrown by an ActorParsed
        /// handler is swallowed there and parsing continues with the next line.
        /// </summary>
        private void OnActroParsed(object sender, KaraokActor e)
        {
            if (ActorParsed != null)
            {
                ActorParsed(sender, e);
            }
        }
        #endregion
        /// <summary>
        /// Maps each file's name, without its folder, to its full path for every file under the
        /// given folders, recursing into subfolders after each folder's own files. Null input gives
        /// an empty dictionary, and paths that are not existing directories are skipped. Keys are
        /// names only, so the same file name in two folders makes Dictionary.Add throw
        /// ArgumentException, which is not caught here.
        /// </summary>
        public Dictionary<string,string> GetAllFiles(string[] paths)
        {
            Dictionary<string, string> list = new Dictionary<string,string>();
            int i = 0;
            if (paths != null)
            {
                for (int j = 0; j < paths.Length; j++)
                {
                        string path = paths[j];
                        // For a path that is not an existing directory this yields an empty array,
                        // so no recursion happens for it.
                        string[] child = Directory.Exists(path) ? Directory.GetDirectories(path) : new string[0];
                      
                        if (Directory.Exists(path))
                        {
                            foreach (string item in Directory.GetFiles(path))
                            {
                                FileInfo file = new FileInfo(item);
                                list.Add(file.Name,file.FullName);
                                i++;
                            }
                            if (child.Length > 0)
                            {
                                // One recursive call handles all subfolders of this path, and its
                                // entries are merged in; a name that is already present throws as
                                // described above.
                                Dictionary<string, string> l = GetAllFiles(child);
                                foreach (var item in l.Keys)
                                {
                                    list.Add(item,l[item]);
                                }
                            }
                        }
                    
                }
            }

            return list;
        }

        /// <summary>
        /// 开始解析歌曲库，放到集合中
        /// </summary>
        /// <param name="path"></param>
        /// <param name="lyric"></param>
        public void ParseMusic(string path, string lyric ,int type)
        {
            // A missing file fails at once with ArgumentException, before any event is raised.
            if (!File.Exists(path))
            {
                throw new ArgumentException("文件路径有误");
            }
            int i = 0;
            string version = string.Empty;
            string updatetime = string.Empty;
            using (StreamReader reader = new StreamReader(path, Encoding.Default))
            {
                string line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    try
                    {
                        i++;
                        KaraokImportMedia model = new KaraokImportMedia();
                        model.Line = line;
                        // The version is the upper-cased first line after the first "KTV":
                        // "KTV2003A" gives "2003A". Without "KTV", IndexOf gives -1, so the text
                        // from index 2 on is taken. An empty result throws, the catch below
                        // rethrows it, and ParseCompleted is not raised.
                        if (i ==1 )
                        {
                            version = line.ToUpper();
                            version = version.Substring(version.IndexOf("KTV") + 3);

                            if (string.IsNullOrEmpty(version))
                            {
                                throw new ArgumentException("歌曲库文件没有版本号");
                            }
                        }
                        // The second line is kept as the update time and is passed on unchanged in
                        // ParseCompleted.
                        if (i ==2)
                        {
                            updatetime = line;
                        }
                        // Only lines that start with this prefix and contain '|' are parsed as
                        // songs; all others, blank lines included, are skipped without an event.
                        if (line.StartsWith("歌曲") )
                        {
                            if (line.Contains('|'))
                            {
                                // Trailing '|' characters are removed first so that empty trailing
                                // fields do not count toward the field checks below; vals[0] holds
                                // the prefix and is not used.
                                line = line.TrimEnd('|');
                                string[] vals = line.Split('|');
                                // Every alternative reduces to vals.Length >= 18. When type is not
                                // 1, vals[18] is also read when present. With exactly 18 fields
                                // the humming value falls back to "0".
                                if (vals.Length >= 18|| vals.Length >= 19 || vals.Length >= 20 || vals.Length >= 21)  
                                {
                                    string SName = vals[1];
                                    string lang = vals[2];
                                    string themes = vals[3];
                                    string singer1 = vals[4];
                                    
                                    if (singer1 != "")
                                    {
                                        // The singer field is a comma list read in fixed groups.
                                        // For any type other than 1 each singer has four items:
                                        // name, type, then the values stored in SJp and SPy. For
                                        // type 1 each singer has two items, name and type.
                                        // Example: "A,1,x,y,B,2,u,v" with type 0 fills singers 1
                                        // and 2. Groups beyond the fourth are ignored.
                                        string[] singerArr = singer1.Split(',');
                                        if (type != 1)//非格式化歌曲
                                        {
                                            if (singerArr.Length % 4 == 0)
                                            {
                                                for (int ii = 0, iLen = singerArr.Length / 4; ii < iLen; ii++)
                                                {
                                                    string sName = singerArr[ii * 4];
                                                    string sType = singerArr[ii * 4 + 1]; 
                                                    string sJp = singerArr[ii * 4 + 2];
                                                    string sPy = singerArr[ii * 4 + 3];
                                                    switch (ii)
                                                    {
                                                        case 0:
                                                            model.SName1 = sName;
                                                            model.SPy1 = sPy;
                                                            model.SJp1 = sJp;
                                                            model.SType1 = sType;
                                                            break;
                                                        case 1:
                                                            model.SName2 = sName;
                                                            model.SPy2 = sPy;
                                                            model.SJp2 = sJp;
                                                            model.SType2 = sType;
                                                            break;
                                                        case 2:
                                                            model.SName3 = sName;
                                                            model.SPy3 = sPy;
                                                            model.SJp3 = sJp;
                                                            model.SType3 = sType;
                                                            break;
                                                        case 3:
                                                            model.SName4 = sName;
                                                            model.SPy4 = sPy;
                                                            model.SJp4 = sJp;
                                                            model.SType4 = sType;
                                                            break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A count that does not split evenly into groups
                                                // marks the model Yellow and appends to ErrMsg, but
                                                // the model is still raised below, with no singer
                                                // fields set.
                                                model.Color = "Yellow";
                                                model.ErrMsg +="歌曲歌星信息有误";
                                            }
                                        }
                                        else if (type == 1)//格式化歌曲
                                        {
                                            if (singerArr.Length % 2 == 0)
                                            {
                                                for (int ii = 0, iLen = singerArr.Length / 2; ii < iLen; ii++)
                                                {
                                                    string sName = singerArr[ii * 2];
                                                    string sType = singerArr[ii * 2 + 1]; 
                                                    switch (ii)
                                                    {
                                                        case 0:
                                                            model.SName1 = sName;
                                                            model.SType1 = sType;
                                                            break;
                                                        case 1:
                                                            model.SName2 = sName;
                                                            model.SType2 = sType;
                                                            break;
                                                        case 2:
                                                            model.SName3 = sName;
                                                            model.SType3 = sType;
                                                            break;
                                                        case 3:
                                                            model.SName4 = sName;
                                                            model.SType4 = sType;
                                                            break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                model.Color = "Yellow";
                                                model.ErrMsg += "歌曲歌星信息有误";
                                            }
                                        }

                                    }

                                    // Only the first two comma-separated themes are stored; any
                                    // further entries fall through the switch.
                                    if (themes != "")
                                    {
                                        string[] themesArr = themes.Split(',');
                                        if (themesArr.Length % 1  == 0)
                                        {
                                            for (int ii = 0, iLen = themesArr.Length / 1; ii < iLen; ii++)
                                            {
                                                string theme = themesArr[ii];
                                                switch (ii)
                                                {
                                                    case 0:
                                                        model.Music_Theme1 = theme;
                                                        break;
                                                    case 1:
                                                        model.Music_Theme2 = theme;
                                                        break;
                                                }
                                            }
                                        }
                                    }


                                    string fileformat = vals[5];
                                    string ztrace = vals[6];
                                    model.Music_ZTrack = ztrace;
                                    string ytrace = vals[7];
                                    model.Music_YTrack = ytrace;
                                    string musicno = vals[8];
                                    string veida = vals[9];
                                    string volVal = vals[10];
                                    string audiodb = vals[11];
                                    string jianpin = vals[12];
                                    string bihua = vals[13];
                                    string bihua2 = vals[14];
                                    string isnewsongval = vals[15];
                                    string HumVal = vals[16]; 
                                    string strzwf ="";
                                    if (vals.Length > 17)
                                    {
                                        strzwf = vals[17];
                                    }
                                    string hanyuval ="";
                                    string pinyin ="";
                                    model.Music_ReplaceDesc = "";
                                    // Only when type is not 1 do the humming value and pinyin come
                                    // from positions 18 and 19. Type 1 always ends with humming
                                    // "0" and empty pinyin.
                                    if (type != 1)
                                    {
                                        hanyuval = vals.Length > 18 ? vals[18] : "";
                                        if (vals.Length > 19)
                                        {
                                            pinyin = vals[19];
                                        }
                                    }
                              
                                    if (string.IsNullOrEmpty(hanyuval))
                                    {
                                        hanyuval = "0";
                                    }

                                    model.Music_Humming = hanyuval;
                                    model.Music_No =musicno;
                                    model.Music_Name = SName;
                                    model.Music_PinYin = pinyin; 
                                  
                                    model.Music_JianPin = jianpin;
                                    model.Music_Language = lang;
                                    model.Music_Format = fileformat;
                                    model.Music_VideoType =veida;
                                    model.Music_AudioType = audiodb;
                                    model.Music_VolumeVal = volVal;
                                    model.Music_Version = version == "" ? "0" : version;
                                    // Positions 13 to 16 go, in that order, to Music_LanguageType,
                                    // Music_Stroke, Music_BiHua and Music_IsNew, as assigned in
                                    // these lines.
                                    model.Music_Stroke = bihua2;
                                    model.Music_BiHua = isnewsongval;
                                    model.Music_IsNew = HumVal;
                                    model.Music_Zwf = strzwf;
                                    model.Music_IsHD ="0";
                                    // The HD flag is a case-sensitive substring test on the song
                                    // name.
                                    if (SName.Contains("HD"))
                                    {
                                        model.Music_IsHD = "1";
                                    }
                                    model.Music_LanguageType = bihua;                                
                                    // The lyric file name is Music_No up to and including its
                                    // first dot, plus "txt": "0001.mpg" gives lyric + "\0001.txt".
                                    // A number with no dot gives just "txt".
                                    string musiclyric = lyric + "\\" + model.Music_No.Substring(0, model.Music_No.IndexOf(".") + 1) + "txt";
                                    if (File.Exists(musiclyric))
                                    {
                                        //读歌词
                                        using (FileStream fs = File.Open(musiclyric, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                        {
                                            using (StreamReader sr = new StreamReader(fs, Encoding.Default))
                                            {
                                                
                                                // Lyrics are trimmed and flattened to one line: each
                                                // "\n" becomes two spaces and each "\r" one space,
                                                // so a CRLF break turns into three spaces.
                                                model.Music_Lyric = sr.ReadToEnd().Trim().Replace("\n", "  ").Replace("\r", " ");
                                            }
                                        }                                  
                                    }

                                    // Raised for every line that passed the field-count check; a
                                    // Yellow singer error does not stop it.
                                    OnMusicParsed(this, model);
                                }
                                else
                                {
                                    // Lines with fewer than 18 fields are marked Red here, but no
                                    // event is raised for them, so subscribers never receive them.
                                    model.Color = "Red";
                                    model.ErrMsg += "|歌曲信息有误";
                                }
                            }
                        }
                        line = null;
                    }
                    catch(Exception ex)
                    {
                        // Any error on a line, including one from a MusicParsed handler, ends the
                        // whole parse and reaches the caller.
                        throw ex;
                    }
                }
                reader.Close();
                reader.Dispose();
            }

            // Raised only after every line has been read without an exception; it carries the
            // header version, the update time and the type that was passed in.
            if (ParseCompleted != null)
            {
                ParseCompleted(this, new Complete(version,updatetime,type));
            }
        }
        /// <summary>
        /// 开始解析歌星信息包，放到集合中
        /// </summary>
        /// <param name="path"></param>
        public void ParseActor(string path)
        {
            // A missing file fails at once with ArgumentException.
            if (!File.Exists(path))
            {
                throw new ArgumentException("文件路径有误");
            }
            using (StreamReader reader = new StreamReader(path, Encoding.Default))
            {
                int i = 0;
                string line = "";//KTV2003A大陆1
                while((line = reader.ReadLine())!= null)
                {
                    // A line with fewer than five fields, or a failing ActorParsed handler, throws
                    // inside this try and is dropped silently; parsing goes on with the next line,
                    // and no completion event is raised at the end.
                    try
                    {
                        i++;
                        // The first line is a header and is never parsed.
                        if (i==1)
                        {
                            continue;
                        }
                        // Blank lines are skipped. Any other line is split on '|', and its first
                        // five fields become Actor_no, Actor_name, Actor_typename, Actor_pinyin
                        // and Actor_jianpin.
                        if (!string.IsNullOrEmpty(line))
                        {
                            string[] vals = line.Split('|');
                            KaraokActor model = new KaraokActor();
                            model.Actor_no=vals[0];
                            model.Actor_name=vals[1];
                            model.Actor_typename=vals[2];
                            model.Actor_pinyin=vals[3];
                            model.Actor_jianpin=vals[4];
                            OnActroParsed(this, model);
                        }
                    }
                    catch
                    {

                    }

                }
            }
        }
    }
}
