/*
 * Appends timestamped lines to cloudsong.txt in the application base directory, removing the file
 * first once it grows past a size limit. Failures in both steps are swallowed, so logging never
 * throws to its caller.
 */
using System;
using System.Text;
using System.IO;

namespace Cloud.UpdateSong
{
    /// <summary>
    /// 保存应用程序日志函数
    /// </summary>
    public class ClassLog
    {
        /// <summary>
        /// 保存错误信息
        /// </summary>
        /// <param name="msg"></param>
        public static void Log(string msg)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloudsong.txt");//mono-service 的 BaseDirectory 不以分隔符结尾
            //如果文件大于2M就删除  
            try
            {
                if (File.Exists(path))
                {
                    // 2048000 bytes is just under 2 MiB; deleting here makes the next open create
                    // an empty file.
                    if (new FileInfo(path).Length > 2048000)
                    {
                        File.Delete(path);
                    }
                }
            }
            catch { }
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
                {
                    using (StreamWriter wt = new StreamWriter(fs, Encoding.Default))
                    {
                        // OpenOrCreate starts writing at offset 0, so seeking to the end is what
                        // makes each message append instead of overwriting.
                        wt.BaseStream.Seek(0, SeekOrigin.End);
                        wt.WriteLine("{0} >{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), msg);
                        wt.Flush();
                        wt.Close();
                        fs.Close();
                    }
                }
            }
            catch { }
        }
    }
}
