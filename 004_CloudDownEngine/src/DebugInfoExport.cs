/*
 * Appends debug text to one fixed UTF-8 log file, adding CRLF after each entry. Both readonly
 * print flags are set to true in the constructor and nothing else assigns them, so both write
 * methods always run. WriteInfo deletes the file first once it grows past 2 MiB; StbWriteInfo
 * appends without a size check. Exceptions are caught inside both methods, so a failed write never
 * reaches the caller.
 */
using System;
using System.IO;
using System.Text;

namespace Cloud.DownEngine
{
    public class DebugInfoExport
    {

        public readonly bool bIsPrintDebugInfo;
        /// <summary>
        /// Defaults to false. Its Stb counterpart below defaults to true and is read by
        /// ServiceSocket to decide whether errors are also echoed to the console.
        /// </summary>
        public bool bIsShowConsole;
        public readonly bool bStbIsPrintDebugInfo;
        public bool bStbIsShowConsole = true;

        /// <summary>
        /// Static, so every instance and both write methods share the same file.
        /// </summary>
        static string path = @"C:\thunder\ThunderBusinessesDebugInfo.txt";
        /// <summary>
        /// 缺省构造函数
        /// </summary>
        public DebugInfoExport()
        {
            this.bIsPrintDebugInfo = true;
            this.bStbIsPrintDebugInfo = true;
        }

        /// <summary>
        ///   写信息到文本
        /// </summary>
        /// <param name="strText">要写入的文本信息</param>
        public void WriteInfo(string strText)
        {
            if (!this.bIsPrintDebugInfo)
            {
                return;
            }
            try
            {
                bool bIsFileExist = false;
                FileStream fileStream = new FileStream(path, FileMode.Append, FileAccess.Write);
                // 2097152 bytes is 2 × 1024 × 1024, i.e. 2 MiB. FileMode.Append creates a missing
                // file, so on first use Length is 0 and nothing is deleted.
                if (fileStream.Length > 2097152)
                {
                    fileStream.Close();
                    FileInfo fileInfo = new FileInfo(path);
                    if (fileInfo.Exists)
                    {
                        fileInfo.Delete();
                    }
                    // The flag marks that the stream was already closed and the file removed, so
                    // the Close below is skipped.
                    bIsFileExist = true;
                }
                if (!bIsFileExist)
                {
                    fileStream.Close();
                }

                // Append mode creates a fresh empty file here if the old one was just deleted.
                FileStream writefileStream = new FileStream(path, FileMode.Append, FileAccess.Write);
                // GetBytes never writes a byte-order mark, even though the encoder is created with
                // one enabled, so entries contain only the text bytes.
                byte[] bysTextInfo = new UTF8Encoding(true).GetBytes(strText);
                writefileStream.Write(bysTextInfo, 0, bysTextInfo.Length);
                byte[] bysTextEnter = new UTF8Encoding(true).GetBytes("\r\n");
                writefileStream.Write(bysTextEnter, 0, bysTextEnter.Length);
                writefileStream.Flush();
                writefileStream.Close();

            }
            catch (Exception exp)
            {
                exp.ToString();
            }
        }

        /// <summary>
        ///   写信息到文本
        /// </summary>
        /// <param name="strText">要写入的文本信息</param>
        public void StbWriteInfo(string strText)
        {
            if (!this.bStbIsPrintDebugInfo)
            {
                return;
            }

            try
            {
                // Unlike WriteInfo, this path never checks the size, so these entries can grow the
                // file past 2 MiB until the next WriteInfo call removes it.
                FileStream fileStream = new FileStream(path, FileMode.Append, FileAccess.Write);
                byte[] bysTextInfo = new UTF8Encoding(true).GetBytes(strText);
                fileStream.Write(bysTextInfo, 0, bysTextInfo.Length);
                byte[] bysTextEnter = new UTF8Encoding(true).GetBytes("\r\n");
                fileStream.Write(bysTextEnter, 0, bysTextEnter.Length);
                fileStream.Flush();
                fileStream.Close();
            }
            catch (Exception exp)
            {
                exp.ToString();
            }
        }
    }
}
