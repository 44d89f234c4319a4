using System.Text.RegularExpressions;
using JetBrains.Annotations;
using Serilog;
using Morph.Ai.Services;

namespace Morph.CSContracts.ActionSearch;

[PublicAPI]
public static class ActionSearchUtils
{
    /// <summary>
    ///     Match the non-words characters (except apostrophe)
    /// </summary>
    private static readonly Regex NonWordCharsSplitter = new(@"[^\w']");

    /// <summary>
    ///     Splits a query into a sequence of tokens
    /// </summary>
    public static IEnumerable<string> TokenizeQuery(string query) =>
        NonWordCharsSplitter.Replace(query, " ")
                            .Split([' '], StringSplitOptions.RemoveEmptyEntries)
                            .Where(word => word.Length > 1)
                            .Select(word => word.ToLowerInvariant());

    /// <summary>
    ///     Splits a query into a sequence of tokens and then expands those tokens with synonyms. It is possible
    ///     to optionally apply stemming to the tokens before synonym expansion.
    /// </summary>
    public static IEnumerable<string> TokenizeExpandQuery(string query, bool applyStemming)
    {
        // Not performing the stemming within the IEnumerable<string> TokenizeQuery(string query) to preserve
        // generality.
        var qTokens = ActionSynonymExpander.ExpandQuery(TokenizeQuery(query));
        // Stemming runs after synonym expansion, so each synonym is stemmed too.
        return applyStemming ? qTokens.Select(PorterStemmer.Stem) : qTokens;
    }

    /// <summary>
    /// Unlike the overload above, this one keeps each word grouped with its synonyms and never
    /// stems.
    /// </summary>
    public static IEnumerable<ExpandedWord> TokenizeExpandQuery(string query)
    {
        return ActionSynonymExpander.ExpandQueryVariants(TokenizeQuery(query));
    }

    /// <summary>
    ///     Describes a word from an user search query paired with its synonyms.
    /// </summary>
    public struct ExpandedWord
    {
        public string Word { get; set; }
        public string[] WordAndSynonyms { get; set; }
    }

    /// <summary>
    ///     Counts the length of the longest inner sequence from `needle` that is substring of `haystack`
    ///     while preserving the order of appearance (it does not need to be a continuous substring though!)
    /// </summary>
    public static int InorderMatchCount(List<ExpandedWord> needle, IEnumerable<string> haystack, CancellationToken token)
    {
        // Greedy matching: each haystack word is tested only against the next needle word not yet
        // matched. Needle [open, file] with haystack [open, recent, file] gives 2. An empty needle
        // gives 0.
        var longestMatch = 0;
        foreach (var actionWord in haystack)
        {
            token.ThrowIfCancellationRequested();
            // Stops the loop before it indexes past the end of needle.
            if (longestMatch >= needle.Count) break;
            // Local copy used by the lambda below.
            var pocketHaystackWord = actionWord;
            // The match is exact and case-sensitive. A haystack word that is not the current
            // needle word or one of its synonyms is skipped, and the needle does not move on.
            if (needle[longestMatch].WordAndSynonyms.All(ww => ww != pocketHaystackWord)) continue;
            longestMatch++;
            // Stops once every needle word has matched, without reading the rest of the haystack.
            if (longestMatch == needle.Count) break;
        }

        return longestMatch;
    }
}
