/*
 * String helpers that split text with backslash escapes, rename duplicates, and read alternating
 * key and value pieces as pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Morph.CSContracts.Resources;

namespace Morph.CSContracts.Util
{
	public static partial class StringUtil
	{
		public static IEnumerable<string> SplitAndUnescape(string input, char separator)
		{
			if (string.IsNullOrEmpty(input)) yield break;

			var sb = new StringBuilder();
			var shield = false;

			foreach (var ch in input)
			{
				// A backslash makes the next character literal and is itself dropped, so a\,b
				// split on a comma yields the single piece a,b.
				if (ch == '\\' && !shield)
				{
					shield = true;
				}
				else
				{
					if (!shield && ch == separator)
					{
						yield return sb.ToString();
						sb.Clear();
						continue;
					}
					sb.Append(ch);
					shield = false;
				}
			}
			// A final empty piece is not yielded, so a,b, gives only a and b, while a,,b keeps its
			// empty middle piece.
			if (sb.Length > 0) yield return sb.ToString();
		}

		public static IEnumerable<string> DeconflictDuplicates(this IEnumerable<string> items, bool caseSensitive)
		{
			var count = new Dictionary<string, int>();
			foreach (var s in items)
			{
				string s2;
				if (caseSensitive)
				{
					s2 = s;
				}
				else if (s == null)
				{
					s2 = null;
				}
				else
				{
					s2 = s.ToLower();
				}

				var s1 = s2;
				if (s1 == null)
				{
					yield return null;
					continue;
				}

				int c;
				// When matching ignores case, the output is lowercased. Each repeat raises the
				// stored count for the name and tries the name formatted with that count, looping
				// until the result is unused; the new name is then recorded as well.
				while (count.TryGetValue(s1, out c))
				{
					count[s1] = ++c;
					s1 = string.Format(bq.vj(1761062953), s1, c);
				}
				count[s1] = 1;
				yield return s1;
			}
		}

		public static IEnumerable<KeyValuePair<string, string>> ConvertStringToStringDictionary(string input, char separator)
		{
			if (string.IsNullOrWhiteSpace(input)) yield break;

			var kvp1 = SplitAndUnescape(input, separator).ToArray();

			// Keys sit at even positions, each followed by its value; an odd count yields nothing,
			// so k,v,k2, loses its trailing empty piece and gives no pairs.
			if (kvp1.Length < 1 || kvp1.Length%2!=0) yield break;

			for (var i = 0; i < kvp1.Length; i+=2)
				yield return new KeyValuePair<string, string>(kvp1[i], kvp1[i+1]);
		}
	}
}
