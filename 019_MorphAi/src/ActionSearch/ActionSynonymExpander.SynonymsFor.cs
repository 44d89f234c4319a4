using System.Collections.Generic;
using System.Linq;
using Morph.Ai.Services;

namespace Morph.Ai.ActionSearch;

/// <summary>
/// Synonym expander for action search
/// </summary>
public partial class ActionSynonymExpander
{
	public IEnumerable<string> SynonymsFor(string word)
	{
		// The original word always comes first, in its original casing, even with no synonyms.
		yield return word;
		// Lookup key is the lowercased stem, so synonymsByStem must be keyed by stems from the same
		// stemmer.
		if (synonymsByStem.TryGetValue(PorterStemmer.Stem(word.ToLowerInvariant()), out var synonyms))
			foreach (var synonym in synonyms)
				yield return synonym;
	}

	public IEnumerable<ExpandedWord> SynonymsFor(IEnumerable<string> words)
	{
		foreach (var word in words)
			yield return new ExpandedWord {Word = word, WordAndSynonyms = SynonymsFor(word).ToArray()};
	}
}
