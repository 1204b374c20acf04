using System;
using System.IO;
using System.Text;
using System.Linq;

namespace Telsatra.AgiliProve.Core.API.Extensions
{
	public static class StringExtensions
	{
		private static int MAX = 126;
		private static int MAX_EXT = 65535;

		/// <summary>
		/// Puts escapeChar before each character found in chars; the escape character itself is
		/// escaped only when it appears in chars.
		/// </summary>
		public static string EscapeChars(this string s, string chars, char escapeChar)
		{
			StringBuilder escapedString = new StringBuilder();
			foreach (char c in s.ToCharArray())
			{
				if (chars.Contains(c))
				{
					escapedString.Append(escapeChar);
				}
				escapedString.Append(c);
			}

			return escapedString.ToString();
		}

		public static string GetTextAfter(this string s, string after)
		{
			int afterIndex = s.IndexOf(after);
			if (afterIndex != -1)
			{
				// A match at the very end returns "", the same as no match.
				if (s.Length > (afterIndex + after.Length))
				{
					return s.Substring((afterIndex + after.Length));
				}
			}
			
			return "";
		}

		public static string GetTextAfterLast(this string s, string after)
		{
			int afterIndex = s.LastIndexOf(after);
			if (afterIndex != -1)
			{
				if (s.Length > (afterIndex + after.Length))
				{
					return s.Substring((afterIndex + after.Length));
				}
			}

			return "";
		}

		public static string GetTextBefore(this string s, string before)
		{
			int beforeIndex = s.IndexOf(before);
			// No match returns "", not the whole string.
			if (beforeIndex >= 0)
			{
				return s.Substring(0, beforeIndex);
			}

			return "";
		}

		public static string GetTextBeforeLast(this string s, string before)
		{
			int beforeIndex = s.LastIndexOf(before);
			if (beforeIndex >= 0)
			{
				return s.Substring(0, beforeIndex);
			}

			return "";
		}

        public static string GetTextBetween(this string s, string first, string second)
        {
            // Text after the first "first", cut at the next "second"; "" if either is missing.
            return s.GetTextAfter(first).GetTextBefore(second);
        }

        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            // A null source gives false; a null toCheck throws.
            return source != null 
                && (source.IndexOf(toCheck, comp) >= 0);
        }

        public static string StripSpaces(this string s)
        {
            return s.Replace(" ", "");
        }

        #region Char encoding
        public static string SimpleEncode(this string s, string key)
		{
			// The range is 95 codes above 31, that is printable ASCII 32..126, when input and key
			// stay within it.
			return SimpleEncode(s, key, MAX - 31);
		}

		public static string SimpleEncodeHex(this string s, string key)
		{
			var resultString = s.SimpleEncode(key);
			var sbRet = new StringBuilder();
			foreach (var result in resultString.ToCharArray())
			{
				// Two hex digits per char suit only codes up to 255; the hex decoder reads fixed
				// pairs.
				sbRet.Append(((int)result).ToString("X2"));
			}

			return sbRet.ToString();
		}

		public static string SimpleEncodeExt(this string s, string key)
		{
			return SimpleEncode(s, key, MAX_EXT - 31);
		}

		public static string SimpleEncodeExtHex(this string s, string key)
		{
			var resultString = SimpleEncode(s, key, MAX_EXT - 31);
			var sbRet = new StringBuilder();
			foreach (var result in resultString.ToCharArray())
			{
				// Four hex digits per char cover the whole UTF-16 range.
				sbRet.Append(((int)result).ToString("X4"));
			}

			return sbRet.ToString();
		}

		private static string SimpleEncode(string encodeString, string key, int useMax)
		{
			// If the key is empty, return the string intact.
			if (key.Length <= 0)
				return encodeString;

			var retSqu = new StringBuilder();
			var keySqu = key.ToCharArray();
			int keySquLoc = 0;
			foreach (char entryChar in encodeString.ToCharArray())
			{
				// Each char and key char are shifted by 31 and added, with a single wrap at
				// useMax. Example with MAX: 'A' (65) plus key 'B' (66) gives 34+35=69, then
				// 69+31=100, which is 'd'.
				var loc = (int)entryChar - 31;
				loc += ((int)keySqu[keySquLoc] - 31);

                // Only one subtraction, so input or key chars outside the range may leave results
                // beyond it.
                if (loc > useMax)
				{
					loc -= useMax;
				}

				retSqu.Append((char)(loc + 31));

				// Keep going with the key squence if the string continues.
				keySquLoc++;
				// The key repeats cyclically over the input.
				if (keySquLoc >= keySqu.Length) keySquLoc = 0;
			}

			// Return what we have made!
			return retSqu.ToString();
		}

		public static string SimpleDecode(this string s, string key)
		{
			return SimpleDecode(s, key, MAX - 31);
		}

		public static string SimpleDecodeHex(this string s, string key)
		{
			var decodedString = new StringBuilder();
			for (var i = 0; i < s.Length; i+=2)
			{
				decodedString.Append((char)(Convert.ToInt32(s.Substring(i, 2), 16)));
			}
			
			return decodedString.ToString().SimpleDecode(key);
		}

		public static string SimpleDecodeExt(this string s, string key)
		{
			return SimpleDecode(s, key, MAX_EXT - 31);
		}

		public static string SimpleDecodeExtHex(this string s, string key)
		{
			var decodedString = new StringBuilder();
			for (var i = 0; i < s.Length; i += 4)
			{
				decodedString.Append((char)(Convert.ToInt32(s.Substring(i, 4), 16)));
			}

			// Decodes with the base range, not the Ext range, even though the Ext encoder produced
			// the data.
			return decodedString.ToString().SimpleDecode(key);
		}

		private static string SimpleDecode(string encodeString, string key, int useMax)
		{
			// If the key is empty, return the string intact.
			if (key.Length <= 0)
				return encodeString;

			var resultString = new StringBuilder();
			var keySqu = key.ToCharArray();
			int keySquLoc = 0;
			foreach (char entryChar in encodeString.ToCharArray())
			{
				var loc = (int)entryChar - 31;
				loc -= ((int)keySqu[keySquLoc] - 31);
				// Mirrors the encoder's wrap; loc==0 maps to useMax, so the encode/decode round
				// trip holds for in-range chars.
				if (loc <= 0)
				{
					loc += useMax;
				}
				resultString.Append((char)(loc + 31));

				// Keep going with the key squence if the string continues.
				keySquLoc++;
				if (keySquLoc >= keySqu.Length) keySquLoc = 0;
			}

			// Return what we have made!
			return resultString.ToString();
		}
		#endregion

        public static string CleanFileName(this string s, char replaceChar = '-')
        {
            string fileName = s;

            //Replace the InvalidFileChars with the replacement parameter
            var replaced = Path.GetInvalidFileNameChars().Aggregate(fileName, (current, badChar) => current.Replace(badChar, replaceChar));

            return replaced;
        }

        public static string CleanPathName(this string s, char replaceChar = '-')
        {
            string pathName = s;

            //Replace the InvalidPathChars with the replacement parameter
            pathName = Path.GetInvalidPathChars().Aggregate(pathName, (current, badChar) => current.Replace(badChar, replaceChar));

            //Replace '/' in file names with replaceChar
            pathName = pathName.Replace('/', replaceChar);

            return pathName;
        }

        static readonly string[] SizeSuffixes = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        public static string DataSizeString(this long value)
        {
            //Number of decimals to display when the value is over 1000
            int decimalPlaces = 2;

            //long.MinValue and int.MinValue are edge cases where calling Math.Abs throws an OverflowException,
            //so we ignore those cases for the purposes of these examples
            if (value < 0) { return "-" + DataSizeString(-value); }

            int i = 0;
            decimal dValue = value;

            //Set i so we get the correct prefix for the value passed
            while (Math.Round(dValue,decimalPlaces) >= 1000)
            {
                // Divides by 1024 while the threshold is 1000, so a value of 1000 to 1023 bytes
                // shows as "0.98 KB"; 1536 shows as "1.50 KB".
                dValue /= 1024;
                i++;
            }

            //We Check the decimal count down here, and format the value string with proper decimals and prefix.
            return string.Format("{0:n" + ((i > 0) ? decimalPlaces : 0) + "} {1}", dValue, SizeSuffixes[i]);
        }

        public static string DataSizeString(this long value, string sizeSuffix)
        {
            //Number of decimals to display when the value is over 1000
            int decimalPlaces = 2;

            // An unknown suffix gives -1, which ends the loop at once and shows plain bytes.
            int iSuffix = SizeSuffixes.ToList().IndexOf(sizeSuffix);
            int i = 0;
            decimal dValue = value;

            //Set i so we get the correct prefix for the value passed, capping it at the requested suffix
            while (i < iSuffix && Math.Round(dValue, decimalPlaces) >= 1000)
            {
                dValue /= 1024;
                i++;
            }

            //We Check the decimal count down here, and format the value string with proper decimals and prefix.
            return string.Format("{0:n" + ((i > 0) ? decimalPlaces : 0) + "} {1}", dValue, SizeSuffixes[i]);
        }
   }
}
