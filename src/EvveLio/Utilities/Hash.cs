/*
 * Computes MD5 digests as 32-character lowercase hex strings, from a string in a chosen encoding
 * or from raw bytes. Both overloads return an empty string instead of throwing when hashing fails,
 * for example on null input.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace EvveLio.Utilities
{
    [ComVisible(false)]
    public static class Hash
    {
        /// <summary>
        /// With no encoding given, ASCII is used, so characters outside ASCII are replaced by '?'
        /// before hashing. Pass Encoding.UTF8 to hash them faithfully.
        /// </summary>
        public static string MD5(string input, System.Text.Encoding encoding = null)
        {
            if (encoding == null)
            {
                encoding = System.Text.Encoding.ASCII;
            }
            try
            {
                System.Security.Cryptography.MD5CryptoServiceProvider md5Hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] data = encoding.GetBytes(input);
                byte[] hash = md5Hasher.ComputeHash(data);
                // BitConverter gives dash-separated uppercase pairs such as "0A-FF"; removing the
                // dashes and lowercasing gives "0aff".
                string calcMd5 = System.BitConverter.ToString(hash).Replace("-", "");
                return calcMd5.ToLower();
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        public static string MD5(byte[] input)
        {
            try
            {
                System.Security.Cryptography.MD5CryptoServiceProvider md5Hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] hash = md5Hasher.ComputeHash(input);
                string calcMd5 = System.BitConverter.ToString(hash).Replace("-", "");
                return calcMd5.ToLower();
            }
            catch (Exception ex)
            {
                return "";
            }
        }
    }
}
