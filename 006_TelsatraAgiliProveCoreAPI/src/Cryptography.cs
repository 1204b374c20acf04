/*
 * Turns a string into a lowercase hexadecimal digest. It computes SHA-256 over the string's UTF-8
 * bytes or MD5 over its ASCII bytes, and both methods are static and keep no state.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Telsatra.AgiliProve.Core.API
{
    public class Cryptography

    {
        public static string ComputeHash(string value)
        {
            String hash = "";
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(value);
                byte[] hashByte = sha256.ComputeHash(bytes);
                var readabletext = Encoding.UTF8.GetString(hashByte);
                // BitConverter gives text such as "AB-01-FF"; dropping the dashes and lowering the
                // case leaves 64 hex characters for the 32-byte hash.
                hash = BitConverter.ToString(hashByte).Replace("-", "").ToLower();
            }
            return hash;
        }

        public static string GetMD5(string s)
        {
            // Null or empty input returns an empty string instead of a digest.
            if (s == null || s.Length <= 0)
            {
                return "";
            }
            MD5 md5 = MD5.Create();
            byte[] inputBytes = Encoding.ASCII.GetBytes(s);
            byte[] hash = md5.ComputeHash(inputBytes);

            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
            {
                // The "x2" format writes each byte as two lowercase hex digits, so the 16-byte
                // hash becomes 32 characters.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
