/*
 * Reduces English words to stems with a Porter-style pipeline. Stem lowercases the word, drops one
 * leading apostrophe, and returns a fixed form for any word listed in SpecialWords. Otherwise it
 * marks consonant y as 'Y', computes the R1 and R2 region offsets once, then runs Step0 through
 * Step5 in order, each step changing at most one ending. Regions are measured before any suffix is
 * stripped, so every later region test compares those fixed offsets with the current, shorter
 * word. All shared state is read-only static tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Ai.Services;

/// <summary>
/// An implementation of the Porter stemming algorithm.
/// Normalizes words to lexical roots.
/// </summary>
public static class PorterStemmer
{
	/// <summary>
	/// Looked up after lowercasing and apostrophe removal; a hit is returned as-is and skips every
	/// step, which maps some British spellings to American ones (colour to color) but leaves others
	/// unchanged (organisation).
	/// </summary>
	private static readonly Dictionary<string, string> SpecialWords = new(StringComparer.Ordinal)
	{
		["japan"] = "japan",
		["japanese"] = "japanese",
		["olympics"] = "olympic",
		["olympic"] = "olympic",
		["traditional"] = "traditional",
		["tradition"] = "tradition",
		["favourite"] = "favourite",
		["favorite"] = "favorite",
		["organisation"] = "organisation",
		["organization"] = "organization",
		["utilised"] = "utilised",
		["utilized"] = "utilized",
		["utilising"] = "utilising",
		["utilizing"] = "utilizing",
		["utilise"] = "utilise",
		["utilize"] = "utilize",
		["utilisations"] = "utilisation",
		["utilizations"] = "utilization",
		["utilisation"] = "utilisation",
		["utilization"] = "utilization",
		["colour"] = "color",
		["colours"] = "colors",
		["color"] = "color",
		["colors"] = "colors",
		["centre"] = "center",
		["center"] = "center"
	};
	/// <summary>
	/// Compared against the word as Step1a leaves it; for example "succeed" passes Step1a
	/// unchanged, matches here and skips all later steps.
	/// </summary>
	private static readonly HashSet<string> SpecialBaseUnits = new(
		["skies", "dying", "succeed", "inning", "outing", "canning", "howe", "proceed", "exceed"],
		StringComparer.Ordinal);
	/// <summary>
	/// A word starting with one of these gets R1 right after the prefix, e.g. "generous" gets R1 =
	/// 5.
	/// </summary>
	private static readonly string[] SpecialPrefixes = ["gener", "commun", "arsen"];
	private static readonly string[] DoubleEndings = ["bb", "dd", "ff", "gg", "mm", "nn", "pp", "rr", "tt"];
	/// <summary>
	/// The first suffix that ends the word decides the step, so longer forms must precede their
	/// tails ("ational" before "tional"); e.g. "relational" has R1 = 3, 10 - 7 = 3 &gt;= 3, giving
	/// "relate".
	/// </summary>
	private static readonly (string suffix, string replacement)[] Step2List =
	[
		("ational", "ate"), ("tional", "tion"), ("enci", "ence"), ("anci", "ance"), ("abli", "able"),
		("entli", "ent"), ("ator", "ate"), ("alli", "al"), ("bli", "ble"), ("izer", "ize"),
		("alism", "al"), ("eli", "e"), ("ousli", "ous"), ("iviti", "ive"), ("ization", "ize"),
		("biliti", "ble")
	];
	private static readonly (string suffix, string replacement)[] Step3List =
	[
		("icate", "ic"), ("ative", string.Empty), ("alize", "al"), ("alise", "al"),
		("iciti", "ic"), ("ical", "ic"), ("ful", string.Empty), ("ness", string.Empty)
	];
	/// <summary>
	/// A matching suffix is removed only if it lies wholly in R2; "ement" precedes "ment" and "ent"
	/// so the longest form is tested first.
	/// </summary>
	private static readonly string[] Step4List =
	[
		"al", "ance", "ence", "er", "ic", "able", "ible", "ant", "ement",
		"ment", "ent", "ou", "ism", "ate", "iti", "ous",
		"ive", "ize"
	];

	/// <summary>
	/// Stems the specified word.
	/// </summary>
	/// <param name="word">The word to stem.</param>
	/// <returns>The stemmed word.</returns>
	public static string Stem(string word)
	{
		// Null, blank and one- or two-letter inputs come back untouched, not even lowercased.
		if (string.IsNullOrWhiteSpace(word) || word.Length <= 2)
			return word;

		// Lowercasing must happen before the lookup because SpecialWords compares ordinally.
		word = PreprocessWord(word.ToLowerInvariant());
		if (SpecialWords.TryGetValue(word, out var replacement))
			return replacement;

		// Uppercase 'Y' counts as a consonant in IsVowel; the final ToLowerInvariant turns it back
		// into 'y'.
		word = TransformYtoY(word);

		// Offsets are fixed here on the full word and reused by later steps even as suffixes
		// shrink it.
		var regionR1 = FindR1(word);
		var regionR2 = FindR2(word);

		word = Step0(word);
		word = Step1a(word);

		if (SpecialBaseUnits.Contains(word))
			return word;

		word = Step1b(word, regionR1);
		word = Step1c(word);
		word = Step2(word, regionR1);
		word = Step3(word, regionR1, regionR2);
		word = Step4(word, regionR2);
		word = Step5(word, regionR1, regionR2);

		return word.ToLowerInvariant();
	}

	private static string Step0(string word)
	{
		// The longest apostrophe form is tested first so "'s'" goes entirely instead of leaving a
		// stray "'s".
		if (word.EndsWith("'s'", StringComparison.Ordinal))
			return ReplaceSuffix(word, "'s'", null);
		if (word.EndsWith("'s", StringComparison.Ordinal))
			return ReplaceSuffix(word, "'s", null);
		if (word.EndsWith("'", StringComparison.Ordinal))
			return ReplaceSuffix(word, "'", null);
		return word;
	}

	private static string Step1a(string word)
	{
		if (word.EndsWith("sses", StringComparison.Ordinal))
			return ReplaceSuffix(word, "sses", "ss");

		// Short words keep "ie" and longer ones keep "i": "ties" becomes "tie", "cries" becomes
		// "cri".
		if (word.EndsWith("ied", StringComparison.Ordinal) || word.EndsWith("ies", StringComparison.Ordinal))
		{
			var root = word.Substring(0, word.Length - 3);
			if (word.Length <= 4)
				return root + "ie";
			return root + "i";
		}

		if (word.EndsWith("us", StringComparison.Ordinal) || word.EndsWith("ss", StringComparison.Ordinal))
			return word;

		if (word.EndsWith("s", StringComparison.Ordinal))
		{
			if (word.Length < 3)
				return word;

			// The final s goes only if a vowel appears before the last two letters: "gaps" becomes
			// "gap", while "gas" stays.
			for (var i = 0; i < word.Length - 2; i++)
				if (IsVowel(word[i]))
					return word.Substring(0, word.Length - 1);
		}

		return word;
	}

	private static string Step1b(string word, int region)
	{
		// Tested before "ed" so "agreed" (R1 = 2, 6 - 3 >= 2) becomes "agree", while "feed" (R1 =
		// 4) stays unchanged.
		if (word.EndsWith("eed", StringComparison.Ordinal))
		{
			if (!InR1(word, region, "eed"))
				return word;

			return ReplaceSuffix(word, "eed", "ee");
		}

		if (word.EndsWith("eedly", StringComparison.Ordinal))
		{
			if (!InR1(word, region, "eedly"))
				return word;

			return ReplaceSuffix(word, "eedly", "ee");
		}

		// The ending is removed only if the remaining root still has a vowel, so "bled" stays as
		// it is.
		if (word.EndsWith("ed", StringComparison.Ordinal))
		{
			var root = ReplaceSuffix(word, "ed", null);
			if (ContainsVowel(root))
				return Step1bb(root);
			return word;
		}

		if (word.EndsWith("edly", StringComparison.Ordinal))
		{
			var root = ReplaceSuffix(word, "edly", null);
			if (ContainsVowel(root))
				return Step1bb(root);
			return word;
		}

		if (word.EndsWith("ing", StringComparison.Ordinal))
		{
			var root = ReplaceSuffix(word, "ing", null);
			if (ContainsVowel(root))
				return Step1bb(root);
			return word;
		}

		if (word.EndsWith("ingly", StringComparison.Ordinal))
		{
			var root = ReplaceSuffix(word, "ingly", null);
			if (ContainsVowel(root))
				return Step1bb(root);
			return word;
		}

		return word;
	}

	private static string Step1bb(string word)
	{
		// Restores a dropped e: "hoping" reaches here as "hop", which is short, so it becomes
		// "hope", while "hopping" arrives as "hopp" and loses one p through DoubleEndings.
		if (word.EndsWith("at", StringComparison.Ordinal) || word.EndsWith("bl", StringComparison.Ordinal) || word.EndsWith("iz", StringComparison.Ordinal))
			return word + 'e';
		if (DoubleEndings.Any(word.EndsWith))
			return word.Substring(0, word.Length - 1);
		if (IsShortWord(word))
			return word + 'e';
		return word;
	}

	private static string Step1c(string word)
	{
		// Only a y after a consonant becomes i, as in "happy" to "happi"; an uppercase 'Y' always
		// follows a vowel, so it is kept.
		if (word.Length > 2 && (word.EndsWith("y", StringComparison.Ordinal) || word.EndsWith("Y", StringComparison.Ordinal)))
		{
			if (IsConsonant(word[word.Length - 2]))
				return word.Substring(0, word.Length - 1) + "i";
		}

		return word;
	}

	private static string Step2(string word, int region)
	{
		foreach (var (suffix, replacement) in Step2List)
		{
			if (word.EndsWith(suffix, StringComparison.Ordinal))
			{
				if (InR1(word, region, suffix))
					return ReplaceSuffix(word, suffix, replacement);
				return word;
			}
		}
		if (word.EndsWith("logi", StringComparison.Ordinal) && word.Length > 3 && word[word.Length - 4] == 'l' && InR1(word, region, "logi"))
			return ReplaceSuffix(word, "logi", "log");
		if (word.EndsWith("bli", StringComparison.Ordinal) && InR1(word, region, "bli") && word.Length > 2 && IsSingle(word[word.Length - 3]))
			return ReplaceSuffix(word, "bli", null);
		return word;
	}

	private static string Step3(string word, int region1, int region2)
	{
		foreach (var (suffix, replacement) in Step3List)
		{
			if (word.EndsWith(suffix, StringComparison.Ordinal))
			{
				if (InR1(word, region1, suffix))
					return ReplaceSuffix(word, suffix, replacement);
				return word;
			}
		}
		if (word.EndsWith("ative", StringComparison.Ordinal) && InR1(word, region1, "ative") && InR2(word, region2, "ative"))
			return ReplaceSuffix(word, "ative", null);
		return word;
	}

	private static string Step4(string word, int region)
	{
		foreach (var suffix in Step4List)
		{
			if (word.EndsWith(suffix, StringComparison.Ordinal))
			{
				if (InR2(word, region, suffix))
					return ReplaceSuffix(word, suffix, null);
				return word;
			}
		}
		// "ion" goes only inside R2 after s or t: "adoption" has R2 = 4, 8 - 3 >= 4 and 't' before
		// it, giving "adopt".
		if (word.EndsWith("ion", StringComparison.Ordinal) && InR2(word, region, "ion") && word.Length > 3)
		{
			var preceding = word[word.Length - 4];
			if (preceding == 's' || preceding == 't')
				return ReplaceSuffix(word, "ion", null);
		}
		return word;
	}

	private static string Step5(string word, int region1, int region2)
	{
		if (word.EndsWith("e", StringComparison.Ordinal))
		{
			// A final e goes if it lies in R2, or if it lies in R1 and the letters before it do
			// not end in a short syllable.
			if (InR2(word, region2, "e") || (InR1(word, region1, "e") && !IsShortSyllable(word.Substring(0, word.Length - 1))))
				return ReplaceSuffix(word, "e", null);
		}
		// One l of a final "ll" is dropped when the last l lies in R2.
		if (word.EndsWith("l", StringComparison.Ordinal) && InR2(word, region2, "l") && word.Length > 1 && word[word.Length - 2] == 'l')
			return ReplaceSuffix(word, "l", null);
		return word;
	}

	/// <summary>
	/// R1 starts after the first consonant that follows a vowel: "beautiful" gets R1 = 5 ("iful")
	/// and R2 = 7 ("ul").
	/// </summary>
	private static int FindR1(string word)
	{
		// Special handling for words starting with "gener"
		foreach (var prefix in SpecialPrefixes)
		{
			if (word.StartsWith(prefix, StringComparison.Ordinal))
				return prefix.Length;
		}

		// General case for other words
		return FindRegion(word, 0);
	}

	private static int FindR2(string word)
	{
		var start = FindR1(word);
		return FindRegion(word, start);
	}

	private static int FindRegion(string word, int start)
	{
		var vowelFound = false;
		for (var i = start; i < word.Length; i++)
		{
			if (IsVowel(word[i]))
			{
				vowelFound = true;
			}
			else if (vowelFound)
			{
				return i + 1;
			}
		}

		// With no vowel-then-consonant pair the region is empty and starts at the end of the word.
		return word.Length;
	}

	private static bool InR1(string word, int start, string suffix)
	{
		// True when the suffix starts at or after the region offset; InR2 uses the same test with
		// the R2 offset.
		return word.Length - suffix.Length >= start;
	}

	private static bool InR2(string word, int start, string suffix)
	{
		return word.Length - suffix.Length >= start;
	}

	private static bool IsShortWord(string word)
	{
		// A word is short when it ends in a short syllable and its R1 is empty, e.g. "hop".
		return IsShortSyllable(word) && FindR1(word) == word.Length;
	}

	private static bool IsShortSyllable(string word)
	{
		if (word.Length < 2) return false;
		if (word.Length == 2) return IsVowel(word[0]) && IsConsonant(word[1]);
		var l = word.Length - 1;
		// The ending must be consonant, vowel, consonant, and the last letter must not be w, x or
		// 'Y'.
		return IsVowel(word[l - 1]) && IsConsonant(word[l]) && !IsDoubleNonSingle(word[l]) && IsConsonant(word[l - 2]);
	}

	private static string TransformYtoY(string word)
	{
		if (string.IsNullOrEmpty(word))
			return word;

		var chars = word.ToCharArray();

		if (chars[0] == 'y') chars[0] = 'Y';
		for (var i = 1; i < chars.Length; i++)
		{
			if (chars[i] != 'y')
				continue;

			var vowel = IsVowel(chars[i - 1]);
			if (vowel)
				chars[i] = 'Y';
		}

		return new string(chars);
	}

	private static string PreprocessWord(string word)
	{
		if (string.IsNullOrEmpty(word))
			return word;

		// Only one leading apostrophe is stripped.
		return word.StartsWith("'") ? word.Substring(1) : word;
	}

	private static bool IsVowel(char c)
	{
		// Only lowercase y counts as a vowel, which is what TransformYtoY relies on.
		return c is 'a' or 'e' or 'i' or 'o' or 'u' or 'y';
	}

	private static bool IsSingle(char c)
	{
		return c is 'c' or 'd' or 'e' or 'g' or 'h' or 'k' or 'm' or 'n' or 'r' or 't';
	}

	private static bool IsDoubleNonSingle(char c)
	{
		return c is 'w' or 'x' or 'Y';
	}

	private static bool IsConsonant(char c)
	{
		return !IsVowel(c);
	}


	private static bool ContainsVowel(string s)
	{
		return s.Any(IsVowel);
	}

	/// <summary>
	/// A null replacement only truncates; a suffix the word does not end with leaves it unchanged.
	/// </summary>
	private static string ReplaceSuffix(string word, string suffix, string replacement)
	{
		if (string.IsNullOrEmpty(suffix) || !word.EndsWith(suffix, StringComparison.Ordinal))
			return word;

		var truncated = word.Substring(0, word.Length - suffix.Length);
		return (replacement == null) ? truncated : truncated + replacement;
	}
}
