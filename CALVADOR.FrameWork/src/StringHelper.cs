/*
 * String extension helpers: truncation to a maximum length, optionally with a suffix, and a
 * lowercase hex MD5 digest.
 */
using System.Security.Cryptography;

namespace CALVADOR.FrameWork
{
    /// <summary>
    /// 字符串帮助类
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// 给定字符串的长度，超过这个长度的字符将被截断
        /// 如果字符串长度不足时，则返回当前字符串
        /// </summary>
        /// <param name="text"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string Truncate(this string text, int length)
        {
            // A null text throws NullReferenceException, and a negative length makes Substring
            // throw.
            if (text.Length > length)
            {
                return text.Substring(0, length);
            }
            return text;
        }



        /// <summary>
        /// 重载Truncate方法
        /// 给定字符串的长度，超过这个长度的字符将被截断.
        /// 字符截断是追加给定的后缀
        /// </summary>
        /// <param name="text"></param>
        /// <param name="length"></param>
        /// <param name="suffix"></param>
        /// <returns></returns>
        public static string Truncate(this string text, int length, string suffix)
        {
            if (text.Length > length)
            {
                // The suffix comes after the cut, so "abcdef" with length 3 and suffix "..." gives
                // "abc...".
                return text.Substring(0, length) + suffix;
            }

            return text;
        }


        public static string MD5Encode(this string input)
        {
            MD5 md5 = MD5.Create();

            // Encoding.Default is the active code page, so the same non-ASCII text can hash
            // differently on differently configured machines.
            byte[] buffer = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(input));

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            for (int i = 0; i < buffer.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, giving 32 characters for the 16-byte
                // digest.
                sb.Append(buffer[i].ToString("x2"));
            }

            return sb.ToString();
        }
    }
}
