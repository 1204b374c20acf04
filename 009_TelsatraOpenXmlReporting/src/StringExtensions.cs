/*
 * Provides text helpers: escaping chosen characters, cutting a string around the first or last
 * occurrence of a marker, containment testing with a chosen comparison, and a reversible
 * key-driven character shift. Each helper builds a new string from its arguments alone.
 * SimpleDecode undoes SimpleEncode when both are given the same key.
 */
using System;
using System.Text;
using System.Linq;

namespace Telsatra.OpenXmlReporting
{
  internal static class StringExtensions
  {
    /// <summary>
    /// Puts escapeChar before each character of s that appears in chars; for example "a.b" with
    /// chars "." and '\\' gives "a\\.b". An empty chars returns a copy of s.
    /// </summary>
    internal static string EscapeChars(this string s, string chars, char escapeChar)
    {
      StringBuilder ret = new StringBuilder();

      foreach(var c in s.ToCharArray())
      {
        if(chars.Contains(c))
          ret.Append(escapeChar);
        ret.Append(c);
      }

      return ret.ToString();
    }

    /// <summary>
    /// Returns the text after the first occurrence of the marker, or empty when the marker is
    /// missing or ends the string; for example "k=v=w" with "=" gives "v=w".
    /// </summary>
    internal static string GetTextAfter(this string s, string after)
    {
      int start = s.IndexOf(after);

      if(start==-1)
        return "";

      else if(s.Length > start + after.Length)
        return s.Substring(start + after.Length);

      else return "";
    }

    /// <summary>
    /// Works like GetTextAfter but cuts at the last occurrence, so "k=v=w" with "=" gives "w".
    /// </summary>
    internal static string GetTextAfterLast(this string s, string after)
    {
      int start = s.LastIndexOf(after);

      if(start==-1)
        return "";

      else if(s.Length > start + after.Length)
        return s.Substring(start + after.Length);

      else return "";
    }

    /// <summary>
    /// A missing marker yields an empty string, not the whole input.
    /// </summary>
    internal static string GetTextBefore(this string s, string before)
    {
      int end = s.IndexOf(before);

      if(end >= 0)
        return s.Substring(0, end);

      else return "";
    }

   internal static string GetTextBeforeLast(this string s, string before)
    {
      int end = s.LastIndexOf(before);

      if(end >= 0)
        return s.Substring(0, end);

      else return "";
    }

    /// <summary>
    /// Chains the two cuts, so "a[b]c" with "[" and "]" gives "b"; the result is empty if either
    /// marker is missing.
    /// </summary>
    internal static string GetTextBetween(this string s, string first, string second)
    {
      string after = s.GetTextAfter(first);
      return after.GetTextBefore(second);
    }

    /// <summary>
    /// Returns false for a null source instead of throwing.
    /// </summary>
    internal static bool Contains(this string source, string toCheck, StringComparison comp)
    {
      return source != null && source.IndexOf(toCheck, comp) >= 0;
    }

    internal static string SimpleEncode(this string s, string key)
    {
      if(key.Length == 0)
        return s;

      StringBuilder ret = new StringBuilder();

      char[] keys = key.ToCharArray();

      int keyIdx = 0;

      foreach(var c in s.ToCharArray())
      {  
        // Shifts printable ASCII 32..126 down to 1..95, adds the key character's offset and wraps
        // by 95, so the output stays in 32..126; for example 'A' (34) with key 'B' (35) gives 69,
        // which is 'd'. The key repeats cyclically over the input.
        int newKey = c - 31;
        newKey = newKey + ((int)keys[keyIdx] - 31);
        if(newKey>95)
          newKey = newKey - 95;

        ret.Append((char)(newKey + 31));

        keyIdx = keyIdx + 1;
        if(keyIdx >= keys.Length)
          keyIdx = 0;
      }

      return ret.ToString();
    }

    internal static string SimpleDecode(this string s, string key)
    {
      if(key.Length == 0)
        return s;

      StringBuilder ret = new StringBuilder();

      char[] keys = key.ToCharArray();

      int keyIdx = 0;

      foreach(var c in s.ToCharArray())
      {  
        int newKey = c - 31;
        // Subtracts the same key offset and adds 95 when the result drops to zero or below, which
        // reverses SimpleEncode for input and key characters in 32..126; for example 'd' (69)
        // minus 35 gives 34, which is 'A'.
        newKey = newKey - ((int)keys[keyIdx] - 31);
        if(newKey<=0)
          newKey = newKey + 95;

        ret.Append((char)(newKey + 31));

        keyIdx = keyIdx + 1;
        if(keyIdx >= keys.Length)
          keyIdx = 0;
      }

      return ret.ToString();
    }
  }
}
