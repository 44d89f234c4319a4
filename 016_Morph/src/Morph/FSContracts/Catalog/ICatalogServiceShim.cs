using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.FSContracts.RunEnvironments;

namespace Morph.FSContracts.Catalog;

/// <summary>
/// The data catalog as a run sees it: retrieving items, resolving assets, listing, editing fields
/// and descriptions, moving, renaming and deleting items and directories, and metric and state
/// values. The server implements it in process, the computing agent over its link to the server.
/// spaceName None means the space of the run.
/// </summary>
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface ICatalogServiceShim
{
    Task<RetrievalResult> RetrieveUrlItem(FSharpOption<string> spaceName, string itemPath, KeyValuePair<string, string>[] parameters, FSharpFunc<string, Unit> statusNotify, CancellationToken token);

    Task<RetrievalResult> RetrieveFileItem(FSharpOption<string> spaceName, string itemPath, FSharpOption<string> outputFilePath, KeyValuePair<string, string>[] parameters, FSharpFunc<string, Unit> statusNotify, CancellationToken token);

    Task<RetrievalResult> RetrieveDatasetItem(FSharpOption<string> spaceName, string itemPath, FSharpOption<string> outputFilePath, KeyValuePair<string, string>[] parameters, FSharpOption<Dataset> inputDataset, FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor, FSharpFunc<string, Unit> statusNotify, CancellationToken token);

    Task<ResolveAssetResult> ResolveAsset(FSharpOption<string> spaceName, AssetResolveQuery query, CancellationToken token);

    Task<RetrievalResult> ListItems(FSharpOption<string> spaceName, MaterializedAssetDesignator assetDirectory, CancellationToken token);

    Task<RetrievalResult> ListDirectories(FSharpOption<string> spaceName, MaterializedAssetDesignator parentDirectory, CancellationToken token);

    Task<RetrievalResult> AddOrUpdateFields(FSharpOption<string> spaceName, MaterializedAssetDesignator targetAssetPath, string nameColumn, FSharpOption<string> descriptionColumn, FSharpOption<string> isOptionalColumn, bool deleteNotMatchedFields, Dataset fields, CancellationToken token);

    Task<RetrievalResult> UpdateDescriptions(FSharpOption<string> spaceName, MaterializedAssetDesignator targetAssetPath, FSharpOption<string> description, FSharpOption<string> longDescription, CancellationToken token);

    Task<RetrievalResult> ListFields(FSharpOption<string> spaceName, MaterializedAssetDesignator targetAssetPath, CancellationToken token);

    Task<RetrievalResult> DeleteFields(FSharpOption<string> spaceName, MaterializedAssetDesignator targetAssetPath, FSharpOption<string[]> specificFieldNames, CancellationToken token);

    Task<RetrievalResult> DeleteItem(FSharpOption<string> spaceName, MaterializedAssetDesignator targetAssetPath, bool failIfNotExists, CancellationToken token);

    Task<RetrievalResult> MoveItem(FSharpOption<string> spaceName, MaterializedAssetDesignator targetAssetPath, MaterializedAssetDesignator targetDirectoryPath, OverwriteBehavior overwriteBehavior, CancellationToken token);

    Task<RetrievalResult> RenameItem(FSharpOption<string> spaceName, MaterializedAssetDesignator targetAssetPath, string desiredName, OverwriteBehavior overwriteBehavior, CancellationToken token);

    Task<RetrievalResult> CreateDirectory(FSharpOption<string> spaceName, MaterializedAssetDesignator parentPath, string desiredName, bool failIfExists, CancellationToken token);

    Task<RetrievalResult> DeleteDirectory(FSharpOption<string> spaceName, MaterializedAssetDesignator targetPath, bool failIfNotFound, CancellationToken token);

    Task<RetrievalResult> MoveDirectory(FSharpOption<string> spaceName, MaterializedAssetDesignator directoryPath, MaterializedAssetDesignator targetDirectoryPath, bool failIfExists, CancellationToken token);

    Task<RetrievalResult> RenameDirectory(FSharpOption<string> spaceName, MaterializedAssetDesignator targetDirectoryPath, string desiredName, bool failIfExists, CancellationToken token);

    Task<RetrievalResult> SetMetricValue(FSharpOption<string> spaceName, MaterializedAssetDesignator assetPath, Cell value, CancellationToken token);

    Task<RetrievalResult> GetMetricValue(FSharpOption<string> spaceName, MaterializedAssetDesignator assetPath, CancellationToken token);

    Task<RetrievalResult> IncrementMetric(FSharpOption<string> spaceName, MaterializedAssetDesignator itemPath, Cell value, CancellationToken token);

    Task<RetrievalResult> SetStateValue(FSharpOption<string> spaceName, MaterializedAssetDesignator itemPath, Cell value, CancellationToken token);

    Task<RetrievalResult> GetStateValue(FSharpOption<string> spaceName, MaterializedAssetDesignator assetPath, CancellationToken token);
}
