using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Morph.Ai.Resources;
using Morph.Ai.Services;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace Morph.Ai.ActionSearch;

/// <summary>
/// The search of the action panel (the desktop's ActionSearchCoordinator): indexes every action type of the
/// contracts (the ActionBase subclasses the action registry lists) by its help topic tag, with its display name,
/// mini help and category tags, and finds actions by text (words, their Porter stems and their synonyms) and,
/// where the bundled word-vector model is present, by the similarity of the phrase embeddings.
/// </summary>
public sealed class ActionSearchService
{
	/// <summary>
	/// The weights of a text search; a word that hits the action's description counts 1.
	/// </summary>
	public struct SearchOptions
	{
		/// <summary>The weight of a word that hits the action's name.</summary>
		public float NameWeight { get; set; }

		/// <summary>The share of a word's weight when only one of its synonyms hits.</summary>
		public float SynonymsWeight { get; set; }

		public static SearchOptions Default => new SearchOptions { NameWeight = 2f, SynonymsWeight = 0.5f };
	}

	/// <summary>
	/// One indexed action: the help topic tag it is keyed by and the texts it is found by.
	/// </summary>
	public sealed class IndexedAction
	{
		public string HelpTopicTag { get; init; }

		public string Name { get; init; }

		public string Description { get; init; }

		public string[] Tags { get; init; }

		internal string[] NameWords { get; init; }

		internal string[] TextWords { get; init; }

		internal HashSet<string> NameStems { get; init; }

		internal HashSet<string> TextStems { get; init; }

		internal float[] Embedding { get; set; }
	}

	/// <summary>
	/// An action found by a search, with the score of the stage that found it.
	/// </summary>
	public sealed class SearchHit
	{
		public IndexedAction Action { get; init; }

		public float ScoreTextMatch { get; init; }

		public float ScoreCommunityMatch { get; init; }

		public float ScoreVectorMatch { get; init; }
	}

	private static readonly Regex wordSplitter = new Regex(@"[^\p{L}\p{Nd}]+", RegexOptions.Compiled);

	/// <summary>
	/// The number of hits the similarity lookup gives, as BPEmbEmbeddings.FindMostSimilarPhrases gives by default.
	/// </summary>
	private const int VectorTopK = 5;

	private readonly ActionSynonymExpander synonymExpander = new ActionSynonymExpander();
	private List<IndexedAction> actions = new List<IndexedAction>();
	private BPEmbEmbeddings embeddings;

	/// <summary>
	/// The client of the AI service, carrying the licence signature the service was initialised with.
	/// </summary>
	public MorphAiServiceClient AiServiceClient { get; private set; }

	/// <summary>
	/// Builds the index of the action types; the licence signature goes to the AI service client as it is.
	/// The word-vector model is loaded only when its resources ship with this assembly.
	/// </summary>
	public Task Initialize(string signature, CancellationToken cancellationToken)
	{
		var client = new MorphAiServiceClient();
		client.SetSignature(signature);
		AiServiceClient = client;

		return Task.Run(() =>
		{
			var index = new List<IndexedAction>();
			string category = null;
			string[] tags = null;
			foreach (var type in typeof(ActionBase).Assembly.GetExportedTypes().Where(t => t.IsSubclassOf(typeof(ActionBase)) && !t.IsAbstract))
			{
				cancellationToken.ThrowIfCancellationRequested();
				var helpTopic = ContractsUtil.GetHelpTopic(type);
				if (string.IsNullOrWhiteSpace(helpTopic))
					continue;
				category = null;
				tags = null;
				ContractsUtil.GetCategoryNameAndTags(type, ref category, ref tags);
				var name = ContractsUtil.GetDisplayName(type);
				var description = Localizer.Localize(ContractsUtil.GetMiniHelp(type)) ?? string.Empty;
				var actionTags = tags != null ? Localizer.Localize(tags) : Array.Empty<string>();
				var nameWords = SplitWords(name);
				var textWords = SplitWords(description).Concat(actionTags.SelectMany(SplitWords)).ToArray();
				index.Add(new IndexedAction
				{
					HelpTopicTag = helpTopic,
					Name = name,
					Description = description,
					Tags = actionTags,
					NameWords = nameWords,
					TextWords = textWords,
					NameStems = new HashSet<string>(nameWords.Select(PorterStemmer.Stem)),
					TextStems = new HashSet<string>(textWords.Select(PorterStemmer.Stem)),
				});
			}

			if (ModelResourceShips(KnownVectorModels.BPEWord2Vec25Dimensions100k) && ModelResourceShips(KnownVectorModels.BPEWord2Vec100kVocab))
			{
				var model = new BPEmbEmbeddings(KnownVectorModels.BPEWord2Vec25Dimensions100k, KnownVectorModels.BPEWord2Vec100kVocab);
				foreach (var action in index)
					action.Embedding = model.GetPhraseEmbedding(action.Name + " " + action.Description);
				embeddings = model;
			}

			actions = index;
		}, cancellationToken);
	}

	/// <summary>
	/// The actions every word of the text hits (by the word, its stem or a synonym, in the name, description or
	/// tags; a word also hits the words it begins, as one still being typed), best first. The score is the mean
	/// word weight, scaled to 0..1.
	/// </summary>
	public List<SearchHit> SearchTextHits(string text, SearchOptions options, CancellationToken cancellationToken)
	{
		var words = SplitWords(text);
		var hits = new List<SearchHit>();
		if (words.Length == 0)
			return hits;

		var expanded = synonymExpander.SynonymsFor(words).ToArray();
		var best = Math.Max(1f, options.NameWeight);
		foreach (var action in actions)
		{
			cancellationToken.ThrowIfCancellationRequested();
			var total = 0f;
			var all = true;
			foreach (var word in expanded)
			{
				var wordScore = 0f;
				for (var i = 0; i < word.WordAndSynonyms.Length; i++)
				{
					var form = word.WordAndSynonyms[i].ToLowerInvariant();
					var stem = PorterStemmer.Stem(form);
					var share = i == 0 ? 1f : options.SynonymsWeight;
					if (action.NameStems.Contains(stem) || StartsAny(action.NameWords, form))
						wordScore = Math.Max(wordScore, options.NameWeight * share);
					else if (action.TextStems.Contains(stem) || StartsAny(action.TextWords, form))
						wordScore = Math.Max(wordScore, share);
				}

				if (wordScore <= 0f)
				{
					all = false;
					break;
				}

				total += wordScore;
			}

			if (all)
				hits.Add(new SearchHit { Action = action, ScoreTextMatch = Math.Min(1f, total / (expanded.Length * best)) });
		}

		return hits.OrderByDescending(h => h.ScoreTextMatch).ThenBy(h => h.Action.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
	}

	/// <summary>
	/// The actions whose name and description lie nearest to the text in the word-vector model (the bundled
	/// model, as the AI service client cannot reach its service); none when the model does not ship.
	/// </summary>
	public Task<List<SearchHit>> SearchExternalAiLookup(string text, CancellationToken cancellationToken)
	{
		return Task.Run(() =>
		{
			var model = embeddings;
			if (model == null || string.IsNullOrWhiteSpace(text))
				return new List<SearchHit>();

			var query = model.GetPhraseEmbedding(text);
			var scored = new List<SearchHit>();
			foreach (var action in actions)
			{
				cancellationToken.ThrowIfCancellationRequested();
				var similarity = VectorTools.CosineSimilarity(query, action.Embedding);
				if (similarity > 0f)
					scored.Add(new SearchHit { Action = action, ScoreVectorMatch = similarity });
			}

			return scored.OrderByDescending(h => h.ScoreVectorMatch).Take(VectorTopK).ToList();
		}, cancellationToken);
	}

	private static bool ModelResourceShips(string modelName)
	{
		using var stream = AiResourcesRoot.OpenModelResourceStream(modelName);
		return stream != null;
	}

	private static string[] SplitWords(string text) =>
		string.IsNullOrEmpty(text)
			? Array.Empty<string>()
			: wordSplitter.Split(text.ToLowerInvariant()).Where(w => w.Length > 0).ToArray();

	private static bool StartsAny(string[] words, string prefix) =>
		prefix.Length >= 2 && words.Any(w => w.StartsWith(prefix, StringComparison.Ordinal));
}
