using System;
using System.Collections.Generic;
using System.Linq;

using Morph.CSContracts.Analysis;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Catalog;

/// <summary>
/// One item in our catalog
/// </summary>
public class CatalogItem : CatalogItemBase
{
    /// <summary>
    /// The Result setter also sets ResultType from the new result, so a default item starts as a
    /// ComputedDataset. If the result type can't be read from the result, ResultType keeps its
    /// default value.
    /// </summary>
    public CatalogItem()
    {
        Result = CatalogResultBase.Create(CatalogResultType.ComputedDataset);
    }

    /// <summary>
    /// The result object is built first and ResultType is then read back from it, the same way as
    /// in the parameterless constructor.
    /// </summary>
    public CatalogItem(CatalogResultType resultType)
    {
        Result = CatalogResultBase.Create(resultType);
    }



    #region info properties

    private string _iconName = string.Empty;
    /// <summary>
    /// The icon to display in the UI that distinguishes this item from other items
    /// </summary>
    public string IconName
    {
        get { return _iconName; }
        set { _iconName = value; }
    }

    /// <summary>
    /// Whether this is set to the default
    /// (not a real catalog item)
    /// </summary>
    public bool IsNew
    {
        // Depends only on Id. An item whose Id was never assigned, or was set to Guid.Empty,
        // counts as new whatever its other properties hold.
        get { return Id == Guid.Empty; }
    }

    /// <summary>
    /// Whether this is a type of item that requires computing
    /// such as tables, pdfs, anything with a query, etc
    /// 
    /// As opposed to files that we can just download directly
    /// </summary>
    public bool IsComputed
    {
        // Based on ResultType alone, not on the Result object, so it follows whatever type was
        // last assigned.
        get { return CatalogResultBase.IsComputed(ResultType); }
    }

    private string _description = String.Empty;
    /// <summary>
    /// A one-liner about this item to be used in the UI to help the user
    /// understand what it's about
    /// </summary>
    public string Description
    {
        get { return _description; }
        set { _description = value; }
    }

    private string _longDescription = String.Empty;
    /// <summary>
    /// A longer description of what this does, shows up when
    /// you look at the catalog item
    /// </summary>
    public string LongDescription
    {
        get { return _longDescription; }
        set { _longDescription = value; }
    }

    /// <summary>
    /// The parameters that are used, if any
    /// </summary>
    private StringCollection _parameterNames = new StringCollection();
    /// <summary>
    /// The setter accepts null; HasParameters treats a null collection the same as an empty one.
    /// </summary>
    public StringCollection ParameterNames
    {
        get { return _parameterNames; }
        set { _parameterNames = value; }
    }

    /// <summary>
    /// The fields/columns that are references, if any
    /// 
    /// These might be used in a sql query or email attachment, etc
    /// </summary>
    private FieldCollection _fields = new FieldCollection();
    public FieldCollection Fields
    {
        get { return _fields; }
        set { _fields = value; }
    }

    /// <summary>
    /// Defines the charting and table of this item,
    /// if not defined or results is of incompatible result type
    /// then default grid is displayed w/o csv option
    /// </summary>
    private AnalysisView? _analysisView;
    public AnalysisView? AnalysisView
    {
        get { return _analysisView; }
        set { _analysisView = value; }
    }

    /// <summary>
    /// Info about other items in the catalog that are related to us
    /// the related item that is used for the query (such as a database connection),
    /// the email to send results to
    /// </summary>
    private List<CatalogRelatedItemInfo> _relatedItems = new List<CatalogRelatedItemInfo>();
    /// <summary>
    /// The setters here store the given list itself, so later changes made through the caller's
    /// reference show up on this item.
    /// </summary>
    public List<CatalogRelatedItemInfo> RelatedItems
    {
        get { return _relatedItems; }
        set { _relatedItems = value; }
    }

    /// <summary>
    /// Any additional info that might be needed to process this catalog item
    /// such as partitioning itno batches, etc
    /// </summary>
    private CatalogItemConfiguration _configuration = CatalogItemConfiguration.None;
    /// <summary>
    /// None builds a new instance on every read, so compare with CatalogItemConfiguration.IsNone
    /// rather than by reference.
    /// </summary>
    public CatalogItemConfiguration Configuration
    {
        get { return _configuration; }
        set { _configuration = value; }
    }

    /// <summary>
    /// The commands to be applied to each row of the result,
    /// the commands come from other catalog items and further are
    /// parametrized with variables from it
    /// </summary>
    private List<CatalogItemRowCommand> _rowCommands = new List<CatalogItemRowCommand>();
    public List<CatalogItemRowCommand> RowCommands
    {
        get { return _rowCommands; }
        set { _rowCommands = value; }
    }

    /// <summary>
    /// The commands to be applied to each column of the result, the commands
    /// come from other catalog items and further are
    /// parameterized with variables from it
    /// </summary>
    private List<CatalogItemColumnCommand> _columnCommands = new List<CatalogItemColumnCommand>();
    public List<CatalogItemColumnCommand> ColumnCommands
    {
        get { return _columnCommands; }
        set { _columnCommands = value; }
    }

    /// <summary>
    /// The commands to apply to a scope larger than just a row or a cell.
    /// The commands come from other catalog items and further are
    /// Parameterized with variables from it
    /// </summary>
    private List<CatalogItemGeneralCommand> _generalCommands = new List<CatalogItemGeneralCommand>();
    public List<CatalogItemGeneralCommand> GeneralCommands
    {
        get { return _generalCommands; }
        set { _generalCommands = value; }
    }

    /// <summary>
    /// Items can be both models and modules and break that by groups also.  Which groups, inputs and parameters
    /// are set in here.
    /// </summary>
    private List<CatalogItemModuleInfo> _moduleInfo = new List<CatalogItemModuleInfo>();
    public List<CatalogItemModuleInfo> ModuleInfo
    {
        get { return _moduleInfo; }
        set { _moduleInfo = value; }
    }

    /// <summary>
    /// The parameters of the default module, if there is one
    /// </summary>
    public List<ParameterBase>? Parameters => ModuleInfo?.SingleOrDefault(x => x.IsDefault)?.Parameters;

    /// <summary>
    /// Parameters that might be written in our text or referenced in Result query
    /// </summary>
    public bool HasParameters
    {
        // The checks run in order and the first hit returns true: named parameters, then asset
        // filters on results that have them, then query parameters. Null and empty collections
        // count as "no parameters".
        get
        {
            // If there are parameters simply by there being named parameters, return true
            if (!CollectionUtil.IsListNullOrEmpty(ParameterNames))
            {
                return true;
            }

            // If we have asset filter parameters (may include other parameters in the future) return true
            if (Result is IHasAssetFilters hasAssetFilters && !CollectionUtil.IsEnumerableNullOrEmpty(hasAssetFilters.AssetFilters))
            {
                return true;
            }

            // If we have query parameters (for database results) return true
            if (Query != null && !CollectionUtil.IsListNullOrEmpty(Query.Parameters))
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// If this is a Database result return the query
    /// </summary>
    public Queries.Query? Query
    {
        // Both the type and the result object must agree. If ResultType is DatabaseQuery but
        // Result is some other result class, this returns null.
        get { return ResultType == CatalogResultType.DatabaseQuery ? (Result as DatabaseQueryResult)?.Query : null; }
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
    /// Holds any state-differnetiator-specific properties needed to compute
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

    #region result related properties

    private CatalogResultType _resultType;
    /// <summary>
    /// The type of result that this catalog item can produce when invoked
    /// Note: Use the Result member when working with specific properties of the result type
    /// </summary>
    public CatalogResultType ResultType
    {
        get { return _resultType; }
        set
        {
            // Re-assigning the current type returns early, so an already filled-in Result
            // survives.
            if (object.Equals(_resultType, value))
                return;
            _resultType = value;
            // A real type change throws away the old Result and creates a default one. Set
            // ResultType before filling in Result properties, never after. This writes the field
            // directly, so the Result setter does not run.
            _catalogResult = CatalogResultBase.Create(ResultType);
        }
    }

    private CatalogResultBase _catalogResult;
    /// <summary>
    /// Properties of the result for the given ResultType
    /// </summary>
    public CatalogResultBase Result
    {
        get { return _catalogResult; }
        set
        {
            // Assigning the same instance is a no-op.
            if (object.Equals(_catalogResult, value))
                return;
            _catalogResult = value;
            // If no type can be read from the new result, ResultType keeps its previous value. In
            // that case ResultType and Result may describe different kinds.
            _resultType = CatalogResultBase.GetResultType(value) ?? _resultType;
        }
    }

    #endregion

    #region helper properties

    /// <summary>
    /// Returns true if the item results in a dataset
    /// </summary>
    public bool IsDatasetResult
    {
        // DatabaseQuery and Transformer both count as dataset results here, and Transformer also
        // counts in AcceptsInputDataset.
        get { return ResultType.IsOneOf(CatalogResultType.ComputedDataset, CatalogResultType.Transformer, CatalogResultType.StaticDataset, CatalogResultType.DatabaseQuery); }
    }

    /// <summary>
    /// Returns true if the item results in a file
    /// </summary>
    public bool IsFileResult
    {
        get { return ResultType.IsOneOf(CatalogResultType.ComputedFile, CatalogResultType.StaticFile); }
    }

    /// <summary>
    /// Returns true if the item results in a url
    /// </summary>
    public bool IsUrlResult
    {
        get { return ResultType.IsOneOf(CatalogResultType.ComputedUrl, CatalogResultType.StaticUrl); }
    }

    /// <summary>
    /// Returns true if the item results in an action
    /// </summary>
    public bool IsWorkflowResult
    {
        // Exporter counts as a workflow. It is also one of the two types that accept an input
        // dataset.
        get { return ResultType.IsOneOf(CatalogResultType.Workflow, CatalogResultType.Exporter); }
    }

    /// <summary>
    /// Returns true if the item results in a remote folder
    /// </summary>
    public bool IsRemoteFolderResult
    {
        get { return ResultType == CatalogResultType.RemoteFolder; }
    }

    /// <summary>
    /// Returns true if the item results in a metric
    /// </summary>
    public bool IsMetricResult
    {
        get { return ResultType == CatalogResultType.Metric; }
    }

    /// <summary>
    /// Returns true if the item results in a state differentiator
    /// </summary>
    public bool IsStateResult
    {
        get { return ResultType == CatalogResultType.State; }
    }

    /// <summary>
    /// Returns true if the item results in a Tableau asset
    /// </summary>
    public bool IsTableauAsset
    {
        get { return ResultType == CatalogResultType.TableauAsset; }
    }

    /// <summary>
    /// Returns true if the item results in a PowerBi asset
    /// </summary>
    public bool IsPowerBiAsset
    {
        get { return ResultType == CatalogResultType.PowerBiAsset; }
    }


    /// <summary>
    /// Returns true if the item results in a query to one of the database connections, that is
    /// a QueryResult type is our result type
    /// </summary>
    public bool IsDatabaseQuery
    {
        get { return ResultType == CatalogResultType.DatabaseQuery; }
    }

    /// <summary>
    /// Returns true if the item can accept an input dataset
    /// </summary>
    public bool AcceptsInputDataset
    {
        // Only Transformer and Exporter qualify. An Exporter is therefore a workflow result that
        // still takes a dataset in.
        get { return ResultType.IsOneOf(CatalogResultType.Transformer, CatalogResultType.Exporter); }
    }

    #endregion
}
