/*
 * Static helpers for log text, string slicing and escaping, a key-based character shift with hex
 * forms, file and path name cleanup, byte-size formatting and XML attribute reads. The slicing
 * helpers return an empty string, never null, when a marker is missing. The private SimpleEncode
 * and SimpleDecode hold the shared shift logic. The public encode variants choose a wrap size from
 * MAX or MAX_EXT and may render the result as fixed-width hex. The decode variants parse any hex
 * back into characters and then shift back with the key.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Telsatra.AgiliProve.Core.API.Extensions {
    public static class ObjectExtensions {
        /// <summary>
        /// fields is dynamic, so Count is bound at run time. Null, or a value without a usable
        /// Count, gives an empty string; a three-item list gives Fields(Count=3).
        /// </summary>
        public static string LogFields(dynamic fields) {
            if (fields == null) {
                return "";
            }
            try {
                return "Fields(Count=" + fields.Count.ToString() + ")";
            } catch {
                return "";
            }
        }
    }

    public static class StringExtensions {
        /// <summary>
        /// Puts escapeChar before every character of s that also appears in chars. For example
        /// "a.b" with chars "." and '#' becomes "a#.b".
        /// </summary>
        public static string EscapeChars(this string s, string chars, char escapeChar) {
            var sb = new StringBuilder();

            foreach (char c in s.ToCharArray()) {
                if (chars.Contains(c)) {
                    sb.Append(escapeChar);
                }
                sb.Append(c);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns everything after "after"
        /// </summary>
        public static string GetTextAfter(this string s, string after) {
            // Uses the first match, so "k=v=w" with "=" gives "v=w". A marker that is absent or
            // sits at the very end gives an empty string.
            var index = s.IndexOf(after);
            if (index == -1) {
                return "";
            }

            if (s.Length > index + after.Length) {
                return s.Substring(index + after.Length);
            }
            return "";
        }

        /// <summary>
        /// Works like GetTextAfter but from the last match, so "k=v=w" with "=" gives "w".
        /// </summary>
        public static string GetTextAfterLast(this string s, string after) {
            var index = s.LastIndexOf(after);
            if (index == -1) {
                return "";
            }

            if (s.Length > index + after.Length) {
                return s.Substring(index + after.Length);
            }
            return "";
        }

        /// <summary>
        /// Returns everything before "before"
        /// </summary>
        public static string GetTextBefore(this string s, string before) {
            // A missing marker gives an empty string, not s itself. "a.b.c" with "." gives "a".
            var index = s.IndexOf(before);
            if (index >= 0) {
                return s.Substring(0, index);
            }
            return "";
        }

        /// <summary>
        /// Cuts at the last match, so "a.b.c" with "." gives "a.b".
        /// </summary>
        public static string GetTextBeforeLast(this string s, string before) {
            var index = s.LastIndexOf(before);
            if (index >= 0) {
                return s.Substring(0, index);
            }
            return "";
        }

        public static string GetTextBetween(this string s, string first, string second) {
            // Takes the text after the first occurrence of first, then the part of that remainder
            // before the first occurrence of second. "x[1][2]" with "[" and "]" gives "1", and a
            // missing second gives an empty string.
            return s.GetTextAfter(first).GetTextBefore(second);
        }

        /// <summary>
        /// Helper method for string.Contains that does not fail on null.
        /// </summary>
        public static bool Contains(this string source, string toCheck, StringComparison comp) {
            // Adds a comparison mode such as StringComparison.OrdinalIgnoreCase and returns false
            // for a null source.
            if (source == null) {
                return false;
            }
            return !(source.IndexOf(toCheck, comp) < 0);
        }

        /// <summary>
        /// Removes all spaces
        /// </summary>
        public static string StripSpaces(this string s) {
            // Removes only the space character; tabs and other whitespace stay.
            return s.Replace(" ", "");
        }

        /// <summary>
        /// The wrap size for the character shift is each limit minus 31, which gives 95 here and
        /// 65504 for MAX_EXT.
        /// </summary>
        private static int MAX = 126;
        private static int MAX_EXT = 65535;
        public static string SimpleEncode(this string s, string key) {
            return SimpleEncode(s, key, MAX - 31);
        }

        /// <summary>
        /// Each shifted character becomes two uppercase hex digits, so code 100 becomes "64".
        /// </summary>
        public static string SimpleEncodeHex(this string s, string key) {
            var res = SimpleEncode(s, key, MAX - 31);

            var sb = new StringBuilder();
            foreach (char c in res.ToCharArray()) {
                sb.Append(((int)c).ToString("X2"));
            }
            return sb.ToString();
        }

        public static string SimpleEncodeExt(this string s, string key) {
            return SimpleEncode(s, key, MAX_EXT - 31);
        }

        /// <summary>
        /// Uses four hex digits per character so that codes up to 65535 fit; code 100 becomes
        /// "0064".
        /// </summary>
        public static string SimpleEncodeExtHex(this string s, string key) {
            var res = SimpleEncode(s, key, MAX_EXT - 31);

            var sb = new StringBuilder();
            foreach (char c in res.ToCharArray()) {
                sb.Append(((int)c).ToString("X4"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Each character is lowered by 31, has the key character (also lowered by 31) added, is
        /// wrapped once by useMax and is raised by 31 again. The key repeats from its start when it
        /// runs out. With useMax 95, 'A' (65) and key 'B' (66) give 34 + 35 = 69 and output code
        /// 100. 'z' with key 'z' gives 182, which wraps to 87 and outputs code 118. An empty key
        /// returns the input unchanged.
        /// </summary>
        private static string SimpleEncode(string encodeString, string key, int useMax) {
            if (key.Length <= 0) {
                return encodeString;
            }

            var sbOutput = new StringBuilder();
            var keychars = key.ToCharArray();
            int keyIndex = 0;

            foreach (char c in encodeString.ToCharArray()) {
                var n = (int)c - 31;

                n += (int)keychars[keyIndex] - 31;
                if (n > useMax) {
                    n -= useMax;
                }

                sbOutput.Append((char)(n + 31));

                keyIndex++;
                if (keyIndex >= keychars.Length) {
                    keyIndex = 0;
                }
            }

            return sbOutput.ToString();
        }

        public static string SimpleDecode(this string s, string key) {
            return SimpleDecode(s, key, MAX - 31);
            }

        /// <summary>
        /// Reads two hex digits per character, so s must have an even length; a trailing single
        /// digit makes Substring throw.
        /// </summary>
        public static string SimpleDecodeHex(this string s, string key) {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i += 2) {
                sb.Append((char)Convert.ToInt32(s.Substring(i, 2), 16));
            }
            string decodeString = sb.ToString();
            return SimpleDecode(decodeString, key, MAX - 31);
        }

        public static string SimpleDecodeExt(this string s, string key) {
            return SimpleDecode(s, key, MAX_EXT - 31);
        }

        /// <summary>
        /// Reads four hex digits per character, so the length of s must be a multiple of four.
        /// </summary>
        public static string SimpleDecodeExtHex(this string s, string key) {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i += 4) {
                sb.Append((char)Convert.ToInt32(s.Substring(i, 4), 16));
            }
            string decodeString = sb.ToString();
            return SimpleDecode(decodeString, key, MAX - 31);
        }

        /// <summary>
        /// Reverses the encode loop: it subtracts the lowered key character and adds useMax back
        /// when the result is zero or below. Code 100 with key 'B' gives 69 - 35 = 34, which is
        /// 'A'. Code 118 with key 'z' gives -4, which becomes 91, which is 'z'.
        /// </summary>
        private static string SimpleDecode(string encodeString, string key, int useMax) {
            if (key.Length <= 0) {
                return encodeString;
            }

            var sbOutput = new StringBuilder();
            var keychars = key.ToCharArray();
            int keyIndex = 0;

            foreach (char c in encodeString.ToCharArray()) {
                Int32 n = (int)c - 31;

                n -= (int)keychars[keyIndex] - 31;
                if (n <= 0) {
                    n += useMax;
                }

                sbOutput.Append((char)(n + 31));

                keyIndex++;
                if (keyIndex >= keychars.Length) {
                    keyIndex = 0;
                }
            }

            return sbOutput.ToString();
        }

        /// <summary>
        /// Replaces each character from Path.GetInvalidFileNameChars, a set that depends on the
        /// platform, with replaceChar. On Windows "a:b?.txt" becomes "a-b-.txt".
        /// </summary>
        public static string CleanFileName(this string s, char replaceChar = '-') {
            string result = s;
            foreach (char c in Path.GetInvalidFileNameChars()) {
                result = result.Replace(c, replaceChar);
            }
            return result;
        }

        /// <summary>
        /// After the invalid-path set, '/' is also replaced explicitly, so "a/b" becomes "a-b".
        /// </summary>
        public static string CleanPathName(this string s, char replaceChar = '-') {
            string result = s;
            foreach (char c in Path.GetInvalidPathChars()) {
                result = result.Replace(c, replaceChar);
            }
            // Why does it not get it in the invalid list?
            result = result.Replace('/', replaceChar);
            return result;
        }

        /// <summary>
        /// Divides by 1024 while the value rounded to two decimals is at least 1000. So 999 gives
        /// "999 bytes", 1000 gives "0.98 KB" and 1536 gives "1.50 KB". Negative values get a
        /// leading minus and are formatted by their magnitude. Bytes show no decimals and larger
        /// units show two, with culture group separators.
        /// </summary>
        public static string DataSizeString(this Int64 value) {
            // start off with raw bytes
            const int decimalNumbers = 2;

            string ret = string.Empty;
            if (value < 0) {
                ret = "-";
                value = -value;
            }

            int suffix = 0;
            decimal sizeInSuffix = value;
            while (decimal.Round(sizeInSuffix, decimalNumbers) >= 1000) {
                sizeInSuffix /= 1024;
                suffix++;
            }

            int useDecimals = suffix > 0 ? decimalNumbers : 0;
            return ret + string.Format($"{{0:n{useDecimals}}} {{1}}", sizeInSuffix, SizeSuffixes[suffix]);
        }
        /// <summary>
        /// The index into this array equals the number of 1024 divisions done.
        /// </summary>
        private static readonly string[] SizeSuffixes = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        /// <summary>
        /// Scales only up to the named unit, and stops earlier once the rounded value falls below
        /// 1000; 5000000 with "KB" gives "4,882.81 KB". An unknown suffix gives index -1, so the
        /// value stays in bytes. Negative values also always stay in bytes.
        /// </summary>
        public static string DataSizeString(this Int64 value, string sizeSuffix) {
            const int decimalNumbers = 2;
            var suffixIndex = SizeSuffixes.ToList().IndexOf(sizeSuffix);

            int suffix = 0;
            decimal sizeInSuffix = value;
            while (suffix < suffixIndex && decimal.Round(sizeInSuffix, decimalNumbers) >= 1000) {
                sizeInSuffix /= 1024;
                suffix++;
            }

            int useDecimals = suffix > 0 ? decimalNumbers : 0;
            return string.Format($"{{0:n{useDecimals}}} {{1}}", sizeInSuffix, SizeSuffixes[suffix]);
        }
    }

    public static class XElementExtensions {
        /// <summary>
        /// A missing attribute and an empty one both give an empty string.
        /// </summary>
        public static string GetAttributeString(this XElement el, string attribName) {
            var attrib = el.Attribute(attribName);
            if (attrib == null) {
                return "";
            }
            return attrib.Value;
        }
    }
}
