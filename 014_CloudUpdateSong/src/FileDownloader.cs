/*
 * Downloads an HTTP resource to a local path, and can also read a resource's size with a HEAD
 * request. DownFile reads the response in pieces of up to 1 MB into an in-memory buffer. Each time
 * at least 10 MB has built up, it writes that buffer to the file at the running offset and starts
 * a fresh buffer. Whatever is left is written after the stream ends, and on any failure the
 * partial file is removed and the exception rethrown. GetFileLength is independent and returns 0
 * when the request fails with a web error.
 */
using System;


using System.ComponentModel;

using System.Management;

using System.IO;

using System.Net;

using System.Configuration.Install;


using System.ServiceProcess;

using System.Threading;



using System.Security.Cryptography.X509Certificates;

using System.IO.Compression;


using System.Net.Security;










namespace Cloud.UpdateSong

{
    public class FileDownloader

    {



        /// <summary>

        /// 文件下载

        /// </summary>

        /// <param name="downurl"></param>

        /// <param name="savePath"></param>

        public static bool DownFile(string downurl, string savePath)

        {

            try

            {

                string fileoldname = Path.GetFileName(savePath);

                // The directory part is what remains once the file name is removed. It is created
                // when missing so that the later File.Open calls can succeed.
                string pathOne = savePath.Replace(fileoldname, "");

                if (pathOne != "" && !Directory.Exists(pathOne))

                {

                    Directory.CreateDirectory(pathOne);

                }

                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(downurl);

                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                Stream stream = httpWebResponse.GetResponseStream();

                var filelength = httpWebResponse.ContentLength;

                byte[] bytes = new byte[1024 * 1024];

                int osize = 0;

                MemoryStream ms = new MemoryStream();

                // Bytes stay in memory until this threshold is reached. lendpos counts bytes
                // buffered but not yet written, and lendposAll counts bytes already written to
                // disk.
                long mtu = 1024 * 1024 * 10;//10MB

                long lendpos = 0;

                long lendposAll = 0;

                while ((osize = stream.Read(bytes, 0, (int)bytes.Length)) > 0)

                {

                    ms.Seek(0, SeekOrigin.End);

                    ms.Write(bytes, 0, osize);

                    lendpos += osize;



                    // A read can return less than 1 MB, so the buffer may pass 10 MB by a little
                    // before it is flushed. For a 25 MB body read in full 1 MB pieces, flushes
                    // happen at 10 MB and 20 MB, and the last 5 MB is written after the loop.
                    if (lendpos >= mtu)

                    {

                        // Only the first flush creates the file, truncating any existing one.
                        // Later flushes open that file and write at their own offset.
                        if (lendposAll == 0)

                        {

                            using (FileStream a = File.Open(savePath, FileMode.Create))

                            {

                                // The file is pre-sized to the reported length before the first
                                // flush. If the server sends no length, ContentLength is -1 and
                                // the file is left to grow as it is written.
                                if (httpWebResponse.ContentLength >= 0)
                                    a.SetLength(httpWebResponse.ContentLength);

                            }

                        }

                        using (FileStream fs = File.Open(savePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                        {

                            // Each flush resumes just past the bytes written by earlier flushes,
                            // so the chunks land in order.
                            fs.Seek(lendposAll, SeekOrigin.Begin);

                            int m = 0;
                            byte[] bytes1 = new byte[1024 * 1024];

                            ms.Seek(0, SeekOrigin.Begin);
                            while ((m = ms.Read(bytes1, 0, bytes1.Length)) > 0)
                            {

                                // A 20 ms pause comes before every 1 MB slice, which adds about
                                // 200 ms to each 10 MB flush.
                                Thread.Sleep(20);

                                fs.Write(bytes1, 0, m);

                            }

                        }

                        ms.Close();

                        ms.Dispose();

                        // The flushed buffer is replaced with a new one, so memory use doesn't
                        // grow with the size of the download.
                        ms = new MemoryStream();

                        System.GC.Collect();

                        lendposAll += lendpos;
                        // Progress is a percentage of the reported length; after the first 10 MB
                        // of a 25 MB file it prints 40.
                        Console.WriteLine(savePath + "进度 {0}", (lendposAll * 1.0 / filelength * 100.0).ToString("#.##"));

                        lendpos = 0;

                    }

                    ;

                }

                if (lendpos > 0)

                {

                    // With no earlier flush, as for a body under 10 MB, Create truncates any old
                    // file. Otherwise the existing file is written from lendposAll onward.
                    using (FileStream fs = File.Open(savePath, lendposAll == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {

                        fs.Seek(lendposAll, SeekOrigin.Begin);

                        int m = 0;
                        byte[] bytes1 = new byte[1024 * 1024];

                        ms.Seek(0, SeekOrigin.Begin);
                        while ((m = ms.Read(bytes1, 0, bytes1.Length)) > 0)
                        {

                            Thread.Sleep(20);

                            fs.Write(bytes1, 0, m);

                        }

                    }

                    lendposAll += lendpos;

                    lendpos = 0;

                    ms.Close();

                    ms.Dispose();

                    System.GC.Collect();

                }

                stream.Close();

                stream.Dispose();

                httpWebResponse.Close();

                return true;

            }

            catch (Exception ex)

            {

                // The partial file is deleted after a failure. A read-only attribute is cleared
                // first, because deleting a read-only file fails.
                if (File.Exists(savePath))

                {

                    if (File.GetAttributes(savePath).ToString().IndexOf("ReadOnly") != -1)

                    {

                        File.SetAttributes(savePath, FileAttributes.Normal);

                    }

                    File.Delete(savePath);

                }

                throw ex;

            }

        }



        /// <summary>

        /// 获取文件长度

        /// </summary>

        /// <param name="url"></param>

        /// <returns></returns>

        public static long GetFileLength(string url)

        {

            // The result stays 0 when the status isn't 200 OK or a WebException occurs. Other
            // exception types aren't caught here and reach the caller.
            long length = 0;

            try

            {

                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.CreateDefault(new Uri(url));

                // HEAD asks for headers only, so the length is read without downloading the body.
                // A server that sends no length yields -1.
                req.Method = "HEAD";

                req.Timeout = 2000;

                HttpWebResponse res = (HttpWebResponse)req.GetResponse();

                if (res.StatusCode == HttpStatusCode.OK)

                {

                    length = res.ContentLength;

                }

                res.Close();

            }

            catch (WebException err)

            {

                ClassLog.Log(url + "   " + err.Message);

            }

            return length;

        }

    }

}
