namespace ICSharpCode.SharpZipLib.Zip
{
    /// <summary>
    /// 解压 zip 包 (SharpZipLib FastZip)
    /// </summary>
    public class ZipPack
    {
        /// <summary>
        /// 实例解压的目标目录
        /// </summary>
        public string ServerDir { get; set; }

        public static void UnZipFile(string zipFile, string targetDir)
        {
            new FastZip().ExtractZip(zipFile, targetDir, null);
        }

        /// <summary>
        /// 解压到 ServerDir
        /// </summary>
        public void UnZipFile(string zipFile)
        {
            UnZipFile(zipFile, ServerDir);
        }
    }
}
