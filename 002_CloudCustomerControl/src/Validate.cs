/*
 * Makes a random four-character code each time an instance is created and checks a user's answer
 * against it, ignoring case and surrounding whitespace.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Controls;

namespace Cloud.CustomerControl
{
    /// <summary>
    ///  校验码图片验证。
    /// </summary>
    public class Validate
    {
        private const string CAPTCHA_KEY = "SilverCaptcha";//校验码,也可更改为其它名称

        //用于生成验证码的字母
        private static readonly char[] _charArray = "abcdefghijklmnopqrstuvwsyzABCDEFGHJKLMNPRSTUVWXYZ0123456789".ToCharArray();
        //生成验证码的四个的大小写字母和数字的组合
        public string CaptchaText { get; set; }
        /// <summary>
        /// Each instance gets its own code; CaptchaText has a public setter, so callers can
        /// overwrite it.
        /// </summary>
        public Validate()
        {
            //创建长度为4的字符数组
            char[] array = new char[4];
            // One byte from the cryptographic generator per character; each byte, taken modulo the
            // alphabet length, picks the character at that index.
            byte[] randomBytes = new byte[array.Length];
            using (RNGCryptoServiceProvider random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(randomBytes);
            }
            //循环4次
            for (int i = 0; i < array.Length; i++)
            {
                //获取一个0--“L”范围内的正整数,
                //并将L对应的字母存储在数组arrya中;
                //这一步是为了创建出一个包含字母的数组。
                array[i] = _charArray[randomBytes[i] % _charArray.Length];
            }

            //将字符数组array中包含的所有字符组合成字符串CaptchaText
            this.CaptchaText = new string(array);
        }

        /// <summary>
        /// 判断输入字符串是否和图片中的匹配（不区分大小写）。
        /// </summary>
        /// <param name="challengeResponse">case-insensitive 用户输入字符不区分大小写</param>
        /// <returns></returns>
        public bool IsHuman(string challengeResponse)
        {
            // The response is trimmed and then compared ordinally without regard to case, so "
            // abC1 " matches "ABc1"; a null response throws at Trim.
            if (string.Equals(challengeResponse.Trim(), this.CaptchaText, StringComparison.OrdinalIgnoreCase))
                return true;
            else
                return false;
        }
    }
}
