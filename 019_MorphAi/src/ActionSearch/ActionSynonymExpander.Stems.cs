using System.Collections.Generic;
using System.Linq;
using Morph.Ai.Services;

namespace Morph.Ai.ActionSearch;

public partial class ActionSynonymExpander
{
	private Dictionary<string, string[]> _synonymsByStem;

	/// <summary>
	/// The synonyms map keyed by the Porter stem of each word, as SynonymsFor looks words up; words
	/// that share a stem pool their synonyms.
	/// </summary>
	private Dictionary<string, string[]> synonymsByStem =>
		_synonymsByStem ??= synonymsMap
			.GroupBy(kv => PorterStemmer.Stem(kv.Key))
			.ToDictionary(g => g.Key, g => g.SelectMany(kv => kv.Value).Distinct().ToArray());
}
