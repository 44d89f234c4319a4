using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.ActionSearch;

/// <summary>
/// Expands a set of words with synonyms.
/// </summary>
public partial class ActionSynonymExpander
{
    /// <summary>
    /// Returns the word itself followed by its known synonyms.
    /// </summary>
    private static IEnumerable<string> GetWordAndSynonyms(string word)
    {
        // The original word always comes first, even when it has no synonyms.
        yield return word;

        // The lookup uses the normalized word, but the word itself is returned as given.
        if (!Synonyms.TryGetValue(NormalizeWord(word), out var synonyms))
        {
            yield break;
        }

        foreach (var synonym in synonyms)
        {
            yield return synonym;
        }
    }

    /// <summary>
    /// Expands each word with its synonyms.
    /// </summary>
    public static IEnumerable<ActionSearchUtils.ExpandedWord> ExpandWords(IEnumerable<string> words)
    {
        foreach (var word in words)
        {
            var expandedWord = default(ActionSearchUtils.ExpandedWord);
            expandedWord.Word = word;
            // The sequence is turned into an array here, so every word holds its own fixed list of
            // synonyms.
            expandedWord.WordAndSynonyms = GetWordAndSynonyms(word).ToArray();
            yield return expandedWord;
        }
    }
}
