/*
 * Loads a key=value text file from the application base directory into memory, dropping lines that
 * are blank or start with '#' or ';', and answers lookups by scanning the kept lines in order.
 */
using System;
using System.Text;
using System.IO;

namespace Cloud.Nginx
{
    /// <summary>
    ///   用于配置文件的访问类
    /// </summary>
    public class iniAns
    {
        /// <summary>
        /// Holds at most 255 kept lines; one more throws IndexOutOfRangeException.
        /// </summary>
        string[] strs = new string[255];
        public iniAns(string iniFileName)
        {
            sr = new StreamReader(System.IO.File.OpenRead(AppDomain.CurrentDomain.BaseDirectory + iniFileName), Encoding.Default);
            while (sr.Peek() > -1)
            {
                // A skipped line is overwritten by the next read because the counter does not
                // advance.
                strs[LinesOfTxt] = sr.ReadLine();
                if (!strs[LinesOfTxt].StartsWith("#") && !strs[LinesOfTxt].StartsWith(";") && strs[LinesOfTxt] != "")
                    LinesOfTxt++;
            }
            sr.Close();
        }
        private StreamReader sr;
        private int LinesOfTxt = 0;
        public string ValueOf(string cvalue)
        {
            string l_result = "";
            for (int i = 0; i < LinesOfTxt; i++)
            {
                // Matches "key=" anywhere in a line and the first match wins. Looking up "js"
                // therefore also hits a line "mjs=...". With no match the result is "".
                int n = strs[i].IndexOf(cvalue + "=", 0, strs[i].Length);
                if (n >= 0)
                {
                    l_result = strs[i].Substring(n + cvalue.Length + 1);
                    break;
                }
            }
            return l_result;
        }

    }
}
