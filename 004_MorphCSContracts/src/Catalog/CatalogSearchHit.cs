using System;

using Morph.CSContracts.Util;

namespace Morph.CSContracts.Catalog;

/// <summary>
/// Information about a result that is part of a search result
/// </summary>
public sealed class CatalogSearchHit
{
    #region constructors

    public CatalogSearchHit()
    {
    }

    /// <summary>
    /// Links the hit to its result. DirectoryPath, DirectoryId, EntityId and CatalogItemName are
    /// all read through this link.
    /// </summary>
    public CatalogSearchHit(CatalogSearchResult searchResult)
    {
        SearchResult = searchResult;
    }

    #endregion

    #region instance properties

    private string _contents = string.Empty;
    /// <summary>
    /// The contextual contents around the MetadataFieldName or Query where the hit occurred
    /// Could be formatted with HTML if the client is to display it in a web page
    /// </summary>
    public string Contents
    {
        get { return _contents; }
        set { _contents = value; }
    }

    /// <summary>
    /// Defaults to the enum's default value until a search fills it in.
    /// </summary>
    private CatalogSearchMatch _matchedIn;
    /// <summary>
    /// The place where we found the matching text in our entity
    /// </summary>
    public CatalogSearchMatch MatchedIn
    {
        get { return _matchedIn; }
        set { _matchedIn = value; }
    }

    /// <summary>
    /// Defaults to an empty string, not null. A name-only match may leave it empty.
    /// </summary>
    private string _metadataFieldName = string.Empty;
    /// <summary>
    /// The metadata field name that was matched, this is null if MatchedIn is CatalogItemName because
    /// in that case we didn't match any metadata
    /// </summary>
    public string MetadataFieldName
    {
        get { return _metadataFieldName; }
        set { _metadataFieldName = value; }
    }

    /// <summary>
    /// Null means no position was recorded for this hit.
    /// </summary>
    private int? _startIndex;
    /// <summary>
    /// The character index into our content value where our match was found, that is
    /// ContentValue.Substring(StartIndex) may not contain the full matching string as it government EndIndex
    /// we may have overflown the Contents string.
    /// </summary>
    public int? StartIndex
    {
        get { return _startIndex; }
        set { _startIndex = value; }
    }

    /// <summary>
    /// Null means no end position was recorded. When StartIndex equals EndIndex, the matched span
    /// is empty.
    /// </summary>
    private int? _endIndex;
    /// <summary>
    /// The (exclusive) character index into our content value where our match was found, that is
    /// ContentValue.Substring(StartIndex).Substring(EndIndex) is the full matching string
    /// the match may have been truncated from the full ContentValue so that we may have overflown the ContentValue string or if
    /// the StartIndex == EndIndex
    /// </summary>
    public int? EndIndex
    {
        get { return _endIndex; }
        set { _endIndex = value; }
    }

    private CatalogSearchResult _searchResult;

    /// <summary>
    /// Adding a hit to CatalogSearchResult.SearchHits does not set this property. Use the
    /// constructor that takes the result, or set it explicitly.
    /// </summary>
    public CatalogSearchResult SearchResult
    {
        get { return _searchResult; }
        set { _searchResult = value; }
    }

    /// <summary>
    /// The path to the folder containing our parent entity
    /// </summary>
    public string DirectoryPath
    {
        // SearchResult must be set before this is read. DirectoryId and EntityId also read through
        // it without a null check, so they throw when it is unset. CatalogItemName returns null
        // instead.
        get { return SearchResult.DirectoryPath; }
    }

    /// <summary>
    /// The unique id of the folder containing our parent entity
    /// </summary>
    public Guid? DirectoryId
    {
        get { return SearchResult.DirectoryId; }
    }

    /// <summary>
    /// The name of the entity, if known.  Null if it doesn't apply.
    /// </summary>
    public string? CatalogItemName => SearchResult?.CatalogItemName;

    /// <summary>
    /// The unique identifier of the parent entity that is associated with our Query or FieldName
    /// </summary>
    public Guid EntityId
    {
        get { return SearchResult.EntityId; }
    }

    /// <summary>
    /// Gets a formatted version for display on to a client
    /// </summary>
    public string FormattedMatchedIn => MatchedIn.GetEnumDescription();

    #endregion
}
