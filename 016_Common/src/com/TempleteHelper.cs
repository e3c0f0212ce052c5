using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Common.com
{
    /// <summary>
    /// 键值文件 (每行 key=value), 相对路径放在程序目录
    /// </summary>
    public static class TempleteHelper
    {
        private static readonly object locker = new object();

        private static string FullPath(string file)
        {
            return Path.IsPathRooted(file) ? file : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
        }

        private static Dictionary<string, string> Load(string path)
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                        values[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
            }
            return values;
        }

        public static bool GetValue(out string value, string key, string file)
        {
            lock (locker)
            {
                return Load(FullPath(file)).TryGetValue(key, out value);
            }
        }

        public static void SaveValue(string value, string key, string file)
        {
            lock (locker)
            {
                string path = FullPath(file);
                var values = Load(path);
                values[key] = value;
                File.WriteAllLines(path, values.Select(kv => kv.Key + "=" + kv.Value).ToArray(), Encoding.UTF8);
            }
        }
    }
}
