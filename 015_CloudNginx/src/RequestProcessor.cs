/*
 * Serves one HTTP request on a socket. ParseRequestAndProcess reads the method and any Range
 * header. PreProcessAndSendHeader picks a stream (default page, CGI/SPP output, a file under
 * wwwroot or a drive path, or an error page) and writes the status and headers directly to the
 * socket. sendContent then streams the chosen byte range and closes the stream. CGI/SPP output is
 * first written to a cache file under wwwroot plus cacheDIR, and sendContent deletes it after
 * sending. The static aSrvInfo must be set before any request is handled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Net.Sockets;
using System.IO;


namespace Cloud.Nginx
{
    public class RequestProcessor
    {
        /// <summary>
        /// Shared by all instances; every path, page name and extension table below is read from
        /// it.
        /// </summary>
        public static SrvInfo aSrvInfo;
        /// <summary>
        /// Assigned by the caller; every header line and body byte goes out through this socket.
        /// </summary>
        public Socket sockSendData;
        public string RequestID;
        /// <summary>
        /// Loaded once, when the class is first used, from MIME.ini in the application base
        /// directory. If the file cannot be opened, the type initializer throws.
        /// </summary>
        static iniAns MIMEini = new iniAns("MIME.ini");
        public RequestProcessor()
        {

        }
        //向客户端发送请求内容//
        private void sendContent(FileStream fs, long start, long length)
        {
            try
            {

                if (fs == null)
                {
                    return;
                }

                // A length of 0 means "to end of file". For example, with a 5000-byte file and
                // start 1000, length becomes 4000.
                if (length == 0)
                {
                    length = fs.Length - start;
                }

                long remainlen = 1024 * 1000;

                int sendlen = 0;


                byte[] contentbuf = new byte[1024 * 1000];

                fs.Seek(start, SeekOrigin.Begin);
                // Sends in chunks of at most 1,024,000 bytes. For start 0 and length 1,500,000,
                // the first pass sends 1,024,000 bytes. The second pass has remainlen 476,000 and
                // sends that, leaving Position at the end offset, which stops the loop. A read of
                // 0 bytes also stops it.
                do
                {
                    remainlen = start + length - fs.Position;
                    if (remainlen >= 1024 * 1000)
                    {
                        sendlen = fs.Read(contentbuf, 0, 1024 * 1000);
                    }
                    else
                    {
                        sendlen = fs.Read(contentbuf, 0, (int)remainlen);
                    }
                    sockSendData.Send(contentbuf, 0, sendlen, 0);

                }
                while (sendlen > 0 && fs.Position != start + length);

                // Paths containing cacheDIR are temporary CGI/SPP results. The stream is closed
                // before File.Delete so the file can be removed once it has been sent.
                if (fs.Name.IndexOf(aSrvInfo.cacheDIR) >= 0)
                {
                    string tempfilename = fs.Name;
                    fs.Close();
                    File.Delete(tempfilename);
                }

            }
            //处理客户端断开的异常
            catch (SocketException se)
            {
                // If the client disconnects mid-send, the cache file is also deleted. The
                // exception is rethrown so the connection loop ends.
                if (fs.Name.IndexOf(aSrvInfo.cacheDIR) >= 0)
                {
                    string tempfilename = fs.Name;
                    File.Delete(tempfilename);
                }
                throw se;
            }
            //处理文件失去访问权限的异常
            catch (IOException fe)
            {
                throw fe;
            }
            finally
            {
                // Runs on every path, so the caller never has to close the stream it passed in.
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
            }
        }

        //重载，用于支持完整内容的发送//
        private void sendContent(FileStream fs)
        {
            // Start 0 and length 0 send the whole file.
            sendContent(fs, 0, 0);
        }
        //获取文件类型//
        private string getMIMEType(string filename)
        {


            string ext = filename;
            string MIMEStr = "text/html";
            // "/" and query-string requests are typed as text/html. Otherwise the text after the
            // last dot is looked up: "/a/b.css" looks up "css" and falls back to
            // "application/css". With no dot the whole path is used, so "/readme" gives
            // "application//readme".
            if ((filename != "/") && (filename.IndexOf("?") < 0))
            {
                int n = ext.LastIndexOf('.') + 1;
                ext = ext.Remove(0, n);

                MIMEStr = MIMEini.ValueOf(ext);
                if (MIMEStr == "")
                {
                    MIMEStr = "application/" + ext;
                }
            }
            return MIMEStr;
        }
        //前置处理函数，返回处理后的文件对象和大小//
        private FileStream PreProcessAndSendHeader(string filename, long start, long length)
        {
            Encoding encAscii = Encoding.Default;
            byte[] head = new byte[512];
            string headval;
            FileStream fs = null;
            bool isexist = true;
            // index.html in the application base directory serves both as the default page and as
            // the not-found body. It is created, or filled with a small 404 page, when it is
            // empty.
            string f = AppDomain.CurrentDomain.BaseDirectory + "index.html";

            //处理默认页//
            try
            {
                if (filename == "/")
                {
                    // Because isexist is false, a request for "/" gets the 404 status line with
                    // index.html as its body.
                    isexist = false;
                    try
                    {
                        // If opening fails, the empty catch leaves fs null. Content-Range then
                        // ends in "/0", and sendContent returns at once.
                        fs = new FileStream(f, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                        if (fs.Length <= 0)
                        {
                            byte[] html404 = Encoding.UTF8.GetBytes("<html><title>404</title><body>404</body></html>");
                            fs.Write(html404, 0, html404.Length);
                        }


                    }
                    catch
                    {
                    }

                }
                    //处理CGI和SSP//
                else if (isCGIorSPP(filename))
                {
                    // ProcessCGIorSPP turns its failures into IOException or ArgumentException.
                    // These land in the redirect handlers below.
                    fs = ProcessCGIorSPP(filename);
                }

                    //处理普通文件//
                else
                 {
                  // The ".." check runs on the decoded path, so an encoded form is caught as well.
                  filename = System.Web.HttpUtility.UrlDecode(filename, Encoding.UTF8);
                  if (!isRequestSecurity(filename))
                  {
                      throw new ArgumentException();
                  }
                  string strRequestDIR = aSrvInfo.wwwroot + filename;


                  // If the first segment names an existing drive, the request maps onto that
                  // drive. "/D/music/a.mp3" splits into ["", "D", "music", "a.mp3"], and when
                  // "D:\" exists the path becomes "D:\music\a.mp3". Otherwise wwwroot + filename
                  // is used.
                  if (filename.Contains("/"))
                  {
                      string[] theRequestDir = filename.Split('/');


                      if (theRequestDir.Length > 2)
                      {
                          string theDirFromRequest = theRequestDir[1] + ":\\";

                          if (System.IO.Directory.Exists(theDirFromRequest))
                          {
                              strRequestDIR = theDirFromRequest;

                              for (int i = 2; i < theRequestDir.Length; i++)
                                  strRequestDIR = strRequestDIR + theRequestDir[i] + "\\"; 

                              strRequestDIR = strRequestDIR.TrimEnd('\\');
                          }
                      }
                  }


                  if (System.IO.File.Exists(strRequestDIR))
                  {
                      fs = new FileStream(strRequestDIR, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                  }
                  else
                  {

                      isexist = false;
                      try
                      {
                          fs = new FileStream(f, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                          if (fs.Length <= 0)
                          {
                              byte[] html404 = Encoding.UTF8.GetBytes("<html><title>404</title><body>404</body></html>");
                              fs.Write(html404, 0, html404.Length);
                          }
                      }
                      catch
                      {
                      }
                  }



                    }
                //处理头信息//
                if (isexist == true)
                {

                    // The status is 200 when no range was given, 206 when one was, and 404
                    // whenever the default page stood in.
                    if (start == 0 && length == 0)
                    {
                        headval = "HTTP/1.1 200 OK";

                    }
                    else
                    {
                        headval = "HTTP/1.1 206 Partial Content";
                    }
                }
                else
                {
                    headval = "HTTP/1.0 404 Not Found";
                }
                head = encAscii.GetBytes((headval + "\r\n").ToCharArray());
                sockSendData.Send(head, 0, head.Length, 0);

            }
            catch (IOException IOe)
            {
                // On an IOException the client is redirected with 302 to nopage. The nopage stream
                // is still opened when it exists, so it is also sent as the body. Replacing
                // filename makes Content-Type follow nopage.
                Console.WriteLine(String.Format(SrvMain.strGMTDateTime() + " ERROR ID=[{0}]: {1} Request for file :\"{2}\" But NOT found", RequestID, sockSendData.RemoteEndPoint.ToString(), filename));

                if (File.Exists(Path.Combine(aSrvInfo.wwwroot, aSrvInfo.nopage)) == true)
                {
                    fs = new FileStream(Path.Combine(aSrvInfo.wwwroot, aSrvInfo.nopage), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }

                filename = aSrvInfo.nopage;

                headval = "HTTP/1.1 302 Found";
                head = encAscii.GetBytes((headval + "\r\n").ToCharArray());
                sockSendData.Send(head, 0, head.Length, 0);

                headval = "Location: http://" + sockSendData.LocalEndPoint.ToString() + "/" + aSrvInfo.nopage;
                head = encAscii.GetBytes((headval + "\r\n").ToCharArray());
                sockSendData.Send(head, 0, head.Length, 0);

            }
            catch (ArgumentException ae)
            {

                // An ArgumentException, raised by the ".." check or by ProcessCGIorSPP, leads to
                // the same redirect pattern using wrongrequestpage.
                Console.WriteLine(String.Format(SrvMain.strGMTDateTime() + " ERROR ID=[{0}]: {1} send a WRONG request :\"{2}\" ", RequestID, sockSendData.RemoteEndPoint.ToString(), filename));
                if (File.Exists(Path.Combine(aSrvInfo.wwwroot, aSrvInfo.wrongrequestpage)) == true)
                {
                    fs = new FileStream(Path.Combine(aSrvInfo.wwwroot, aSrvInfo.wrongrequestpage), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }

                filename = aSrvInfo.wrongrequestpage;

                headval = "HTTP/1.1 302 Found";
                head = encAscii.GetBytes((headval + "\r\n").ToCharArray());
                sockSendData.Send(head, 0, head.Length, 0);

                headval = "Location: http://" + sockSendData.LocalEndPoint.ToString() + "/" + aSrvInfo.wrongrequestpage;
                head = encAscii.GetBytes((headval + "\r\n").ToCharArray());
                sockSendData.Send(head, 0, head.Length, 0);

            }
        //输出公用的http头//
        headval = "Date: " + SrvMain.strGMTDateTime();
        // The common headers below are sent after every branch, including the redirects.
        head=encAscii.GetBytes((headval+"\r\n").ToCharArray());
        sockSendData.Send(head,0,head.Length,0);

        headval="Server: thunder_soltenia/1.0";
        head=encAscii.GetBytes((headval+"\r\n").ToCharArray());
        sockSendData.Send(head,0,head.Length,0);

        headval="MIME-Version: 1.0";
        head=encAscii.GetBytes((headval+"\r\n").ToCharArray());
        sockSendData.Send(head,0,head.Length,0);

        headval="Content-Type: "+getMIMEType(filename);
        head=encAscii.GetBytes((headval+"\r\n").ToCharArray());
        sockSendData.Send(head,0,head.Length,0);

        // A length of 0 becomes the rest of the file so Content-Length is exact.
        if (length==0 && fs!=null)
        {
            length=fs.Length-start;
            
        }

        if (fs==null)
        {
            // With no stream and no range, this yields "Bytes 0--1/0" and, further down,
            // Content-Length 0.
            headval="Content-Range: Bytes "+start.ToString()+"-"+ (start+length-1).ToString() + "/0";            
        }
        else
        {
            // For example, Range 100-199 on a 1000-byte file gives "Bytes 100-199/1000" and
            // Content-Length 100.
            headval="Content-Range: Bytes "+start.ToString()+"-"+ (start+length-1).ToString() + "/"+fs.Length.ToString();
        }

        head=encAscii.GetBytes((headval+"\r\n").ToCharArray());
        sockSendData.Send(head,0,head.Length,0);

        headval="Content-Length: "+length.ToString();
        head=encAscii.GetBytes((headval+"\r\n").ToCharArray());
        sockSendData.Send(head,0,head.Length,0);

        // The blank line ends the header block; the body that sendContent sends follows directly.
        head=encAscii.GetBytes(("\r\n").ToCharArray());
        sockSendData.Send(head,0,head.Length,0);

            return fs;
        }


        //处理请求的内容//
        public bool ParseRequestAndProcess(string[] RequestLines)
        {
            char[] toSplit0 = { ' ' };
            string[] requestHeadline;

            // The request line is split on spaces: "GET /a.txt HTTP/1.1" gives ["GET", "/a.txt",
            // "HTTP/1.1"].
            requestHeadline = RequestLines[0].Split(toSplit0);



            if (requestHeadline[0] == "GET")
            {
                long rstart = 0;
                long rlength = 0;


                foreach (string str in RequestLines)
                {
                    // "Range: bytes=100-199" leaves "100-199" after the '=', giving rstart 100 and
                    // rlength 100. For "bytes=500-", rlength stays 0, meaning "to end of file".
                    if (str.StartsWith("Range:"))
                    {
                        string rangehead = str.Substring(str.IndexOf("=") + 1);

                        char[] toSplit3 = { '-' };
                        string[] rangeheadsub = rangehead.Split(toSplit3);

                        rstart = Convert.ToInt64(rangeheadsub[0]);

                        if (rangeheadsub[1] != "")
                        {
                            rlength = Convert.ToInt64(rangeheadsub[1]) - rstart + 1;
                        }

                    }
                }

                // A path that fails the check is answered with wrongrequestpage served as an
                // ordinary file, and a warning is logged.
                if (isRequestSecurity(requestHeadline[1]))
                {
                    sendContent(PreProcessAndSendHeader(requestHeadline[1], rstart, rlength), rstart, rlength);
                }
                else
                {
                    sendContent(PreProcessAndSendHeader("/" + aSrvInfo.wrongrequestpage, 0, 0), 0, 0);
                    Console.WriteLine(SrvMain.strGMTDateTime() + " WARNING ID=[{0}]: {1} send a WRONG request :\"{2}\" ", RequestID, sockSendData.RemoteEndPoint.ToString(), requestHeadline[1]);
                }







            }
            else if ((requestHeadline[0] == "HEAD") && (isRequestSecurity(requestHeadline[1]) == true))
            {
                // HEAD sends the headers only; the opened stream is closed without sending a body.
                FileStream fs = PreProcessAndSendHeader(requestHeadline[1], 0, 0);
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }

            }
            //处理Keepalive//
            foreach (string str in RequestLines)
            {
                // Substring(12) skips "Connection: " (11 characters plus the space). Only an
                // exact, case-sensitive "Keep-Alive" returns true; any other value, or no
                // Connection line, closes the connection.
                if (str.StartsWith("Connection:"))
                {
                    string contype = str.Substring(12);
                    if (contype == "Keep-Alive")
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        //判断请求的安全性
        private bool isRequestSecurity(string strRequest)
        {
            // Rejects any string containing "..", including harmless names such as "/a..b.txt".
            if (strRequest.IndexOf("..") >= 0)
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        //判断请求的文件是不是CGI或者SSP
        private bool isCGIorSPP(string filename)
        {
            // Any query string counts as CGI/SPP. Otherwise the extension must appear in sppexts
            // with a non-empty handler at the same index; the two arrays are parallel.
            if (filename.IndexOf("?") >= 0)
            {
                return true;

            }
            string fileext = filename.Substring(filename.LastIndexOf(".") + 1);
            for (int i = 0; i < aSrvInfo.sppexts.Length; i++)
            {
                if ((fileext == aSrvInfo.sppexts[i]) && (aSrvInfo.AppHandleExt[i] != ""))
                {

                    return true;
                }

            }
            return false;
        }

        //处理CGI和SSP的网页执行结果，从缓存文件返回数据流
        private FileStream ProcessCGIorSPP(string filename)
        {

            try
            {

                string[] filearg = new string[2];
                // The path is split at the first "?". For "/run.exe?a=1+b", the program is
                // "/run.exe" and the arguments become "a=1 b" once '+' is replaced by a space.
                if (filename.IndexOf("?") >= 0)
                {
                    filearg[0] = filename.Substring(0, filename.IndexOf("?"));
                    filearg[1] = filename.Substring(filename.IndexOf("?") + 1);
                }
                else
                {
                    filearg[0] = filename;
                    filearg[1] = "";
                }
                while (filearg[1].IndexOf("+") >= 0)
                {
                    filearg[1] = filearg[1].Replace("+", " ");
                }


                Process ps = new Process();

                string ext = "";

                if (filearg[0].LastIndexOf(".") >= 0)
                {
                    ext = filearg[0].Substring(filearg[0].LastIndexOf(".") + 1);
                }

                // A handler of "shell" runs the script itself. Any other handler gets the script
                // path, then the arguments. exe files, or paths with no extension, run directly.
                // If the extension is not in sppexts, FileName stays empty, Start throws, and the
                // catch below maps that to ArgumentException.
                if ((ext != "") && (ext != "exe"))
                {
                    for (int i = 0; i < aSrvInfo.sppexts.Length; i++)
                    {
                        if (ext == aSrvInfo.sppexts[i])
                        {
                            if (aSrvInfo.AppHandleExt[i] == "shell")
                            {
                                // Dropping the leading "/" stops Path.Combine from treating the
                                // request path as rooted and discarding wwwroot.
                                ps.StartInfo.FileName = Path.Combine(aSrvInfo.wwwroot, filearg[0].Remove(0, 1));
                                ps.StartInfo.Arguments = filearg[1];
                                break;
                            }
                            else
                            {
                                ps.StartInfo.FileName = aSrvInfo.AppHandleExt[i];
                                ps.StartInfo.Arguments = Path.Combine(aSrvInfo.wwwroot, filearg[0].Remove(0, 1)) + " " + filearg[1];
                                break;
                            }
                        }


                    }
                }
                else
                {
                    ps.StartInfo.FileName = Path.Combine(aSrvInfo.wwwroot, filearg[0].Remove(0, 1));
                    ps.StartInfo.Arguments = filearg[1];
                }


                ps.StartInfo.UseShellExecute = false;

                ps.StartInfo.CreateNoWindow = true;
                ps.StartInfo.RedirectStandardOutput = true;

                // The working directory is the path up to and including the last '/'. It is empty
                // when the path has no '/'.
                ps.StartInfo.WorkingDirectory = ps.StartInfo.FileName.Substring(0, ps.StartInfo.FileName.LastIndexOf("/") + 1);

                ps.Start();
                // Reads all of standard output before continuing, so this blocks until the process
                // closes its output.
                string strExecuteResult = ps.StandardOutput.ReadToEnd();

                if (!Directory.Exists(aSrvInfo.wwwroot + aSrvInfo.cacheDIR))
                {
                    Directory.CreateDirectory(aSrvInfo.wwwroot + aSrvInfo.cacheDIR);
                }


                // The cache name is RequestID plus the process ID. After the Write the stream sits
                // at its end; sendContent seeks back to start before reading.
                FileStream CGIandSPPFileOut = new FileStream(aSrvInfo.wwwroot + aSrvInfo.cacheDIR + RequestID + ps.Id.ToString(), FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);

                byte[] resultBytes = Encoding.Default.GetBytes(strExecuteResult);
                CGIandSPPFileOut.Write(resultBytes, 0, resultBytes.Length);

                return CGIandSPPFileOut;

            }
            catch (System.Runtime.InteropServices.ExternalException ExternalProcessException)
            {
                // Process start failures arrive as ExternalException and become IOException, which
                // leads to the redirect to nopage.
                throw new IOException();
            }
            catch (System.SystemException SystemEvironmentException)
            {
                // IOException is also a SystemException, so a failure to write the cache file ends
                // up here as ArgumentException, as does an empty FileName.
                throw new ArgumentException();
            }
        }
    }
}
