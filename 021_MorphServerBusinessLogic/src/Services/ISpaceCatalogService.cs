using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators;
using Morph.CSContracts.Queries;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;

namespace Morph.Server.BusinessLogic.Services;

/// <summary>
/// The data catalog of one space: its directories and items, their commands, parameters and related assets.
/// </summary>
public interface ISpaceCatalogService
{
    Task<(List<CatalogEntity> Entities, int TotalCount)> List(IServerSpace space, Guid? id, int limit, int offset, CancellationToken token);
    Task<(List<CatalogSearchResult> Entities, int TotalCount)> SearchItems(IServerSpace space, List<CatalogSearchToken> searchTokens, CatalogSearchScope scope, bool includeDirectories, int limit, int offset, CancellationToken token);
    Task<List<CatalogEntity>> Browse(IServerSpace space, Guid? parentId, CatalogEntityType[] assetTypes, CancellationToken token);
    Task<CatalogEvaluatedEntity> EvaluateAsset(IServerSpace space, Guid catalogAssetId, CatalogEvaluateAssetParameter[] assetParameters, InitiatorContext initiatorContext, CancellationToken cancellationToken);
    Task<CatalogEntity> GetItem(IServerSpace space, string fullPath, CancellationToken token);
    Task<CatalogEntity> GetItem(IServerSpace space, string fullPath, CatalogRetrievalOptions options, CancellationToken token);
    Task<CatalogEntity> GetItem(IServerSpace space, Guid id, CatalogRetrievalOptions options, CancellationToken token);
    Task<ParameterInfoResult> GetItemParametersForCommand(IServerSpace space, Guid id, CancellationToken token);
    Task<(CatalogEntity main, CatalogEntity[] related)> GetItemWithRelated(IServerSpace space, Guid id, CatalogRetrievalOptions options, CancellationToken token);
    Task<CatalogEntity> CreateDirectory(IServerSpace space, string directoryName, Guid? parentDirectoryId, string initiatorUserName, InitiatorContext initiatorContext, CancellationToken token);
    Task<CatalogEntity> MoveDirectory(IServerSpace space, Guid directoryId, Guid? newParentId, string initiatorUserName, InitiatorContext initiatorContext, bool failIfExists, CancellationToken token);
    Task<CatalogEntity> RenameDirectory(IServerSpace space, Guid directoryId, string newName, bool failIfExists, string initiatorUserName, InitiatorContext initiatorContext, CancellationToken token);
    Task<CatalogEntity> RenameItem(IServerSpace space, Guid itemId, string newName, CatalogSetItemOptions.OnCollision onCollision, string initiatorUserIdentity, InitiatorContext initiatorContext, CancellationToken token);
    Task<CatalogEntity> CreateItem(IServerSpace space, CatalogEntity entityTemplate, Guid? parentDirectoryId, string initiatorUserName, InitiatorContext initiatorContext, CancellationToken token);
    Task<CatalogEntity> SetItemCommandsAsync(IServerSpace space, Guid itemId, List<CatalogItemCommandEntity> commands, string initiatorUserName, InitiatorContext initiatorContext, CancellationToken token);
    Task<CatalogEntity> UpdateItem(IServerSpace space, CatalogEntity entity, CatalogSetItemOptions.OnCollision onCollision, CatalogSetItemOptions.ValidationBehavior validationBehavior, string initiatorUserName, InitiatorContext initiatorContext, CancellationToken token);
    Task<CatalogProjectValidationResult> ValidateCatalogProject(IServerSpace serverSpace, string projectPath, string startupModule, IEnumerable<string> requiredParameters);
    Task<CatalogEntity> MoveItem(IServerSpace space, Guid itemId, Guid? newParentId, CatalogSetItemOptions.OnCollision onCollision, string initiatorUserName, InitiatorContext initiatorContext, CancellationToken token);
    Task<bool> DeleteItem(IServerSpace space, Guid id, bool failIfMissing, InitiatorContext initiatorContext, CancellationToken token);
    Task<bool> DeleteDirectory(IServerSpace space, Guid directoryId, bool failIfMissing, InitiatorContext initiatorContext, CancellationToken token);
    Task<CatalogEntity> AddRelatedAssetAsync(IServerSpace space, Guid catalogEntityId, Guid relatedAssetId, string initiatorUserName, InitiatorContext initiatorContext, CancellationToken token);
    Task<bool> RemoveRelatedAssetAsync(IServerSpace space, Guid catalogEntityId, Guid relatedAssetId, string initiatorUserName, InitiatorContext initiatorContext, CancellationToken token);
}
