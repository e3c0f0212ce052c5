// 代替外部库 GalriLor.Character (不在 NuGet 上): 只有调用处用到的 Word.Instance.WordsConDic,
// 即一字对一字的简体→繁体表 (011 MusicChanage.GetStrChange)。表在程序目录 (bin/, dll 旁) 的 STCharacters.txt,
// 取自 OpenCC 的 STCharacters (Debian libopencc-data), 第一次使用时读入。
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GalriLor.Character
{
    public class Word
    {
        private static readonly Lazy<Word> _instance = new Lazy<Word>(() => new Word());

        public static Word Instance
        {
            get { return _instance.Value; }
        }

        /// <summary>
        /// 简体字 → 繁体字, 每个键和值都是一个字
        /// </summary>
        public Dictionary<string, string> WordsConDic { get; private set; }

        private Word()
        {
            WordsConDic = new Dictionary<string, string>();
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "STCharacters.txt");
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                if (line.Length == 0 || line[0] == '#')
                    continue;
                string[] pair = line.Split('\t');
                WordsConDic[pair[0]] = pair[1];
            }
        }
    }
}
