/*
 * String helpers for escaping characters, cutting text around markers, case-aware containment and
 * a reversible character shift driven by a key string. The cut helpers return an empty string when
 * a marker is missing rather than throwing, and SimpleDecode undoes SimpleEncode when both are
 * given the same key.
 */
using System;
using System.Linq;
using System.Text;

namespace Telsatra.CoreSpirePdfReporting
{
    static class StringExtensions
    {
        /// <summary>
        /// Puts escapeChar in front of every character of s that appears in chars; for example
        /// "a.b" with chars "." and escapeChar '/' gives "a/.b".
        /// </summary>
        internal static string EscapeChars(this string s, string chars, char escapeChar)
        {
            var sb = new StringBuilder();

            foreach (var this_char in s.ToCharArray())
            {
                if (chars.Contains(this_char))
                {
                    sb.Append(escapeChar);
                }
                sb.Append(this_char);
            }
            return sb.ToString();
        }

        internal static string GetTextAfter(this string s, string after)
        {
            //returns anything in <s> AFTER <after>
            int iPos=s.IndexOf(after);

            // A missing marker and a marker at the very end both give an empty string; "key=value"
            // after "=" gives "value".
            if (iPos==-1)
                return "";

            if (s.Length>iPos+after.Length)
                return s.Substring(iPos+after.Length);

            return "";
        }

        internal static string GetTextAfterLast(this string s, string after)
        {
            //returns anything in <s> AFTER (Last Instance of) <after>
            int iPos=s.LastIndexOf(after);

            if (iPos==-1)
                return "";

            if (s.Length>iPos+after.Length)
                return s.Substring(iPos+after.Length);

            return "";
        }

        internal static string GetTextBefore(this string s, string before)
        {
            //returns anything in <s> BEFORE <before>
            int iPos=s.IndexOf(before);

            if (iPos>=0)
                return s.Substring(0, iPos);

            return "";
        }

        internal static string GetTextBeforeLast(this string s, string before)
        {
            //returns anything in <s> BEFORE (Last Instance of) <before>
            int iPos=s.LastIndexOf(before);

            if (iPos >= 0)
                return s.Substring(0, iPos);

            return "";
        }

        internal static string GetTextBetween(this string s, string first, string second)
        {
            // Takes the text after the first marker, then the text before the next second marker
            // within that remainder; "a[b]c" with "[" and "]" gives "b", and a missing second
            // marker gives an empty string.
            return GetTextBefore(GetTextAfter(s, first), second);
        }


        internal static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            // With a null source the lifted comparison is false, so null never contains anything.
            return source?.IndexOf(toCheck, comp) >= 0;
        }

        internal static string SimpleEncode(this string s, string key)
        {

            if (key.Length <= 0)
                return s;

            var sresult = new StringBuilder();

            var ckey = key.ToCharArray();
            int iKeyPos = 0;

            foreach (var ch in s.ToCharArray())
            {
                // Works in a 95-value cycle offset by 31, adding the key character's offset and
                // wrapping above 95; 'A' (65) with key 'B' (66) gives 34 + 35 = 69, which is
                // output as char 100 ('d').
                int iChar = (int) ch - 31;

                iChar += (int) (ckey[iKeyPos] - 31);

                if (iChar > 95)
                    iChar = iChar - 95;

                sresult.Append((char) (iChar + 31));

                // The key starts over from its first character once it is used up.
                if (++iKeyPos >= ckey.Length)
                    iKeyPos = 0;
            }

            return sresult.ToString();

        }

        internal static string SimpleDecode(this string s, string key)
        {
            if (key.Length <= 0)
                return s;

            var sresult = new StringBuilder();

            var ckey = key.ToCharArray();
            int iKeyPos = 0;

            foreach (var ch in s.ToCharArray())
            {
                int iChar = (int) ch - 31;

                iChar -= (int) (ckey[iKeyPos] - 31);

                // Mirrors SimpleEncode by subtracting the key offset and wrapping at zero or
                // below, so 'd' with key 'B' gives 69 - 35 = 34, which turns back into 'A'.
                if (iChar <= 0)
                    iChar = iChar + 95;

                sresult.Append((char) (iChar + 31));

                if (++iKeyPos >= ckey.Length)
                    iKeyPos = 0;
            }

            return sresult.ToString();

        }

    }
}
