/*
 * Builds weighted search-lookup strings for catalog entities, commands and metadata, turns search
 * tokens into SQLite WHERE fragments with LIKE parameters, and finds where each needle occurs
 * inside the entities that come back. Building the lookup runs through Tokenize, Stem and
 * AddSearchToken. Building the query runs ToSearchClause over AugmentSearchWithBonusFilterings.
 * Producing results runs ToSearchResults over ExtractSearchHits, the
 * _catalogEntitySearchExtractors table and FromProperty. Stem is shared by the lookup side and the
 * query side, so stored tokens and query needles are normalised the same way before LIKE compares
 * them.
 */
using System.Data.SQLite;
using System.Globalization;
using System.Text;
using Morph.CSContracts.Util;

namespace Morph.Server.BusinessLogic.Catalog
{
    /// <summary>
    /// Search context
    /// </summary>
    public class CatalogSearchHit
    {
        /// <summary>
        /// Search Context
        /// </summary>
        public string? Contents { get; set; }

        /// <summary>
        /// Where in the search context was the hit found. Typically, a "catalogueItem" is an enumeration which contains:
        /// <list type="number">
        ///     <item>FullPath</item>
        ///     <item>Icon</item>
        ///     <item>ProjectPath</item>
        ///     <item>CertifiedBy</item>
        ///     <item>DisplayName</item>
        ///     <item>LongDescription</item>
        ///     <item>ShortDescription</item>
        ///     <item>CreatedBy</item>
        ///     <item>LastEditedBy</item>
        ///     <item>MetadataFieldName</item>
        ///     <item>MetadataFieldDescription</item>
        ///     <item>CommandName</item>
        /// </list> 
        /// </summary>
        public string? MatchedIn { get; set; }

        /// <summary>
        /// If a metadata entity was matched, this will be the name of the metadata field.
        /// </summary>
        public string? MetadataFieldName { get; set; }

        /// <summary>
        /// Where in the search context the hit was found
        /// </summary>
        public int? StartIndex { get; set; }

        /// <summary>
        /// Where in the search context the hit ended
        /// </summary>
        public int? EndIndex { get; set; }
    }

    /// <summary>
    /// Pairs one entity with every hit found in it; ToSearchResults creates one only when at least
    /// one hit exists.
    /// </summary>
    public class CatalogSearchResult
    {
        public CatalogEntity Entity { get; set; }

        /// <summary>
        /// Starts as an empty list, so a result built without hits still exposes a non-null
        /// collection.
        /// </summary>
        public List<CatalogSearchHit> SearchHits { get; set; } = new();
    }

    /// <summary>
    /// Service for searching the catalogue.
    /// </summary>
    public static class CatalogSearchService
    {
        #region Search tokens available to us (e.g. useful in the autocompleter)

        /// <summary>
        /// These strings are the keys of _catalogEntitySearchExtractors and the values written to
        /// MatchedIn; a PropertyIncludes or PropertyEquals token's Context must equal one exactly,
        /// since the dictionary uses the default case-sensitive comparer.
        /// </summary>
        public static class MatchedInNames
        {
            public const string FullPath = "FullPath";
            public const string Icon = "Icon";
            public const string ProjectPath = "ProjectPath";
            public const string CertifiedBy = "CertifiedBy";
            public const string DisplayName = "DisplayName";
            public const string LongDescription = "LongDescription";
            public const string ShortDescription = "ShortDescription";
            public const string CreatedBy = "CreatedBy";
            public const string LastEditedBy = "LastEditedBy";
            public const string MetadataFieldName = "MetadataFieldName";
            public const string MetadataFieldDescription = "MetadataFieldDescription";
            public const string CommandName = "CommandName";
        }

        /// <summary>
        /// Each extractor yields (text, name) pairs: scalar properties give one pair with an empty
        /// name, while Metadata and Commands give one pair per child with the child's Name, or
        /// nothing when the collection is null. Freetext searches walk every key here, so a new
        /// entry widens freetext hit extraction.
        /// </summary>
        private static readonly Dictionary<string,Func<CatalogEntity, IEnumerable<(string,string)>>> _catalogEntitySearchExtractors = new ()
        {
            { MatchedInNames.FullPath, (entity) => [(entity.FullPath, string.Empty)]},
            { MatchedInNames.Icon, (entity) => [(entity.Icon, string.Empty)]},
            { MatchedInNames.ProjectPath, (entity) => [(entity.ProjectPath, string.Empty)]},
            { MatchedInNames.CertifiedBy, (entity) => [(entity.Certification?.CertifiedBy, string.Empty)]},
            { MatchedInNames.DisplayName, (entity) => [(entity.DisplayName, string.Empty)]},
            { MatchedInNames.LongDescription, (entity) => [(entity.LongDescription, string.Empty)]},
            { MatchedInNames.ShortDescription, (entity) => [(entity.ShortDescription, string.Empty)]},
            { MatchedInNames.CreatedBy, (entity) => [(entity.CreatedBy, string.Empty)]},
            { MatchedInNames.LastEditedBy, (entity) => [(entity.LastEditedBy, string.Empty)]},
            { MatchedInNames.MetadataFieldName, (entity) => entity.Metadata?.Select(m => ( m.Name, m.Name)) ?? Enumerable.Empty<(string, string)>()},
            { MatchedInNames.MetadataFieldDescription, (entity) => entity.Metadata?.Select(m => ( m.Description, m.Name)) ?? Enumerable.Empty<(string, string)>()},
            { MatchedInNames.CommandName, (entity) => entity.Commands?.Select(c => ( c.Name,c.Name)) ?? Enumerable.Empty<(string, string)>()},
        };
        #endregion

        #region Search lookup callbacks. For constructing search lookup strings for entities and all their child entities
        
        /// <summary>
        /// Used both to split text into tokens and to trim those characters off each stemmed token.
        /// </summary>
        private static readonly char[] Separators = [' ', '+', '\t', '\n', '\r', ';'];

        /// <summary>
        /// Sums weights of repeated stems, e.g. "Sales" in DisplayName (100) plus a "sales" tag (1)
        /// gives 101 for "sales".
        /// </summary>
        private static void AddSearchToken(IDictionary<string, int> tokens, IEnumerable<string>? items, int weight)
        {
            if(items == null)
                return;

            foreach(var item in items)
            {
                // A token that stems to empty is skipped and contributes no weight.
                var stemmed = Stem(item);
                // Tokens that stem to empty are skipped and the rest of the items are still processed.
                if (string.IsNullOrEmpty(stemmed))
                    continue;

                if(tokens.TryGetValue(stemmed, out var currentWeight))
                {
                    tokens[stemmed] = currentWeight + weight;
                }
                else
                {
                    tokens[stemmed] = weight;
                }
            }
        }

        /// <summary>
        /// Returns null only when sources is null; with no usable tokens it returns an empty
        /// string.
        /// </summary>
        private static string? BuildSearchLookup(IEnumerable<(string, int)>? sources)
        {
            if (sources == null) return null;

            var tokens = new Dictionary<string, int>();
            foreach (var (source, weight) in sources)
            {
                AddSearchToken(tokens, Tokenize(source), weight);
            }

            var result = new StringBuilder(1024);
            // Highest total weight comes first, so display-name words lead the space-joined
            // lookup.
            foreach (var token in tokens.OrderByDescending(t => t.Value))
            {
                if (result.Length != 0) result.Append(' ');
                result.Append(token.Key);
            }
            return result.ToString();
        }

        /// <summary>
        /// The command name weighs 5 and the label 1, so name words sort ahead of label-only words.
        /// </summary>
        public static string? BuildSearchLookup(CatalogItemCommandEntity? itemCommand)
        {
            if(itemCommand == null) return null;

            return BuildSearchLookup([
                (itemCommand.Name,5),
                (itemCommand.Label,1)
                ]);
        }

        /// <summary>
        /// Name and description weigh the same, so order depends only on repetition counts.
        /// </summary>
        public static string? BuildSearchLookup(CatalogMetadataEntity? entity)
        {
            if (entity == null) return null;

            return BuildSearchLookup([
                (entity.Name,1),
                (entity.Description,1)
                ]);
        }

        /// <summary>
        /// Only these fields and tags feed the entity lookup; FullPath, ProjectPath, Icon and
        /// certification are not part of it.
        /// </summary>
        public static string? BuildSearchLookup(CatalogEntity? entity)
        {
            if (entity == null) return null;

            var info =
                new List<(string?,int)>()
                {
                    (entity.DisplayName,100),
                    (entity.LongDescription,10),
                    (entity.ShortDescription,10),
                    (entity.CreatedBy,10),
                    (entity.LastEditedBy,1)
                };
            // A null Tags array contributes nothing; each tag adds weight 1 per occurrence.
            info.AddRange((entity.Tags ?? Array.Empty<string>()).Select(entityTag => (entityTag,1)));

            return BuildSearchLookup(info);
        }

        /// <summary>
        /// Null or whitespace text yields nothing; otherwise each non-empty piece between
        /// separators is stemmed and yielded lazily.
        /// </summary>
        private static IEnumerable<string> Tokenize(string? text)
        {
            if (string.IsNullOrWhiteSpace(text))
                yield break;

            foreach (var rawToken in text.Split(Separators, StringSplitOptions.RemoveEmptyEntries))
            {
                yield return Stem(rawToken);
            }
        }

        /// <summary>
        /// Whitespace-only input becomes empty, which AddSearchToken then drops.
        /// </summary>
        private static string Stem(string source)
        {
            if (string.IsNullOrWhiteSpace(source))
                return string.Empty;
            
            // Morph users seem to not rely much on diacritics in names, for some reason or other
            return source.RemoveDiacritics().ToLowerInvariant().Trim(Separators);
        }
        #endregion
        
        #region Search criteria to SQLite search clause.

        /// <summary>
        /// Returns the AND-joined full condition, the AND-joined meta_SearchLookup conditions only
        /// (directory and scope filters carry a null second item and are left out), and all
        /// parameters. With no filters and no usable tokens, both strings are empty.
        /// </summary>
        public static (string, string, List<SQLiteParameter>) ToSearchClause(ICollection<CatalogSearchToken> tokens, bool includeDirectories, CatalogSearchScope searchScope)
        {
            // Materialised once because the iterator is read three times, and each fresh
            // enumeration would build new SQLiteParameter objects.
            var res = AugmentSearchWithBonusFilterings(tokens, includeDirectories, searchScope).ToArray();

            return (
                string.Join(" AND ", res.Select(s => s.Item1)),
                string.Join(" AND ", res.Where(s => !string.IsNullOrWhiteSpace(s.Item2)).Select(s => s.Item2)),
                res.Select(t => t.Item3).ToList()
                );
        }

        /// <summary>
        /// Include filtering of the directories as indicated in the parameter, as well as the search tokens. Note that the search tokens are provided in the
        /// Where-clause part of the sql statement
        /// </summary>
        private static IEnumerable<(string,string?,SQLiteParameter)> AugmentSearchWithBonusFilterings(ICollection<CatalogSearchToken> tokens, bool includeDirectories, CatalogSearchScope? searchScope)
        {
            // Excluding directories compares c.Type to the enum name of
            // CatalogEntityType.Directory.
            if(!includeDirectories)
                yield return ("c.Type <> @ExcludeEntityType", null, new SQLiteParameter("@ExcludeEntityType",CatalogEntityType.Directory.ToString()));

            // A Directory scope with no Guid or Guid.Empty means the root, matched by a null
            // ParentId.
            if(searchScope is {Scope: CatalogSearchScope.ScopeId.Directory} && (!searchScope.ScopeDirectory.HasValue || searchScope.ScopeDirectory == Guid.Empty))
                yield return ("c.ParentId IS NULL", null, new SQLiteParameter("@SpecificParentId", Guid.Empty.ToString("D")));
            else if(searchScope is {Scope: CatalogSearchScope.ScopeId.Directory})
                yield return ("c.ParentId = @SpecificParentId",null, new SQLiteParameter("@SpecificParentId", searchScope.ScopeDirectory.Value.ToString("D")));

            // Numbers the LIKE parameters @Fts1, @Fts2 and so on; it only advances when a token is
            // emitted, so names stay unique and contiguous.
            int ftsIndex = 1;
            
            // Finally include the actual searching in the SQLite query
            foreach (var token in tokens)
            {
                // Blank needles are skipped without using up a parameter number.
                if(string.IsNullOrWhiteSpace(token.Needle))
                    continue;

                var source = (string?)null;
                // All three kinds stem the needle the same way, so the SQL side ignores Context;
                // property restriction happens later in ToSearchResults. Any other kind throws.
                switch (token.TokenKind)
                {
                    case CatalogSearchTokenKind.Freetext:
                        source = Stem(token.Needle);
                        break;
                    case CatalogSearchTokenKind.PropertyIncludes:
                        source = Stem(token.Needle);
                        break;
                    case CatalogSearchTokenKind.PropertyEquals:
                        source = Stem(token.Needle);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                if(source == null) continue;
                
                // Escape the LIKE wildcards and the escape character itself in the search text
                var cleanedSearchToken = source.Replace(":", "::").Replace("%", ":%").Replace("_", ":_");
                // The same @FtsN parameter is used by both the meta_SearchLookup condition and the
                // c.SearchLookup condition.
                var lookupColumn = $"meta_{"SearchLookup"} LIKE @Fts{ftsIndex} ESCAPE ':'";
                var searchLookupQuery =
                    $"c.{"SearchLookup"} LIKE @Fts{ftsIndex} ESCAPE ':' ";

                var ftsComponent = $"({searchLookupQuery} OR {lookupColumn})";
                // The needle is wrapped in % on both sides for a substring match, e.g. "50%_off"
                // becomes the value "%50:%:_off%".
                yield return (ftsComponent, lookupColumn, new SQLiteParameter($"@Fts{ftsIndex}",$"%{cleanedSearchToken}%"));
                ++ftsIndex;
            }
        }
        #endregion

        /// <summary>
        /// Scans entries in the given order and keeps those where any token produces a hit,
        /// stopping once limit results exist. Because the check follows an add, a limit of 0 or
        /// less still returns the first entry with a hit.
        /// </summary>
        public static List<CatalogSearchResult> ToSearchResults(List<CatalogEntity> entries, ICollection<CatalogSearchToken> tokens, int limit)
        {
            var results = new List<CatalogSearchResult>();
            foreach (var entry in entries)
            {
                var hits = new List<CatalogSearchHit>();
                foreach (var token in tokens)
                {
                    switch (token.TokenKind)
                    {
                        case CatalogSearchTokenKind.Freetext:
                            // Freetext tries every extractor with the raw, unstemmed needle.
                            foreach(var catalogueItemName in _catalogEntitySearchExtractors.Keys)
                            {
                                hits.AddRange(ExtractSearchHits(entry, catalogueItemName, token.Needle, false));
                            }
                            break;
                        case CatalogSearchTokenKind.PropertyIncludes:
                            // A null or unknown Context makes ExtractSearchHits yield nothing for
                            // this token.
                            hits.AddRange(ExtractSearchHits(entry, token.Context, token.Needle, false));
                            break;

                        case CatalogSearchTokenKind.PropertyEquals:
                            hits.AddRange(ExtractSearchHits(entry, token.Context, token.Needle, true));
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                   
                }

                if (hits.Any())
                {
                    results.Add(new CatalogSearchResult {Entity = entry, SearchHits = hits});
                    // Counted only after a result is added, so entries without hits never use up
                    // the limit.
                    if (results.Count >= limit)
                        break;
                }
            }
            
            return results;
        }

        /// <summary>
        /// Matching is culture-invariant, ignores case and ignores non-spacing marks, so "cafe"
        /// finds "Café". The snippet bounds passed to SafeSubstring are 36 characters before the
        /// match start and 36 after its end. The index is then recomputed within the snippet, so
        /// StartIndex and EndIndex refer to Contents. EndIndex is inclusive: "sales" found at 36
        /// gives EndIndex 40.
        /// </summary>
        private static CatalogSearchHit? FromProperty(string? value, string? matchedIn, string? searchString, string? metadataFieldName)
        {
            if(string.IsNullOrWhiteSpace(searchString) || string.IsNullOrWhiteSpace(value))
                return null;

            var startIndex = CultureInfo.InvariantCulture.CompareInfo.IndexOf(value, searchString, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace);
            if (startIndex == -1) return null;

            var newText = value.SafeSubstring((startIndex - 36), (startIndex + searchString.Length + 36));
            startIndex = CultureInfo.InvariantCulture.CompareInfo.IndexOf(newText, searchString, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace);
            return new CatalogSearchHit
            {
                Contents = newText, 
                MatchedIn = matchedIn,
                MetadataFieldName = metadataFieldName,
                StartIndex = startIndex,
                EndIndex = startIndex + searchString.Length - 1
            };
        }

        /// <summary>
        /// A blank location, or one that is not an extractor key, yields nothing. For exact
        /// matching, the needle is trimmed before searching. A hit is then kept only when the whole
        /// property equals the trimmed needle under InvariantCultureIgnoreCase, which, unlike the
        /// IndexOf in FromProperty, does not ignore non-spacing marks.
        /// </summary>
        private static IEnumerable<CatalogSearchHit> ExtractSearchHits(CatalogEntity entity, string searchLocation, string searchString, bool checkForExactMatch)
        {
            if(string.IsNullOrWhiteSpace(searchLocation)) yield break;
            if(!_catalogEntitySearchExtractors.TryGetValue(searchLocation, out var extractor))  yield break;
            
            foreach (var (property, metadataFieldName) in extractor(entity))
            {
                var hit = FromProperty(property, searchLocation, checkForExactMatch ? searchString?.Trim() : searchString, metadataFieldName);
                if (hit != null)
                {
                    if(!checkForExactMatch || string.Equals(property, searchString.Trim(), StringComparison.InvariantCultureIgnoreCase))
                        yield return hit;
                }
            }
        }
    }
    
    /// <summary>
    /// An immutable scope that can only be created through Build. Everywhere adds no parent filter,
    /// while Directory restricts results to one parent or to the root.
    /// </summary>
    public class CatalogSearchScope
    {
        public enum ScopeId
        {
            Everywhere,Directory
        }
        
        public ScopeId Scope { get; }
        
        public Guid? ScopeDirectory { get; }

        private CatalogSearchScope(ScopeId scope, Guid? scopeDirectory)
        {
            Scope = scope;
            ScopeDirectory = scopeDirectory;
        }

        /// <summary>
        /// Accepts any combination; a Guid given with Everywhere has no effect on the filters that
        /// AugmentSearchWithBonusFilterings produces.
        /// </summary>
        public static CatalogSearchScope Build(ScopeId id, Guid? scopeDirectory)
        {
            return new CatalogSearchScope(id,scopeDirectory);
        }
    }
}
