// 替身 (stand-in): 七牛 SDK 的 Qiniu.Util.ETag (文件 hash, 七牛公开的 qetag 算法):
// 按 4MB 分块取 SHA1; 一块时 0x16+SHA1, 多块时 0x96+SHA1(各块 SHA1 相连); URL 安全 Base64.
using System;
using System.IO;
using System.Security.Cryptography;

namespace Qiniu.Util
{
    public static class ETag
    {
        private const int BlockSize = 4 * 1024 * 1024;

        public static string CalcHash(string filePath)
        {
            using (FileStream fs = File.OpenRead(filePath))
            using (SHA1 sha1 = SHA1.Create())
            {
                int blocks = (int)((fs.Length + BlockSize - 1) / BlockSize);
                byte[] buffer = new byte[BlockSize];
                byte[] hashes = new byte[Math.Max(1, blocks) * 20];
                for (int i = 0; i < Math.Max(1, blocks); i++)
                {
                    int n = 0, r;
                    while (n < BlockSize && (r = fs.Read(buffer, n, BlockSize - n)) > 0)
                        n += r;
                    Array.Copy(sha1.ComputeHash(buffer, 0, n), 0, hashes, i * 20, 20);
                }
                byte[] result = new byte[21];
                if (blocks <= 1)
                {
                    result[0] = 0x16;
                    Array.Copy(hashes, 0, result, 1, 20);
                }
                else
                {
                    result[0] = 0x96;
                    Array.Copy(sha1.ComputeHash(hashes), 0, result, 1, 20);
                }
                return Convert.ToBase64String(result).Replace('+', '-').Replace('/', '_');
            }
        }
    }
}
