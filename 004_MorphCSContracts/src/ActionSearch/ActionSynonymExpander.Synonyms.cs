using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.ActionSearch;

/// <summary>
/// The synonym table of the action search and the query expansion that ActionSearchUtils calls.
/// </summary>
public partial class ActionSynonymExpander
{
    /// <summary>
    /// Keyed by the normalized (lowercase) word; the pairs are not symmetric. The same table as
    /// the AI part's expander (Morph.Ai.ActionSearch.ActionSynonymExpander).
    /// </summary>
    private static readonly Dictionary<string, string[]> Synonyms = new Dictionary<string, string[]>
    {
        ["a"] = new string[] { "an" },
        ["big"] = new string[] { "large", "tall" },
        ["large"] = new string[] { "big" },
        ["small"] = new string[] { "medium", "little", "short" },
        ["medium"] = new string[] { "small", "little", "short" },
        ["short"] = new string[] { "tall" },
        ["tall"] = new string[] { "short" },
        ["hyperlink"] = new string[] { "url" }
    };

    private static string NormalizeWord(string word) => word.ToLowerInvariant();

    /// <summary>
    /// Each word followed by its synonyms, as one flat sequence (duplicates are kept).
    /// </summary>
    public static IEnumerable<string> ExpandQuery(IEnumerable<string> words) => words.SelectMany(GetWordAndSynonyms);

    /// <summary>
    /// Each word grouped with its synonyms.
    /// </summary>
    public static IEnumerable<ActionSearchUtils.ExpandedWord> ExpandQueryVariants(IEnumerable<string> words) => ExpandWords(words);
}
