using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Common.com
{
    /// <summary>
    /// DES 加密: 明文(UTF-8) &lt;-&gt; Base64 密文
    /// </summary>
    public static class DESEncrypt
    {
        private static readonly DESEncryptor ins = new DESEncryptor("CloudKtv");

        public static DESEncryptor Ins
        {
            get { return ins; }
        }

        public static string Encrypt(string text)
        {
            return ins.Encrypt(text);
        }
    }

    public class DESEncryptor
    {
        private readonly byte[] key;

        public DESEncryptor(string key)
        {
            this.key = Encoding.ASCII.GetBytes(key.PadRight(8).Substring(0, 8));
        }

        public string Encrypt(string text)
        {
            using (DES des = DES.Create())
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(key, key), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(text ?? "");
                    cs.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public string Decrypt(string text)
        {
            using (DES des = DES.Create())
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(key, key), CryptoStreamMode.Write))
                {
                    byte[] data = Convert.FromBase64String(text ?? "");
                    cs.Write(data, 0, data.Length);
                }
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
