/*
 * Builds the catalog environment DTO for one space and one caller. It first works out which
 * catalog entity types the caller may create, then asks the authorization service whether the
 * caller may perform each issue, board, dataset, asset, querybook and connector operation on the
 * space. Each permission flag is the Succeeded result of one AuthorizeAsync call, and the checks
 * run in sequence, each awaited before the next starts. The catalog feature state, the creatable
 * types and the permission flags are then combined into one CatalogEnvironmentDto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.Dto.Catalog;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.WebConsole.DtoBuilders.V1.SpaceFeatures;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
  public class CatalogEnvironmentDtoBuilder : ICatalogEnvironmentDtoBuilder
  {
    /// <summary>
    /// The only dependency: every permission flag and every creatable-type decision comes from a
    /// call on this service.
    /// </summary>
    private readonly IAuthorizationService _authorizationService;


    public CatalogEnvironmentDtoBuilder(IAuthorizationService authorizationService)
      => _authorizationService = authorizationService;


    /// <summary>
    /// All three inputs are checked before any authorization call, so a null argument fails at once
    /// without reaching the service.
    /// </summary>
    public async Task<CatalogEnvironmentDto> ToDto(InitiatorContext initiatorContext, IServerSpace space, AggregatedSpaceFeaturesState aggregatedSpaceFeaturesState, System.Threading.CancellationToken cancellationToken)
    {
      if (initiatorContext == null)
        throw new ArgumentNullException(nameof(initiatorContext));
      if (space == null)
        throw new ArgumentNullException(nameof(space));
      if (aggregatedSpaceFeaturesState == null)
        throw new ArgumentNullException(nameof(aggregatedSpaceFeaturesState));

      // Creatable types are checked against per-kind catalog item resources, while the permission
      // groups below all use one space-wide resource.
      var creationAllowed = await GetCreationAllowedEntityTypesAsync(initiatorContext, space, cancellationToken);

      // This single SpaceResource is shared by all six permission groups, so every flag below is
      // judged against the space as a whole.
      var spaceResource = new SpaceResource(space);

      var userPermissions = new UserPermissionsDto
                            {
                              // space resource is hardcoded here!
                              Issues = await GetIssuesPermissionsAsync(initiatorContext, spaceResource, cancellationToken),
                              Boards = await GetBoardsPermissionsAsync(initiatorContext, spaceResource, cancellationToken),
                              Datasets = await GetDatasetsPermissionsAsync(initiatorContext, spaceResource, cancellationToken),
                              Assets = await GetAssetsPermissionsAsync(initiatorContext, spaceResource, cancellationToken),
                              Querybooks = await GetQuerybooksPermissionsAsync(initiatorContext, spaceResource, cancellationToken),
                              Connectors = await GetConnectorsPermissionsAsync(initiatorContext, spaceResource, cancellationToken)
                            };
      // Only the Catalog part of the aggregated feature state is used. Creatable types are sent as
      // their ToString() text, so a list holding two types becomes a two-element string array.
      return new CatalogEnvironmentDto(SpaceFeatureStateDtoBuilder.ToDto(aggregatedSpaceFeaturesState.Catalog), creationAllowed.Select(x => x.ToString()).ToArray(), userPermissions);
    }


    /// <summary>
    /// Seven independent issue flags, each from its own authorization call; a denied operation
    /// gives false for that flag alone.
    /// </summary>
    private async Task<IssuePermissionsDto> GetIssuesPermissionsAsync(InitiatorContext initiatorContext, SpaceResource spaceResource, System.Threading.CancellationToken cancellationToken)
      => new IssuePermissionsDto
         {
           CanArchive = await HasAccess(initiatorContext, spaceResource, IssuesOperations.IssuesArchive, cancellationToken),
           CanCreate = await HasAccess(initiatorContext, spaceResource, IssuesOperations.IssuesCreate, cancellationToken),
           CanDelete = await HasAccess(initiatorContext, spaceResource, IssuesOperations.IssuesDelete, cancellationToken),
           CanModify = await HasAccess(initiatorContext, spaceResource, IssuesOperations.IssuesModify, cancellationToken),
           CanForward = await HasAccess(initiatorContext, spaceResource, IssuesOperations.IssuesForward, cancellationToken),
           CanRestore = await HasAccess(initiatorContext, spaceResource, IssuesOperations.IssuesRestore, cancellationToken),
           CanSnooze = await HasAccess(initiatorContext, spaceResource, IssuesOperations.IssuesSnooze, cancellationToken)
         };


    /// <summary>
    /// CanView comes from the list operation; there is no separate view operation here.
    /// </summary>
    private async Task<BoardPermissionsDto> GetBoardsPermissionsAsync(InitiatorContext initiatorContext, SpaceResource spaceResource, System.Threading.CancellationToken cancellationToken)
      => new BoardPermissionsDto
         {
           CanCreate = await HasAccess(initiatorContext, spaceResource, BoardsOperations.BoardsCreate, cancellationToken),
           CanDelete = await HasAccess(initiatorContext, spaceResource, BoardsOperations.BoardsDelete, cancellationToken),
           CanEdit = await HasAccess(initiatorContext, spaceResource, BoardsOperations.BoardsEdit, cancellationToken),
           CanView = await HasAccess(initiatorContext, spaceResource, BoardsOperations.BoardsList, cancellationToken)
         };


    /// <summary>
    /// The dataset group has one flag, tied to downloading from the analysis view.
    /// </summary>
    private async Task<DatasetPermissionsDto> GetDatasetsPermissionsAsync(InitiatorContext initiatorContext, SpaceResource spaceResource, System.Threading.CancellationToken cancellationToken)
      => new DatasetPermissionsDto
         {
           CanDownloadInAnalysisView = await HasAccess(initiatorContext, spaceResource, DatasetsOperations.DatasetsDownloadInAnalysisView, cancellationToken)
         };


    /// <summary>
    /// Asset viewing depends on the right to list catalog items in the space.
    /// </summary>
    private async Task<AssetsPermissionsDto> GetAssetsPermissionsAsync(InitiatorContext initiatorContext, SpaceResource spaceResource, System.Threading.CancellationToken cancellationToken)
      => new AssetsPermissionsDto
         {
           CanView = await HasAccess(initiatorContext, spaceResource, CatalogOperations.CatalogItemsList, cancellationToken)
         };


    /// <summary>
    /// Three querybook levels, each checked on its own; viewing maps to the operation that opens a
    /// querybook and runs its queries.
    /// </summary>
    private async Task<QuerybooksPermissionsDto> GetQuerybooksPermissionsAsync(InitiatorContext initiatorContext, SpaceResource spaceResource, System.Threading.CancellationToken cancellationToken)
      => new QuerybooksPermissionsDto
         {
           CanView = await HasAccess(initiatorContext, spaceResource, QuerybookOperations.OpenQuerybookAndRunQueries, cancellationToken),
           CanModify = await HasAccess(initiatorContext, spaceResource, QuerybookOperations.ModifyQuerybook, cancellationToken),
           CanModifyAndSave = await HasAccess(initiatorContext, spaceResource, QuerybookOperations.ModifyAndSaveQuerybook, cancellationToken)
         };

    /// <summary>
    /// Connector viewing depends on the right to list the space's shared connectors.
    /// </summary>
    private async Task<ConnectorsPermissionsDto> GetConnectorsPermissionsAsync(InitiatorContext initiatorContext, SpaceResource spaceResource, System.Threading.CancellationToken cancellationToken)
      => new ConnectorsPermissionsDto
         {
           CanView = await HasAccess(initiatorContext, spaceResource, SpaceSharedConnectorsCrudOperations.ListConnectors, cancellationToken),
         };


    /// <summary>
    /// Public, so it can also be called on its own. Types come back grouped by kind, in the order
    /// of CatalogEntityKind.All, and the list is empty when the caller may create nothing.
    /// </summary>
    public async Task<List<CatalogEntityType>> GetCreationAllowedEntityTypesAsync(InitiatorContext initiatorContext, IServerSpace space, System.Threading.CancellationToken cancellationToken)
    {
      var result = new List<CatalogEntityType>();

      foreach (var kindType in CatalogEntityKind.All)
      {
        // A kind with no type mapping is skipped without any authorization call.
        if (CatalogItemHelper.TryGetTypesByKind(kindType, out var types))
        {
          // check each kind fot access level only, no need to check each and every item type as it's all catalog-based anyway
          var resource = new CatalogItemResource(space, kindType);
          // One create check per kind decides for every type of that kind. If a kind maps to two
          // types and the check succeeds, both are added; if it fails, neither is.
          var access   = await _authorizationService.AuthorizeAsync(initiatorContext, resource, CatalogItemOperations.CatalogItemCreate, System.Threading.CancellationToken.None);

          if (access.Succeeded)
            result.AddRange(types);
        }
      }

      return result;
    }


    /// <summary>
    /// Wraps AuthorizeAsync so each permission reduces to a bool. The operation constant is passed
    /// as the set of requirements.
    /// </summary>
    private async Task<bool> HasAccess(InitiatorContext initiatorContext, SpaceResource resource, IEnumerable<IAuthorizationRequirement> requirements, System.Threading.CancellationToken cancellationToken)
    {
      var authorizationResult = await _authorizationService.AuthorizeAsync(initiatorContext, resource, requirements, cancellationToken);
      return authorizationResult.Succeeded;
    }
  }
}
