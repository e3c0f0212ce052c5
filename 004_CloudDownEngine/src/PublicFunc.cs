/*
 * Helpers for the socket protocol. Structs and ints are converted to and from byte arrays by
 * copying through a temporary unmanaged block. Text commands made of space and colon pieces are
 * parsed into caller-supplied arrays or a warning model. An error struct can be sent to a client.
 * The array parsers fill targets by position, so callers must pass arrays whose order and size
 * match the fields in the text.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.IO;
using Cloud.ShowModels;
using Common.com;
using System.Drawing;
using System.Drawing.Imaging;
namespace Cloud.DownEngine
{
    public class PublicFunc
    {

        #region 转化
        /// <summary>
        /// byte数组转换为对应的结构体
        /// </summary>
        /// <param name="bytes">输入的byte数组</param>
        /// <param name="type">要转换的结构类型</param>
        /// <returns>结构体实例</returns>
        public static object BytesToStruct(byte[] bytes, Type type)
        {
            // Only the first Marshal.SizeOf(type) bytes are read and any extra bytes are ignored;
            // for example, a 4-byte struct taken from a 6-byte array uses bytes 0 to 3. A buffer
            // that is too short yields null rather than an exception.
            int size = Marshal.SizeOf(type);
            if (size > bytes.Length)
            {
                return null;
            }
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            Marshal.Copy(bytes, 0, structPtr, size);
            object obj = Marshal.PtrToStructure(structPtr, type);
            // Freeing is fine here because PtrToStructure has already built a managed object from
            // the block.
            Marshal.FreeHGlobal(structPtr);
            return obj;
        }
        /// <summary>
        /// 结构转换为byte数组
        /// </summary>
        /// <param name="obj">结构体实例</param>
        /// <returns>byte数组</returns>
        public static byte[] StructToBytes(object obj)
        {
            int size = Marshal.SizeOf(obj);
            byte[] bytes = new byte[size];
            try
            {
                IntPtr structPtr = Marshal.AllocHGlobal(size);
                // The last argument is false because the block was just allocated and holds no
                // earlier structure to clean up.
                Marshal.StructureToPtr(obj, structPtr, false);
                Marshal.Copy(structPtr, bytes, 0, size);
                Marshal.FreeHGlobal(structPtr);
            }
            catch (Exception exp)
            {
                throw exp;
            }
            return bytes;
        }



        /// <summary>
        /// Drops the first word, splits the rest on ':' and keeps only the values, in order. For
        /// "CMD a:1 b:2 c:3", the pieces are "a", "1 b", "2 c" and "3". In each middle piece the
        /// text before its last space is a value, and the last piece is taken whole. So targets
        /// become "1", "2", "3". If the text has no space, IndexOf gives -1, +1 gives 0, and the
        /// whole string is kept.
        /// </summary>
        public void GetStrValue(string strSource, params object[] targets)
        {
            strSource = strSource.Substring(strSource.IndexOf(' ') + 1); //截取后面可转换的字段
            string strTmp = string.Empty;
            string[] strSourceArray = strSource.Split(':'); //分解单项
            
            for (int iIndex = 0; iIndex < strSourceArray.Length; iIndex++)
            {
                string strCurrentValue = strSourceArray[iIndex];
                //严格按照TagValue中实际值排列
                var iPosition = strCurrentValue.LastIndexOf(' ');
                string Dstr = "";
                if (iIndex < strSourceArray.Length - 1)
                {
                    strTmp = strCurrentValue.Substring(iPosition > 0 ? iPosition + 1 : 0);
                    // A middle piece with no inner space gives an empty value here, because the
                    // substring length becomes 0.
                    Dstr = strCurrentValue.Substring(0, iPosition > 0 ? iPosition : 0);
                }
                else
                {
                    Dstr = strCurrentValue.Substring(0);
                }
                // Index 0 holds the text before the first colon and is never stored. Piece i goes
                // to targets[i-1], and pieces beyond the length of targets are dropped.
                if (iIndex > 0)//第一个为命令
                {
                    if (targets.Length >= iIndex)
                        targets[iIndex - 1] = Dstr;
                }
            }
        }


        /// <summary>
        /// After the first word, splits on spaces and reads each token as key:value. Keys are
        /// matched without regard to case, and unknown keys are ignored. Only the text between the
        /// first and second colon is taken, so a value cannot hold a space and "ip:a:b" stores "a".
        /// Numeric fields go through ValidHelper.TryToInt with -1 or 0 passed as the fallback.
        /// </summary>
        public void GetWaringMsg(string strSource, ktv_warningsms model)
        {
            strSource = strSource.Substring(strSource.IndexOf(' ') + 1); //截取后面可转换的字段
            string[] strSourceArray = strSource.Split(' '); //分解单项
            string strTmp = string.Empty;
            if (strSourceArray.Length > 0)
            {
                for (int iIndex = 0; iIndex < strSourceArray.Length; iIndex++)
                {
                    string[] arr = strSourceArray[iIndex].Split(':');
                    switch (arr[0].ToLower())
                    {
                        case "msgid":
                            model.msgid = ValidHelper.TryToInt(arr[1], -1);
                            break;
                        case "content":
                            model.content = arr[1];
                            break;
                        case "ip":
                            model.ip = arr[1];
                            break;
                        case "warning":
                            model.warning =  ValidHelper.TryToInt(arr[1],-1);
                            break;
                        case "detectors":
                            model.detectors = ValidHelper.TryToInt(arr[1],0);
                            break;
                        case "disk":
                            model.disk = arr[1];
                            break;
                        case "label":
                            model.label = arr[1];
                            break;
                        case "diskmodel":
                            model.diskmodel = arr[1];
                            break;
                        case "desc":
                            model.descs = arr[1];
                            break;
                        case "space":
                            model.space = ValidHelper.TryToInt(arr[1],0);
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// 截取分隔符前面的字段
        /// </summary>
        /// <param name="strSource">要分割的字符串</param>
        /// <param name="c">分割时用的分隔符</param>
        /// <param name="targets">截取后分割的字段</param>
        public static void GetStrValue(string strSource, char c, params object[] targets) //分解
        {
            for (int i = 0; i < targets.Length; i++)
            {
                int iPostion = strSource.IndexOf(c);
                if (iPostion > 0)
                {
                    targets[i] = strSource.Substring(0, iPostion);
                    strSource = strSource.Substring(strSource.IndexOf(c) + 1); //-1是指去除“:”前面的值
                }
                else if (iPostion == 0)
                {
                    targets[i] = "";
                    strSource = strSource.Substring(1); //-1是指去除“:”前面的值
                }
                else
                {
                    targets[i] = strSource;
                }
            }
        }
        #endregion

        /// <summary>
        /// int转intPtr
        /// </summary>
        /// <param name="iIntNumber"></param>
        /// <returns></returns>
        public static byte[] IntToIntPtr(int iIntNumber)
        {            
            // Produces the four bytes of the int in the machine's native byte order; on a
            // little-endian machine, 1 becomes 01 00 00 00.
            byte[] bytes = new byte[sizeof(int)];
            IntPtr structPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(int));
            System.Runtime.InteropServices.Marshal.StructureToPtr(iIntNumber, structPtr, false);
            //从指针复制到byte数组
            System.Runtime.InteropServices.Marshal.Copy(structPtr, bytes, 0, sizeof(int));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(structPtr);

            return bytes;
        }
        /// <summary>
        /// 把byte数组转换为int
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static int ByteToInt(byte[] bytes)
        {
            // Reads the first four bytes in native byte order. A shorter array gives 0, which
            // cannot be told apart from an encoded zero.
            int size = sizeof(int);
            if (size > bytes.Length)
            {
                return 0;
            }           

            IntPtr structPtr = Marshal.AllocHGlobal(size);

            //将byte数组重新这样结构体指针中
            Marshal.Copy(bytes, 0, structPtr, size);

            //转换为一个结构体
            object obj = System.Runtime.InteropServices.Marshal.PtrToStructure(structPtr, typeof(int));

            //释放内存
            System.Runtime.InteropServices.Marshal.FreeHGlobal(structPtr);

            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// 在客户端版本过低 
        /// 发送错误提示
        /// </summary>
        /// <param name="socketClient"></param>
        /// <param name="errorInfos"></param>
        public static void SendErrorCodes(SocketClient socketClient, string errorInfos)
        {

            // The prefix is the integer 1, matching the single tagErrorCodes record sent right
            // after it.
            socketClient.Sock.Send(IntToIntPtr(1), sizeof(int), System.Net.Sockets.SocketFlags.None);//告诉客户端数据长度

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                // A one-element array of a struct type starts with a default-initialized element,
                // so only the error text is set before it is converted.
                tagErrorCodes[] errArr = new tagErrorCodes[1];
                errArr[0].szErrorInfo = errorInfos;
                byte[] bytes = StructToBytes(errArr[0]);//转换为二进制数据
                ms.Write(bytes, 0, bytes.Length);

                // GetBuffer can return an array larger than the data written, so the length passed
                // is ms.Length, which sends only the written bytes.
                socketClient.Sock.Send(ms.GetBuffer(), System.Convert.ToInt32(ms.Length), SocketFlags.None);//传递即时信息

            }
        }

        /// <summary>
        /// Image转为二进制
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static byte[] imageToByteArray(Image image)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Redraws the image into a new Bitmap and saves it in the source image's
                // RawFormat, so the bytes use the same format the image was loaded in.
                using (Bitmap bitmap = new Bitmap(image))
                {
                    bitmap.Save(ms, image.RawFormat);
                }               
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Skips to just after the first colon, then for each target takes the text up to the next
        /// space and moves past the next colon. So "X:v0 k1:v1 k2:v2 k3:v3 k4:my song" gives "v0",
        /// "v1", "v2", "v3" and then "my song". The fifth target, index 4, takes the whole
        /// remainder, so it may contain spaces.
        /// </summary>
        public void GetStrValueForZxing(string strSource, params object[] targets) //分解
        {
            strSource = strSource.Substring(strSource.IndexOf(':') + 1); //获取；encoding:utf-8 dongle:23456 editor:user1 suid:2131 songName:song1
            for (int iIndex = 0; iIndex < targets.Length; iIndex++)
            {

                int iValuePosition = 0;
                //播放名称可能包含空格
                if (iIndex == 4)
                {
                    iValuePosition = strSource.Length;
                }
                else
                {
                    iValuePosition = strSource.IndexOf(' ');//获取 " "前面的值
                }
                if (iValuePosition >= 0)
                {
                    targets[iIndex] = strSource.Substring(0, iValuePosition);
                    strSource = strSource.Substring(strSource.IndexOf(':') + 1); //-1是指去除“:”前面的值
                }
                else
                {
                    // Reached only when no space is left. The remainder is copied without
                    // advancing, so any later targets would receive the same text.
                    targets[iIndex] = strSource;
                }
            }
        }
    }
}
