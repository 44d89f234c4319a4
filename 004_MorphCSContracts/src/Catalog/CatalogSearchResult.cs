using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Catalog;

/// <summary>
/// Holds information about a catalog item that matched a search
/// </summary>
public sealed class CatalogSearchResult
{
    #region constructors

    public CatalogSearchResult()
    {
    }

    #endregion

    #region instance properties

    /// <summary>
    /// Defaults to an empty string, and the setter stores whatever it is given, null included.
    /// </summary>
    private string _catalogItemName = string.Empty;
    /// <summary>
    /// The name of the catalog item that matched, null if no catalog item matched
    /// </summary>
    public string CatalogItemName
    {
        get { return _catalogItemName; }
        set { _catalogItemName = value; }
    }

    private string _directoryPath = string.Empty;
    /// <summary>
    /// The directory containing the catalog item, it does not include our name for easy navigation
    /// </summary>
    public string DirectoryPath
    {
        get { return _directoryPath; }
        set { _directoryPath = value; }
    }

    /// <summary>
    /// Null when no parent directory id is known.
    /// </summary>
    private Guid? _directoryId;
    /// <summary>
    /// The unique identifier of the parent directory containing our catalog item, the directory that does not include our name for easy navigation
    /// </summary>
    public Guid? DirectoryId
    {
        get { return _directoryId; }
        set { _directoryId = value; }
    }

    /// <summary>
    /// Null when the result type is not known for this match.
    /// </summary>
    private CatalogResultType? _resultType;
    /// <summary>
    /// The type result of the catalog item, if the person finds the catalog
    /// via Cloud Link, then let them do stuff with the result type such
    /// as follow remote folder links, but can't touch actual execution stuff
    /// like preview, run, etc.
    /// </summary>
    public CatalogResultType? ResultType
    {
        get { return _resultType; }
        set { _resultType = value; }
    }

    /// <summary>
    /// Defaults to Guid.Empty until it is assigned.
    /// </summary>
    private Guid _entityId;
    /// <summary>
    /// The unique id of our parent entity so that users can link back to it from queries and back in to the right directories
    /// in the webclient
    /// </summary>
    public Guid EntityId
    {
        get { return _entityId; }
        set { _entityId = value; }
    }

    /// <summary>
    /// Starts empty. Hits added here should be built with CatalogSearchHit(this), so their
    /// pass-through properties can reach this result.
    /// </summary>
    private List<CatalogSearchHit> _searchHits = new List<CatalogSearchHit>();
    /// <summary>
    /// The specific hits we have, there can be multiple hits per result
    /// </summary>
    public List<CatalogSearchHit> SearchHits
    {
        get { return _searchHits; }
        set { _searchHits = value; }
    }

    /// <summary>
    /// Holds any metric-specific properties needed to compute
    /// and display this item
    /// 
    /// Only defined if this is a metric
    /// </summary>
    private CatalogItemComputedMetric? _computedMetric;
    public CatalogItemComputedMetric? ComputedMetric
    {
        get { return _computedMetric; }
        set { _computedMetric = value; }
    }

    /// <summary>
    /// Holds any state-primary-result-specific properties needed to compute
    /// and display this item.
    /// 
    /// Only defined if this is a state differentiator
    /// </summary>
    private CatalogItemComputedState? _computedState;
    public CatalogItemComputedState? ComputedState
    {
        get { return _computedState; }
        set { _computedState = value; }
    }

    #endregion
}
