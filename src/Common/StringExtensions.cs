/*
 * Hashes the UTF-8 bytes of a string with MD5 and returns 32 lowercase hex characters; a null
 * string throws from Encoding.GetBytes.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace JALDERO.Common
{
    /// <summary>
    /// 字符串扩展
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// UTF-8文本的MD5(小写十六进制)
        /// </summary>
        public static string GetMd5Hash(this string input)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        }
    }
}
