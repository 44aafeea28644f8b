using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace GameCore
{

	public static class StringExtension
	{
		public static bool IsMultiline(this string str)
		{
			if (str == null)
			{
				return false;
			}
			for (int i = 0; i < str.Length; i++)
			{
				if (str[i] == '\n')
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// An empty or null string has 0 lines; otherwise each '\n' adds one, so "a\n" counts 2.
		/// </summary>
		public static int GetLineCount(this string str)
		{
			if (str.IsNullOrEmpty())
			{
				return 0;
			}
			int lineCount = 1;
			for (int i = 0; i < str.Length; i++)
			{
				if (str[i] == '\n')
				{
					lineCount++;
				}
			}
			return lineCount;
		}

		/// <summary>
		/// Each match's Index refers to the original string, so the matches are replaced from the last
		/// one back and a replacement of another length does not shift the ones still to come.
		/// </summary>
		public static string Replace(this MatchCollection matches, string source, string replacement)
		{
			foreach (Match match in matches.Cast<Match>().Reverse())
			{
				source = match.Replace(source, replacement);
			}
			return source;
		}

		public static string Replace(this Match match, string source, string replacement)
		{
			if (!match.Success)
			{
				return source;
			}
			return source.Substring(0, match.Index) + replacement + source.Substring(match.Index + match.Length);
		}

		public static string Replace(this Group g, string source, string replacement)
		{
			if (!g.Success)
			{
				return source;
			}
			return source.Substring(0, g.Index) + replacement + source.Substring(g.Index + g.Length);
		}

		public static MatchCollection RegexMatches(this string str, string pattern)
		{
			return Regex.Matches(str, pattern);
		}

		public static Match RegexMatch(this string str, string pattern)
		{
			return Regex.Match(str, pattern);
		}

		public static bool RegexIsMatch(this string str, string pattern)
		{
			return Regex.IsMatch(str, pattern);
		}

		public static string[] RegexSplit(this string str, string pattern)
		{
			if (str == null)
			{
				return null;
			}
			return Regex.Split(str, pattern);
		}

		public static string RegexReplace(this string str, string pattern, string replacement)
		{
			if (str == null)
			{
				return null;
			}
			return Regex.Replace(str, pattern, replacement);
		}

		public static string RegexReplace(this string str, string pattern, string replacement, RegexOptions option)
		{
			if (str == null)
			{
				return null;
			}
			return Regex.Replace(str, pattern, replacement, option);
		}

		public static string[] SplitAndRemoveEmpty(this string str, string spe)
		{
			if (str == null)
			{
				return null;
			}
			return str.Split(new string[]
			{
				spe
			}, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// Both indices are inclusive: "hello" with 1 and 3 gives "ell". Returns null for
		/// out-of-range or reversed indices.
		/// </summary>
		public static string TrySubStringByIndex(this string str, int startIndex, int endIndex)
		{
			if (str == null)
			{
				return null;
			}
			if (str.IsIndexOutOfArrayRange(startIndex) || str.IsIndexOutOfArrayRange(endIndex))
			{
				return null;
			}
			if (endIndex < startIndex)
			{
				return null;
			}
			return str.Substring(startIndex, endIndex - startIndex + 1);
		}

		/// <summary>
		/// Same inclusive range as above, but returns the string unchanged instead of null.
		/// </summary>
		public static string TryRemoveByIndex(this string str, int startIndex, int endIndex)
		{
			if (str == null)
			{
				return str;
			}
			if (str.IsIndexOutOfArrayRange(startIndex) || str.IsIndexOutOfArrayRange(endIndex))
			{
				return str;
			}
			if (endIndex < startIndex)
			{
				return str;
			}
			return str.Remove(startIndex, endIndex - startIndex + 1);
		}

		static bool IsIndexOutOfArrayRange(this string str, int index)
		{
			return index < 0 || !(index < str.Length);
		}

		public static string FirstCharToUpper(this string input)
		{
			if (input == null || input.Length <= 0)
			{
				return input;
			}
			return input.First().ToString().ToUpper() + input.Substring(1);
		}

		public static string[] SplitAndTrim(this string text, char sp)
		{
			return text.SplitAndTrim(sp.ToString());
		}

		public static string[] SplitAndTrim(this string text, string sp)
		{
			if (text == null)
			{
				return null;
			}
			string[] array = text.Split(new string[]
			{
				sp
			}, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = array[i].Trim();
			}
			return array;
		}

		private static readonly string[] sizeSuffixes = new string[]
		{
			"bytes",
			"KB",
			"MB",
			"GB",
			"TB",
			"PB",
			"EB",
			"ZB",
			"YB"
		};

		/// <summary>
		/// Divides by 1024 while the rounded value is 1000 or more, so 1,048,576 shows "1.0 MB" and
		/// 1000 shows "1.0 KB". A ulong never passes "EB", so the suffix index stays in range.
		/// </summary>
		public static string GetPrettyByteSize(ulong value, int decimalPlaces = 1)
		{
			int suffixIndex = 0;
			decimal size = value;
			while (Math.Round(size, decimalPlaces) >= 1000m)
			{
				size /= 1024m;
				suffixIndex++;
			}
			return string.Format("{0:n" + decimalPlaces + "} {1}", size, StringExtension.sizeSuffixes[suffixIndex]);
		}

		/// <summary>
		/// Removes the first occurrence anywhere in the string, not only at the start.
		/// </summary>
		public static string RemoveStart(this string target, string trimString)
		{
			var index = target.IndexOf(trimString);
			return index == -1 ? target : target.Remove(index, trimString.Length);    // `"Hello World".RemoveStart("World") => `"Hello "`
		}

		/// <summary>
		/// Removes the last occurrence anywhere in the string, not only at the end.
		/// </summary>
		public static string RemoveEnd(this string target, string trimString)
		{
			var index = target.LastIndexOf(trimString);
			return index == -1 ? target : target.Remove(index, trimString.Length);    // `"Hello World".RemoveEnd("World") => "Hello "`
		}

		public static bool IsNullOrEmpty(this string a)
		{
			return String.IsNullOrEmpty(a);
		}

		// http://answers.unity3d.com/questions/574469/string-join-in-unityscript.html -> join()
		public static string JoinStrings(this IEnumerable<string> texts, string separator)
		{
			return string.Join(separator, texts.ToArray());
		}

		/// <summary>
		/// Reads the JSON text as a T with the game's JSON settings; default when it is not a T.
		/// </summary>
		public static T DeserializeJsonStringTo<T>(this string json)
		{
			return GameJsonUtility.FromJson<T>(json);
		}

		/// <summary>
		/// Determines whether [contains ignore case] [the specified b].
		/// </summary>
		/// <returns><c>true</c> if [contains ignore case] [the specified b]; otherwise, <c>false</c>.</returns>
		/// <param name="a">The source string</param>
		/// <param name="b">The string that will be searched within a</param>
		public static bool ContainsIgnoreCase(this string a, string b)
		{
			if (a == null || b == null) return false;
			return a.ToLower().Contains(b.ToLower());
		}

		/// <summary>
		/// Determines whether the specified <see cref="System.String"/> is equal to the current <see cref="T:System.String"/>
		/// by ignoring the cace.</summary>
		/// <param name="a">The string to compare</param>
		/// <param name="b">The value to compare</param>
		public static bool EqualsIgnoreCase(this string a, string b)
		{
			if (a == null || b == null) return false;
			return a.ToLower() == b.ToLower();
		}

		public static bool StartsWithIgnoreCase(this string a, string b)
		{
			if (a == null || b == null) return false;
			return a.ToLower().StartsWith(b.ToLower());
		}

		public static bool EndsWithIgnoreCase(this string a, string b)
		{
			if (a == null || b == null) return false;
			return a.ToLower().EndsWith(b.ToLower());
		}

		/// <summary>
		/// Uppercases the first character and inserts a space before every following uppercase character.
		/// example: "helloWorld" returns "Hello World"
		/// </summary>
		/// <param name="the_string">input string</param>
		/// <returns></returns>
		public static string ToProperCase(this string the_string)
		{
			if (the_string == null)
				return the_string;

			// A single character is upper-cased; an empty string is returned as it is.
			if (the_string.Length < 2)
				return the_string.ToUpper();

			string first = the_string.Substring(0, 1).ToUpper();
			for (int i = 1; i < the_string.Length; i++)
			{
				if (Char.IsUpper(the_string[i]))
					first += " ";
				first += the_string[i];
			}
			return first;
		}

		public static string Lerp(this string text, float time)
		{
			return Lerp(text, 0, text.Length, time);
		}
		/// <summary>
		/// Returns a prefix of the clamped range that grows with time, e.g. "abcdef" from 0 to 6 at
		/// time 0.5 gives "abc". After clamping startIndex
		/// is never greater than endIndex.
		/// </summary>
		public static string Lerp(this string text, int startIndex, int endIndex, float time)
		{
			endIndex = Mathf.Clamp(endIndex, 0, text.Length);
			startIndex = Mathf.Clamp(startIndex, 0, endIndex);
			var index = startIndex.Lerp(endIndex, time);
			if (startIndex <= endIndex)
			{
				return text.Substring(startIndex, index - startIndex);
			}
			else
			{
				return text.Substring(index, startIndex - index);
			}
		}
	}
}
