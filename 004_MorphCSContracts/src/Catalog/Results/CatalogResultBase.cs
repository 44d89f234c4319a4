/*
 * Maps between the CatalogResultType enum and the concrete result classes, and sorts type codes
 * into groups. Create builds an empty instance for a type code, and GetResultType reads the code
 * back from an instance's runtime class, so the two chains must be kept in step when a type is
 * added. The predicates work on the enum value alone, not on an instance. The two array properties
 * give fixed groupings that IsComputed and callers can test against.
 */
using System;
using System.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Catalog.Results;


/// <summary>
/// Base Entity class for all asset response objects
/// </summary>
public abstract class CatalogResultBase
{
	/// <summary>
	/// Protected so only subclasses can be constructed; Create is how callers get an instance from
	/// a type code.
	/// </summary>
	protected CatalogResultBase()
	{ }

	public string Description
	{
		// Worked out on every read from the runtime instance, so each subclass reports its own
		// text; the subclasses here carry a Description attribute for this.
		get { return HelperUtil.GetDescription(this); }
	}

	// -------------------- Static Members -------------------- 

	public static CatalogResultBase? Create(CatalogResultType resultType)
	{
		switch (resultType)
		{
			case CatalogResultType.ComputedDataset:
				return new ComputedDatasetResult();
			case CatalogResultType.Transformer:
				return new TransformerResult();
			case CatalogResultType.ComputedFile:
				return new ComputedFileResult();
			case CatalogResultType.ComputedUrl:
				return new ComputedUrlResult();
			case CatalogResultType.StaticDataset:
				return new DatasetResult();
			case CatalogResultType.StaticFile:
				return new FileResult();
			case CatalogResultType.RemoteFolder:
				return new FolderResult();
			case CatalogResultType.StaticUrl:
				return new UrlResult();
			case CatalogResultType.DatabaseQuery:
				return new DatabaseQueryResult();
			case CatalogResultType.Workflow:
				return new WorkflowResult();
			case CatalogResultType.Exporter:
				return new ExporterResult();
			case CatalogResultType.Metric:
				return new MetricResult();
			case CatalogResultType.State:
				return new StateResult();
			case CatalogResultType.TableauAsset:
				return new TableauAssetResult();
			case CatalogResultType.PowerBiAsset:
				return new PowerBiAssetResult();
			case CatalogResultType.Unknown:
				return new UnknownCatalogResult();
			// Any value not listed, such as an integer cast to the enum, gives null rather than an
			// exception, so callers must handle null.
			default:
				return null;
		}
	}

	public static CatalogResultType? GetResultType(CatalogResultBase? result)
	{
		// A null result maps to null, the same answer given at the end of the chain for an
		// unrecognised subclass.
		if (result is null)
			return null;

		// Each "is" test also matches subclasses, so a class deriving from one of these maps to
		// the first branch it satisfies; a more derived type must be tested before its base.
		if (result is ComputedDatasetResult)
			return CatalogResultType.ComputedDataset;
		else if (result is TransformerResult)
			return CatalogResultType.Transformer;
		else if (result is ComputedFileResult) 
			return CatalogResultType.ComputedFile;
		else if (result is ComputedUrlResult)
			return CatalogResultType.ComputedUrl;
		else if (result is DatasetResult)
			return CatalogResultType.StaticDataset;
		else if (result is FileResult)
			return CatalogResultType.StaticFile;
		else if (result is FolderResult)
			return CatalogResultType.RemoteFolder;
		else if (result is UrlResult)
			return CatalogResultType.StaticUrl;
		else if (result is DatabaseQueryResult)
			return CatalogResultType.DatabaseQuery;
		else if(result is WorkflowResult)
			return CatalogResultType.Workflow; 
		else if (result is ExporterResult)
			return CatalogResultType.Exporter;
		else if (result is MetricResult)
			return CatalogResultType.Metric;
		else if (result is StateResult)
			return CatalogResultType.State;
		else if (result is TableauAssetResult)
			return CatalogResultType.TableauAsset;
		else if (result is PowerBiAssetResult)
			return CatalogResultType.PowerBiAsset;
		else if (result is UnknownCatalogResult)
			return CatalogResultType.Unknown;
		else
			return null;
	}

	/// <summary>
	/// Membership is by type code, so DatabaseQuery counts as computed here even though
	/// DatabaseQueryResult derives directly from CatalogResultBase and has no ProjectPath; each
	/// call builds a fresh array through ComputedResultTypes.
	/// </summary>
	public static bool IsComputed(CatalogResultType resultType)
	{
		return ComputedResultTypes.Contains(resultType);
	}
    public static bool IsDataset(CatalogResultType resultType)
	{
		// Transformer and DatabaseQuery count as datasets alongside the computed and static
		// dataset codes.
		return resultType.IsOneOf(CatalogResultType.ComputedDataset, CatalogResultType.Transformer,
		  CatalogResultType.StaticDataset, CatalogResultType.DatabaseQuery);
	}
    public static bool IsFile(CatalogResultType resultType)
	{
		return resultType.IsOneOf(CatalogResultType.ComputedFile, CatalogResultType.StaticFile);
	}
	public static bool IsUrl(CatalogResultType resultType)
	{
		return resultType.IsOneOf(CatalogResultType.ComputedUrl, CatalogResultType.StaticUrl);
	}
	public static bool IsWorkflow(CatalogResultType resultType)
	{
		// Exporter counts as a workflow and is also one of the two codes that accept an input
		// dataset.
		return resultType is CatalogResultType.Workflow or CatalogResultType.Exporter;
	}
	public static bool IsRemoteFolder(CatalogResultType resultType)
	{
		return resultType is CatalogResultType.RemoteFolder;
	}
	public static bool IsMetric(CatalogResultType resultType)
	{
		return resultType is CatalogResultType.Metric;
	}
	public static bool IsState(CatalogResultType resultType)
	{
		return resultType is CatalogResultType.State;
	}
    public static bool IsTableauAsset(CatalogResultType resultType)
    {
        return resultType is CatalogResultType.TableauAsset;
    }
    public static bool IsPowerBiAsset(CatalogResultType resultType)
    {
        return resultType is CatalogResultType.PowerBiAsset;
    }
    public static bool AcceptsInputDataset(CatalogResultType resultType)
	{
		return resultType is CatalogResultType.Transformer or CatalogResultType.Exporter;
	}
	/// <summary>
	/// The same six codes as ComputedResultTypes, without DatabaseQuery.
	/// </summary>
	public static bool HasProject(CatalogResultType resultType)
	{
		return resultType.IsOneOf(CatalogResultType.ComputedDataset, CatalogResultType.Transformer,
		  CatalogResultType.ComputedFile, CatalogResultType.ComputedUrl, CatalogResultType.Workflow,
		  CatalogResultType.Exporter);
	}

	/// <summary>
	/// A new array is built on every get, so a caller may change the returned array without
	/// affecting later reads or IsComputed.
	/// </summary>
	public static CatalogResultType[] ComputedResultTypes
	{
		get
		{
			return new[]{
				CatalogResultType.ComputedDataset,
				CatalogResultType.Transformer,
				CatalogResultType.ComputedFile,
				CatalogResultType.ComputedUrl,
				CatalogResultType.DatabaseQuery,
				CatalogResultType.Workflow,
				CatalogResultType.Exporter
			};
		}
	}
	/// <summary>
	/// Holds fourteen codes, which is every code Create handles except Metric and Unknown; like
	/// ComputedResultTypes, it returns a new array on each read.
	/// </summary>
	public static CatalogResultType[] AllResultTypesExceptMertics
	{
		get
		{
			return new[]{
				CatalogResultType.ComputedDataset,
				CatalogResultType.Transformer,
				CatalogResultType.ComputedFile,
				CatalogResultType.StaticDataset,
				CatalogResultType.StaticFile,
				CatalogResultType.RemoteFolder,
				CatalogResultType.ComputedUrl,
				CatalogResultType.StaticUrl,
				CatalogResultType.DatabaseQuery,
				CatalogResultType.Workflow,
				CatalogResultType.Exporter,
				CatalogResultType.State,
				CatalogResultType.TableauAsset,
				CatalogResultType.PowerBiAsset
			};
		}
	}

}
