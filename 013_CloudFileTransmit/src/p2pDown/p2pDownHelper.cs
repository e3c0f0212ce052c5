/*
 * Builds command lines for an external torrent tool and starts it as a hidden process with
 * redirected streams, to make a torrent file, download, or seed. Each public method assembles its
 * arguments and calls CreateProcess, which returns the process ID, or -1 after logging an
 * exception. Standard output lines reach subscribers through ReceivedOutputDataHandler, and
 * standard error lines through ReceivedErrorDataHandler. In download and seed mode, progress lines
 * are cut to three pipe-joined fields, and other lines become "alive". Attach handlers before
 * calling, since reading starts right after launch.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Common.com;

namespace Cloud.FileTransmit.p2pDown
{
    public class p2pDownHelper
    {
        public delegate void ReceivedOutputData(string resulte);
        public event ReceivedOutputData ReceivedOutputDataHandler;
        /// <summary>
        /// Forwards one output line to subscribers; an exception thrown by a subscriber is caught
        /// and logged rather than passed up into the reader callback.
        /// </summary>
        void ProcessOutputData(string result)
        {
            try
            {
                if (ReceivedOutputDataHandler != null)
                {
                    ReceivedOutputDataHandler(result);
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("ProcessErrorData", ex.Message);
            }
        }
        public delegate void ReceivedErrorData(string result);
        public event ReceivedErrorData ReceivedErrorDataHandler;
        /// <summary>
        /// Same as ProcessOutputData but for standard error lines.
        /// </summary>
        void ProcessErrorData(string result)
        {
            try
            {
                if (ReceivedErrorDataHandler != null)
                {
                    ReceivedErrorDataHandler(result);
                }
            }
            catch (Exception ex)
            { ClassLoger.Error("ProcessErrorData", ex.Message); }
        }

        /// <summary>
        /// 制作种子文件
        /// </summary>
        /// <param name="make_torrent">制作种子的程序</param>
        /// <param name="sourceFile">源文件</param>
        /// <param name="seekFile">种子文件</param>
        /// <param name="SeekUrl">Tracker地址，多个用|分隔</param>
        /// <returns>进程ID，失败返回-1</returns>
        public int MakeSeek(string make_torrent, string sourceFile,string seekFile,string SeekUrl="http://tracker.example/announce")
        {
            try
            {
                string announce="";
                // Several trackers separated by '|' become repeated -t options: "a|b" turns into
                // "a  -t b", and the format below then yields "-t a  -t b". Tracker URLs are not
                // quoted.
                if(SeekUrl.Contains('|'))
                {
                    announce = SeekUrl.Replace("|", "  -t ");
                }
                else
                    announce=SeekUrl;
                string args = string.Format(" {0} -t {2} -o {1}", QuoteArg(sourceFile), QuoteArg(seekFile), announce);
              // MSeek is not BTdown, so the tool's output lines are forwarded unparsed.
              return  CreateProcess(make_torrent, args, Optype.MSeek);//种子文件制作
            }
            catch (Exception ex)
            {
                ClassLoger.Error("BTShare", ex.Message);
            }
            return -1;
        }


        /// <summary>
        /// 下载的方法
        /// </summary>
        /// <param name="client">下载客户端</param>
        /// <param name="savepath">保存路径</param>
        /// <param name="seekPath">源种子文件</param>
        /// <returns>进程ID，失败返回-1</returns>
        public int BTDown(string client, string savepath, string seekPath, int connectNum, int thundernum, int downspeed=0, int uploadspeed=0)
        {
            try
            {
               // Each numeric option is appended only when positive, so zero or negative leaves
               // the tool's own default. Example: connectNum 50, other numbers 0 and seek file
               // "A.torrent" give " -s <path> -c 50 a.torrent".
               string args = " -s " + QuoteArg(savepath);
                if (connectNum > 0)
                {
                    args += " -c "+connectNum;
                }
                if (downspeed > 0)
                {
                    args += " -d " + downspeed;
                }
                if (uploadspeed > 0)
                {
                    args += " -u " + uploadspeed;
                }
                if (thundernum > 0)
                {
                    args += " -E " + thundernum;
                }
                // The torrent path is lowercased before quoting and is passed last, with no option
                // flag.
                args += " " + QuoteArg(seekPath.ToLower());
               return   CreateProcess(client, args, Optype.BTdown);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("BTShare", ex.Message);
            }
            return -1;
        }
        /// <summary>
        /// 做种
        /// </summary>
        /// <param name="client">客户端</param>
        /// <param name="savepath">保存路径</param>
        /// <param name="seekPath">种子文件</param>
        /// <returns>进程ID，失败返回-1</returns>
        public int BTShare(string client, string savepath, string seekPath, int connectNum, int thundernum, int downspeed=0, int uploadspeed=0, string log = "")
        {
            try
            {
                string args = " -s " + QuoteArg(savepath);
                if (connectNum > 0)
                {
                    args += " -c " + connectNum;
                }
                if (downspeed > 0)
                {
                    args += " -d " + downspeed;
                }
                if (uploadspeed > 0)
                {
                    args += " -u " + uploadspeed;
                }
                if (thundernum > 0)
                {
                    args += " -E " + thundernum;
                }

                // A log file option is added only when a non-empty log path is given.
                if (!string.IsNullOrEmpty(log))
                {
                    args += " -f " + QuoteArg(log);
                }
                // Unlike BTDown, the torrent path here follows -m. BTdown is used so progress
                // parsing applies to seeding output too.
                args += " -m " + QuoteArg(seekPath.ToLower());
                return   CreateProcess(client, args, Optype.BTdown);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("BTShare", ex.Message);
            }
            return -1;
        }

        /// <summary>
        /// Returns the value unchanged when it is null, empty, or has no space, tab or quote.
        /// Otherwise it escapes quotes with a backslash, then doubles any trailing backslashes so
        /// they cannot escape the closing quote. Example: C:\My Dir\ has one trailing backslash and
        /// becomes "C:\My Dir\\".
        /// </summary>
        private static string QuoteArg(string value)
        {
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(new char[] { ' ', '\t', '"' }) < 0)
            {
                return value;
            }
            string escaped = value.Replace("\"", "\\\"");
            int trailing = escaped.Length - escaped.TrimEnd('\\').Length;
            return "\"" + escaped + new string('\\', trailing) + "\"";
        }

        public int CreateProcess(string filepath, string args, Optype ot)
        {
            try
            {
                Process myprocess = new Process
                {
                    StartInfo = 
            {
                FileName = filepath, 
                Arguments = args,
                CreateNoWindow = true,//不是直接弹出黑框
                UseShellExecute = false,//false不是直接启动进程
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            }
                };
                // Called from the process's asynchronous reader once per line, and once with null
                // at end of stream.
                myprocess.OutputDataReceived += (o, e) =>
                {
                    if (ot == Optype.BTdown)
                    {
                        try
                        {
                            // The 13 is the length of " downloading ", and the text runs up to
                            // "fail:". With no "fail:", IndexOf gives -1, the length goes
                            // negative, and the catch below sends "alive".
                            if (!string.IsNullOrEmpty(e.Data) && e.Data.Contains(" downloading "))
                            {
                                int start_index = e.Data.IndexOf(" downloading ") + 13;
                                string[] spArr = e.Data.Substring(start_index, (e.Data.IndexOf("fail:") - start_index)).Replace("(", "").Replace(")", "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                // After parentheses are removed, only lines with exactly eight
                                // space-separated tokens are reported. For example, "A B C D E F G
                                // H" sends "A|B|C"; any other count sends nothing.
                                if (spArr.Length == 8)
                                {
                                    ProcessOutputData(string.Format("{0}|{1}|{2}", spArr[0], spArr[1], spArr[2]));
                                }
                            }
                            else if (!string.IsNullOrEmpty(e.Data) && e.Data.Contains(" seeding "))
                            {
                                // The 9 is the length of " seeding ", and parsing matches the
                                // downloading branch.
                                int start_index = e.Data.IndexOf(" seeding ") + 9;
                                string[] spArr = e.Data.Substring(start_index, (e.Data.IndexOf("fail:") - start_index)).Replace("(", "").Replace(")", "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                if (spArr.Length == 8)
                                {
                                    ProcessOutputData(string.Format("{0}|{1}|{2}", spArr[0], spArr[1], spArr[2]));
                                }
                            }
                            else
                            {
                                // Any other line, including null or empty end-of-stream data, is
                                // reported as "alive".
                                ProcessOutputData("alive");
                            }
                        }
                        catch
                        {
                            ProcessOutputData("alive");
                        }
                    }
                    else
                    {
                        // For other operations the raw line is passed on, including null when the
                        // stream ends.
                        ProcessOutputData(e.Data);
                    }
                };
                myprocess.ErrorDataReceived += (o, e) =>
                {
                    // Null marks the end of the error stream and is not forwarded.
                    if (e.Data != null)
                    {
                        ProcessErrorData(e.Data);
                    }
                };
                // Without this, the Exited event would not be raised.
                myprocess.EnableRaisingEvents = true;//执行完成事件
                myprocess.Exited += (o, e) =>
                {
                };
                myprocess.Start();
                // Asynchronous reading can only begin after Start; the output and error handlers
                // must already be attached at this point.
                myprocess.BeginOutputReadLine();
                myprocess.BeginErrorReadLine();
               // Returns at once without waiting for the tool to finish. The Process object is
               // local, so callers can refer to the process only by this ID.
               return myprocess.Id;
            }
            catch (Exception ex)
            { ClassLoger.Error("CreateProcess", ex.Message); }
            return -1;
        }
    }
}
