/*
 * Serves the HTTP endpoints of a space's data catalog: listing, browsing, searching and resolving
 * entries, downloading the file behind an entry, creating, renaming, moving, patching and deleting
 * items and directories, managing item commands and related assets, reading parameters, evaluating
 * assets and issuing input-dataset tickets. Most actions read the space from ICurrentContext,
 * authorize the initiator against either a SpaceResource or a CatalogItemResource of the matching
 * entity kind, call ISpaceCatalogService or another injected service, and turn the result into
 * DTOs through CatalogDtoBuilder or DataCatalogItemParametersInfoDtoBuilder. Caught failures
 * mostly go through BuildErrorResponse, which maps exception types to DataCatalogErrorCode values.
 * The overridden AuthorizationChallengeResponse turns any authorization failure into a plain
 * forbidden response while the catalog feature is off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.DataCatalog;
using Morph.Server.BusinessLogic.Services.DatasetExchange;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto;
using Morph.Server.Dto.V1.Projects;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.WebConsole.ApiExceptionHandlers;
using Morph.Server.WebConsole.Attributes;
using Morph.Server.WebConsole.Binders;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Extensions;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using Morph.Server.WebConsole.Validators.VLatest;

namespace Morph.Server.WebConsole.Controllers.Api.V1 {
	/// <summary>
	/// The route carries {spaceid}, but no action binds it; every action takes the space from
	/// _currentContext.Space instead. Actions without their own try/catch, such as
	/// EvaluateAssetAsync, override only the ErrorPreamble of the class-level
	/// ApiErrorHandlingConfiguration and keep the handler type set here.
	/// </summary>
	[Route("api/v1/space/{spaceid}/catalog")]
	[TrackRecentSection(TrackedFeature.Catalog)]
	[ApiErrorHandlingConfiguration(
		ErrorPreamble = "Catalog error",
		ExceptionHandlerType = typeof(ExtendedApiErrorExceptionHandler)
	)]
	public class SpaceDataCatalogApiController : FeatureBaseApiController {

		/// <summary>
		/// Injected services, assigned once in the constructor and shared by all actions;
		/// per-request state such as the space and the initiator is always read through
		/// _currentContext, never cached in a field.
		/// </summary>
		private readonly IAuthorizationService _authorizationService;
	    private readonly ICurrentContext _currentContext;
	    private readonly ISpaceCatalogService _catalogService;
	    private readonly ISpaceCatalogMetricService _metricService;
	    private readonly ISpaceCatalogStateService _stateService;
	    private readonly IInputDatasetTicketService _inputDatasetTicketService;

        public SpaceDataCatalogApiController(IAuthorizationService authorizationService,
            ICurrentContext currentContext,
            ISpaceCatalogService catalogService,
            ISpaceCatalogMetricService metricService,
            ISpaceCatalogStateService stateService,
            IInputDatasetTicketService inputDatasetTicketService) {

			_authorizationService = authorizationService;
            _currentContext = currentContext;
            _catalogService = catalogService;
            _metricService = metricService;
            _stateService = stateService;
            _inputDatasetTicketService = inputDatasetTicketService;

            
        }

        /// <summary>
        /// Lists one page of entries under the optional id. Limit is checked before authorization,
        /// so a bad limit returns 400 even for a caller who lacks access.
        /// </summary>
        [HttpGet("list/{id:guid?}")]
        public async Task<IActionResult> GetListAsync(Guid? id, CancellationToken token, [FromQuery(Name = "metricValues")] bool includeMetricOrStateValues = false, [FromQuery] int offset = 0, [FromQuery] int limit = 100) {
	        var space = _currentContext.Space;

            if (limit < 1) 
                return ErrorResponseBuilder.BadArguments(new FieldError("limit", "Limit should be greater than 0", FieldErrorType.BadValue));
            
            var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), CatalogOperations.CatalogItemsList, token);
			if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");
            
			try {
				// The service is asked for limit + 1 entities, while CatalogDtoBuilder.ToDto below
				// receives the unmodified limit and the total count; keep these two values in step
				// when changing paging. The offset is passed through unchanged.
				var dataCatalogItemListResult = await _catalogService.List(space, id, limit + 1, offset, token);
				
				// The single metricValues query flag fills both metric and state values on the
				// same entity list, in that order, before the DTO is built.
				if (includeMetricOrStateValues) {
					await _metricService.FetchMetricValues(dataCatalogItemListResult.Entities, space, token);
					await _stateService.FetchStateValues(dataCatalogItemListResult.Entities, space, token);
				}

				var response = CatalogDtoBuilder.ToDto(dataCatalogItemListResult.Entities, dataCatalogItemListResult.TotalCount, limit);
				return Ok(response);
			} catch (Exception ex) {
				return this.BuildErrorResponse("Get list failed", ex);
			}
		}

		/// <summary>
		/// The required "type" query is bound by EnumArrayModelBinder into an array of
		/// CatalogEntityType, so several asset types can be requested in one call; parentId is
		/// passed to Browse as given, including null.
		/// </summary>
		[HttpGet("browse")]
		public async Task<IActionResult> BrowseAsync(CancellationToken token, [Required][FromQuery(Name = "type")][ModelBinder(BinderType = typeof(EnumArrayModelBinder<CatalogEntityType>))]CatalogEntityType[] assetTypes, [FromQuery(Name = "parentId")] Guid? parentId = null) {
			var space = _currentContext.Space;

			var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), CatalogOperations.CatalogItemsList, token);
			if (!authorizationResult.Succeeded)
				return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");

			try {
				var dataCatalogTopLevelItemResult = await _catalogService.Browse(space, parentId, assetTypes, token);

				var response = CatalogDtoBuilder.ToBrowseDto(dataCatalogTopLevelItemResult);
				return Ok(response);

			} catch (Exception ex) {
				return this.BuildErrorResponse("Catalog browse failed", ex);
			}
		}

        /// <summary>
        /// Combines free text, property-equals and property-includes filters into search tokens,
        /// searches within a scope built from the scope enum and optional directoryId, and returns
        /// one page. The limit rule and the limit + 1 fetch match GetListAsync.
        /// </summary>
        [HttpGet("find")]
        public async Task<IActionResult> SearchAsync(CancellationToken token, [FromQuery(Name = "q")] string freeText = null, [FromQuery(Name = "require")] string propertyTextEquals = null, [FromQuery(Name = "includes")] string propertyIncludesText = null, [FromQuery(Name = "scope")] CatalogSearchScope.ScopeId scope = CatalogSearchScope.ScopeId.Everywhere, [FromQuery(Name = "directoryId")] Guid? directoryId = null, [FromQuery(Name = "directories")] bool includeDirectories =false, [FromQuery(Name = "metricValues")] bool includeMetricValues = false, [FromQuery] int offset = 0, [FromQuery] int limit = 100) {
            var space = _currentContext.Space;

            if (limit < 1) 
                return ErrorResponseBuilder.BadArguments(new FieldError("limit", "Limit should be greater than 0", FieldErrorType.BadValue));
            
            var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), 
                CatalogOperations.CatalogItemsList, token);
            if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");
            
			try {
				// BuildSearchTokens runs inside the try, so an exception raised while splitting
				// the filter strings is turned into a "Search for items failed" catalog error
				// rather than escaping.
				var freeText2 = BuildSearchTokens(freeText, propertyIncludesText, propertyTextEquals);
				// If every filter is null, empty or whitespace, no token is produced and the
				// request is refused with 400 without calling the search service; for example q="
				// " alone gives zero tokens here.
				if (!freeText2.Any()) {
					return ErrorResponseBuilder.BadArguments(new FieldError("freeText", "Invalid search request", FieldErrorType.BadValue));
				}

				var searchResult = await _catalogService.SearchItems(space, freeText2, CatalogSearchScope.Build(scope, directoryId), includeDirectories, limit + 1, offset, token);
				if(includeMetricValues) {
					// Search results wrap the catalog entity, so the metric and state services are
					// given the projected s.Entity values, not the result objects themselves.
					await _metricService.FetchMetricValues(searchResult.Entities.Select(s => s.Entity), space, token);
					await _stateService.FetchStateValues(searchResult.Entities.Select(s => s.Entity), space, token);
				}

				var response = CatalogDtoBuilder.ToDto(searchResult.Entities, searchResult.TotalCount, limit);
				return Ok(response);

            } catch (Exception ex) {
                return this.BuildErrorResponse("Search for items failed", ex);
			}
		}

		/// <summary>
		/// Looks an entry up by its catalog path instead of its id; "fetch" switches on both
		/// metadata and the analysis view together, and "commands" adds the entry's commands.
		/// </summary>
		[HttpGet("resolve")]
		public async Task<IActionResult> ResolveAsync(CancellationToken token, [FromQuery(Name = "path")] string path, [FromQuery(Name = "fetch")] bool includeMetadataAndAnalysis, [FromQuery(Name = "commands")] bool includeCommands) {

	        var space = _currentContext.Space;

            var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), CatalogOperations.CatalogItemsList, token);
			if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");

			var options = new CatalogRetrievalOptions {
				IncludeCommands = includeCommands,
				IncludeAnalysisView = includeMetadataAndAnalysis,
				IncludeMetadata = includeMetadataAndAnalysis
			};

			try {
				var dataCatalogItem = await _catalogService.GetItem(space, path, options, token);
				// A null result from GetItem means no entry at that path and becomes 404 with the
				// path in the message; exceptions instead go to BuildErrorResponse.
				if(dataCatalogItem == null)
					return ErrorResponseBuilder.NotFound($"Catalog entry with path `{path}` not found");
				return Ok(CatalogDtoBuilder.ToDto(dataCatalogItem));
			} catch (Exception ex) {
				return this.BuildErrorResponse("Item resolve failed", ex);
			}
		}

		/// <summary>
		/// Streams the file behind a catalog entry. The two optional headers are passed to the file
		/// retriever unchanged, together with the initiator and the entry id.
		/// </summary>
		[HttpGet("staticFile/{catalogEntryId:guid}")]
		public async Task<IActionResult> DownloadStaticFileAsync(Guid catalogEntryId, CancellationToken token, [FromServices] IServerFileRetrieverService fileRetriever, [FromHeader(Name = "TordaNix-Catalog-Path")] string encodedTackingId = null, [FromHeader(Name = "TordaNix-Catalog-ItemType")] string encodedItemType = null) {
			var space = _currentContext.Space;
			var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), CatalogOperations.CatalogItemsList, token);
			if (!authorizationResult.Succeeded)
				return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");

			try {
				var retrieval = await fileRetriever.GetCatalogItemFile(_currentContext.InitiatorContext, space, catalogEntryId, encodedTackingId, encodedItemType, token);
				// RegisterForDispose ties the retrieval object's lifetime to the response, so it
				// is disposed once the response has finished, after the stream returned by File
				// has been written out; disposing it earlier in this method would break the
				// download.
				Response.RegisterForDispose(retrieval);
				// Content-Length is set only when the retriever knows the size; otherwise the
				// length of the response is left open.
				if (retrieval.ContentLength.HasValue) {
					Response.ContentLength = retrieval.ContentLength.Value;
				}
				var stream = await retrieval.GetResultStream(token);
				// A known last-write time is passed as the Last-Modified value, converted from the
				// UTC DateTime to a DateTimeOffset; the entity tag is always null.
				return File(stream, retrieval.ContentType, retrieval.FileName, retrieval.LastWriteTimeUtc != null ? new DateTimeOffset(retrieval.LastWriteTimeUtc.Value) : null, null);
			} catch (ItemNotFoundException nfex) {
				return ErrorResponseBuilder.NotFound(nfex.Message ?? "Item not found");
			} catch (FileNotFoundException fex) {
				return ErrorResponseBuilder.NotFound(fex.Message ?? "File not found");
			} catch (InvalidDataException idex) {
				return this.BuildErrorResponse("File download failed", idex);
			} catch (OperationCanceledException ocex) {
				return this.BuildErrorResponse("File download cancelled", ocex);
			} catch (FileTransferFailedException fileTransferEx) {
				return this.BuildErrorResponse("File download failed", fileTransferEx);
			}
		}
        
		/// <summary>
		/// Returns one entry by id, optionally with commands, metadata and analysis view, related
		/// entities and module information. The "for" query selects how modules are filtered.
		/// </summary>
		[HttpGet("{catalogEntryId:guid}")]
		public async Task<IActionResult> GetEntryAsync(Guid catalogEntryId, [FromQuery(Name = "fetch")] bool includeMetadataAndAnalysis, [FromQuery(Name = "commands")] bool includeCommands, [FromQuery(Name = "modules")] bool includeModuleInfo, [FromQuery(Name = "related")] bool includeRelated, [FromServices] IComputingAgentResolvingService computingAgentResolvingService, [FromServices] IFilePathMapper filePathMapper, [FromQuery(Name = "for")] GetEntryUseCase useCase = GetEntryUseCase.Default, CancellationToken token = default) {
	        var space = _currentContext.Space;
	        
	        var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), CatalogOperations.CatalogItemsList, token);
	        if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");

	        var options = new CatalogRetrievalOptions {
				IncludeCommands = includeCommands,
				IncludeAnalysisView = includeMetadataAndAnalysis,
				IncludeMetadata = includeMetadataAndAnalysis,
			};

			try {
				CatalogEntity catalogEntity;
				CatalogEntity[] relatedEntities;
				
				// Without the related flag, relatedEntities is set to an empty array rather than
				// left null, so CatalogDtoBuilder.ToDto always receives an array.
				if (includeRelated) {
					(catalogEntity, relatedEntities) = await _catalogService.GetItemWithRelated(space, catalogEntryId, options, token);
				}
				else {
					catalogEntity = await _catalogService.GetItem(space, catalogEntryId, options, token);
					relatedEntities = Array.Empty<CatalogEntity>();
				}
				
				MorphProjectModuleInfoCollection modules = null;
				// Module information is fetched only when asked for, when the entry exists and
				// when it has a project file; in every other case modules stays null and the
				// computing agent is not contacted.
				if (includeModuleInfo && catalogEntity != null && catalogEntity.HasProjectFile()) {
					var computingAgent = computingAgentResolvingService.ResolveAgent(space);
					modules = await computingAgent.MorphProjectServices.GetModulesAsync(catalogEntity.GetAbsoluteProjectPath(space, filePathMapper));
					// For the CatalogCommand use case the module list is rebuilt without default
					// modules, keeping the signature verification result and default note. For
					// example, modules [A(default), B, C] become [B, C].
					if (useCase == GetEntryUseCase.CatalogCommand) {
						modules = new MorphProjectModuleInfoCollection(modules.ProjectSignatureVerificationResult, modules.DefaultNote, modules.Modules.Where(m => !m.IsDefault).ToArray());
					}
				}

				// A missing entry is reported as 404 only after the module step, which is skipped
				// for null entities, so the not-found path never touches the computing agent.
				return catalogEntity != null 
					? Ok(CatalogDtoBuilder.ToDto(catalogEntity, relatedEntities, modules))
					: ErrorResponseBuilder.NotFound($"Catalog entry with id {catalogEntryId} not found");
			} catch (Exception exc) {
				return this.BuildErrorResponse("Get entity failed", exc);
			}
		}

		/// <summary>
		/// Creates a directory under the optional parent. Authorization is checked against the
		/// Directory kind, and the acting user name comes from the authenticated identity together
		/// with the X-ClientIdentity header.
		/// </summary>
		[HttpPost("directory")]
		public async Task<IActionResult> CreateDirectoryAsync([FromQuery(Name = "parent")] Guid? parentId, [FromHeader(Name = "X-ClientIdentity")] string clientIdentity, [FromBody] Dto.Catalog.CatalogCreateDirectoryDto directory, CancellationToken token) {
			var space = _currentContext.Space;

			var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new CatalogItemResource(space, CatalogEntityKind.Directory), CatalogItemOperations.CatalogItemCreate, token);
			if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");

			var user = IdentityHelper.GetUserName(User.Identity, clientIdentity);
			try {
				var item = await _catalogService.CreateDirectory(space, directory.Name, parentId, user, _currentContext.InitiatorContext, token);
				return Ok(CatalogDtoBuilder.ToDto(item));
			} catch (Exception ex) {
				return this.BuildErrorResponse("Writing data catalog entry failed", ex);
			}
		}

		/// <summary>
		/// Moves a directory under the parent given by "to". The same Directory-kind update
		/// permission guards both this and RenameDirectoryAsync.
		/// </summary>
		[HttpPut("directory/{directoryId:guid}/move")]
		public async Task<IActionResult> MoveDirectoryAsync(Guid directoryId, [FromQuery(Name = "to")] Guid? parentId, [FromHeader(Name = "X-ClientIdentity")] string clientIdentity, CancellationToken token) {
			var space = _currentContext.Space;

			var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new CatalogItemResource(space, CatalogEntityKind.Directory), CatalogItemOperations.CatalogItemUpdate, token);
			if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");

			var user = IdentityHelper.GetUserName(User.Identity, clientIdentity);
			try {
				var item = await _catalogService.MoveDirectory(space, directoryId, parentId, user, _currentContext.InitiatorContext, true, token);
				return Ok(CatalogDtoBuilder.ToDto(item));
			} catch (Exception ex) {
				return this.BuildErrorResponse("Writing data catalog entry failed", ex);
			}
		}

		[HttpPut("directory/{directoryId:guid}/rename")]
		public async Task<IActionResult> RenameDirectoryAsync(Guid directoryId, [FromQuery(Name = "to")] string newName, [FromHeader(Name = "X-ClientIdentity")] string clientIdentity, CancellationToken token) {
			var space = _currentContext.Space;

			var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new CatalogItemResource(space, CatalogEntityKind.Directory), CatalogItemOperations.CatalogItemUpdate, token);
			if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");

			var user = IdentityHelper.GetUserName(User.Identity, clientIdentity);
			try {
				// The literal true is passed to RenameDirectory as given; its meaning is defined
				// by ISpaceCatalogService, and the argument order differs from MoveDirectory,
				// where the flag comes after the initiator context.
				var item = await _catalogService.RenameDirectory(space, directoryId, newName, true, user, _currentContext.InitiatorContext, token);
				return Ok(CatalogDtoBuilder.ToDto(item));
			} catch (Exception ex) {
				return this.BuildErrorResponse("Writing data catalog entry failed", ex);
			}
		}

		/// <summary>
		/// Renames a catalog item. ifExists chooses what happens when the new name collides, and
		/// defaults to ChangeName.
		/// </summary>
		[HttpPut("item/{itemId:guid}/rename")]
		public async Task<IActionResult> RenameItemAsync(Guid itemId, [FromQuery(Name = "to")] string newName, [FromQuery(Name= "ifExists")] CatalogSetItemOptions.OnCollision ifExists = CatalogSetItemOptions.OnCollision.ChangeName, [FromHeader(Name = "X-ClientIdentity")] string clientIdentity = null, CancellationToken token = default) {
			var space = _currentContext.Space;

			// The item is fetched first, without extra data, only so that authorization can be
			// checked against its own entity kind instead of a fixed one.
			var item = await _catalogService.GetItem(space, itemId, CatalogRetrievalOptions.None, token);
			if (item != null) {
				var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new CatalogItemResource(space, item.GetCatalogEntityKind()), CatalogItemOperations.CatalogItemUpdate, token);
				if (!authorizationResult.Succeeded)
                    return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");
			}

			var user = IdentityHelper.GetUserName(User.Identity, clientIdentity);
			try {
				var update = await _catalogService.RenameItem(space, itemId, newName, ifExists, user, _currentContext.InitiatorContext, token);
				return Ok(CatalogDtoBuilder.ToDto(update));
			} catch (Exception ex) {
				return this.BuildErrorResponse("Writing data catalog entry failed", ex);
			}
		}

		/// <summary>
		/// Deletes one catalog item. The service returns a bool, which is mapped straight to 200 or
		/// 404 with no response body.
		/// </summary>
		[HttpDelete("item/{id:guid}")]
		public async Task<IActionResult> DeleteEntityAsync(Guid id, CancellationToken token) {
			var space = _currentContext.Space;

			// As with renaming, the entity is loaded only to learn its kind for the delete
			// permission check.
			var entity = await _catalogService.GetItem(space, id, CatalogRetrievalOptions.None, token);
			if (entity != null) {
				var resource = new CatalogItemResource(space, entity.GetCatalogEntityKind());
				var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, resource, CatalogItemOperations.CatalogItemsDelete, token);
				if (!authorizationResult.Succeeded)
                    return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");
            }

			try {
				return await _catalogService.DeleteItem(space, id, false, _currentContext.InitiatorContext, token) ? Ok() : NotFound();
			} catch (Exception ex) {
				return this.BuildErrorResponse("Deleting data catalog entry failed", ex);
			}
		}

		/// <summary>
		/// Deletes a directory; unlike DeleteEntityAsync it does not load the entity first, because
		/// the resource kind is always Directory.
		/// </summary>
		[HttpDelete("directory/{id:guid}")]
		public async Task<IActionResult> DeleteDirectoryAsync(Guid id, CancellationToken token) {
			var space = _currentContext.Space;

			var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new CatalogItemResource(space, CatalogEntityKind.Directory), CatalogItemOperations.CatalogItemsDelete, token);
			if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");

			try {
				return await _catalogService.DeleteDirectory(space, id, false, _currentContext.InitiatorContext, token) ? Ok() : NotFound();
			} catch (Exception ex) {
				return this.BuildErrorResponse("Deleting data catalog entry failed", ex);
			}
		}

		/// <summary>
		/// Creates an item from a DTO template under the optional parent. The order is: validate
		/// the DTO, convert it, authorize for the template's kind, then create.
		/// </summary>
		[HttpPost("item")]
		public async Task<IActionResult> CreateItemAsync([FromQuery(Name = "parent")] Guid? parentId, [FromBody] Dto.Catalog.CatalogEntityDto entityTemplate, [FromHeader(Name = "X-ClientIdentity")] string clientIdentity, CancellationToken token) {
			var space = _currentContext.Space;

			// Validation runs before authorization, so a malformed template returns 400 with the
			// validator's field errors even when the caller could not create items.
			var validator = new CatalogItemValidator();
			validator.ValidateCreate(space, entityTemplate);
			if (!validator.IsValid) {
				return ErrorResponseBuilder.BadArguments(validator.Errors);
			}

			var template = CatalogDtoBuilder.FromDto(entityTemplate);
			var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new CatalogItemResource(space, template.GetCatalogEntityKind()), CatalogItemOperations.CatalogItemCreate, token);
			if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");

			var user = IdentityHelper.GetUserName(User.Identity, clientIdentity);
			try {
				var item = await _catalogService.CreateItem(space, template, parentId, user, _currentContext.InitiatorContext, token);
				return Ok(CatalogDtoBuilder.ToDto(item));
			} catch (Exception ex) {
				return this.BuildErrorResponse("Writing data catalog entry failed", ex);
			}
		}

		/// <summary>
		/// Replaces an item with the converted DTO. The authorized kind comes from the incoming
		/// DTO, not from the stored entity.
		/// </summary>
		[HttpPut("item")]
		public async Task<IActionResult> UpdateItemAsync([FromBody] Dto.Catalog.CatalogEntityDto entity, [FromHeader(Name = "X-ClientIdentity")] string clientIdentity, CancellationToken token) {
			var space = _currentContext.Space;
	        var update = CatalogDtoBuilder.FromDto(entity);

			var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new CatalogItemResource(space, update.GetCatalogEntityKind()), CatalogItemOperations.CatalogItemUpdate, token);
			if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");

			var user = IdentityHelper.GetUserName(User.Identity, clientIdentity);
			try {
				// A name collision makes the update fail here, whereas PatchItemAsync and the
				// rename and move endpoints default to ChangeName; validation uses the Default
				// behavior.
				var item = await _catalogService.UpdateItem(space, update, CatalogSetItemOptions.OnCollision.Fail, CatalogSetItemOptions.ValidationBehavior.Default, user, _currentContext.InitiatorContext, token);
				return Ok(CatalogDtoBuilder.ToDto(item));
			} catch (Exception ex) {
				return this.BuildErrorResponse("Writing data catalog entry failed", ex);
			}
		}

		/// <summary>
		/// Applies a JSON Patch to an item. The stored entity, with all metadata, is loaded first,
		/// patched through a patch DTO, and then saved.
		/// </summary>
		[HttpPatch("item/{id:guid}")]
		public async Task<IActionResult> PatchItemAsync(Guid id, [FromBody] JsonPatchDocument<Dto.Catalog.CatalogPatchEntityDto> patchDoc, [FromHeader(Name = "X-ClientIdentity")] string clientIdentity, CancellationToken token) {
			var space = _currentContext.Space;

			var entity = await _catalogService.GetItem(space, id, CatalogRetrievalOptions.ItemWithAllMetadata, token);
			if (entity == null) {
				return ErrorResponseBuilder.NotFound($"Catalog entry with id {id} not found");
			}

			var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new CatalogItemResource(space, entity.GetCatalogEntityKind()), CatalogItemOperations.CatalogItemUpdate, token);
			if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");

			var user = IdentityHelper.GetUserName(User.Identity, clientIdentity);
			try {
				// Two separate patch DTOs are built from the same entity: patch receives the
				// changes, previous keeps the state before them, and both are compared later to
				// choose the validation behavior for the update.
				var patch = CatalogDtoBuilder.ToPatchDto(entity);
				var previous = CatalogDtoBuilder.ToPatchDto(entity);
				// The patch step, model validation and the copy back onto the entity all report
				// problems into the same ModelState. IsValid is checked only after all three, so
				// the 400 response lists errors from every step together.
				patchDoc.ApplyTo(patch, ModelState);
				TryValidateModel(patch);
				CatalogDtoBuilder.ApplyPatchToEntity(patch, entity, ModelState);
				if (!ModelState.IsValid) {
					return ErrorResponseBuilder.BadArguments(ModelState);
				}
				// Collisions are resolved by changing the name, and the validation behavior is
				// derived from the difference between previous and patch rather than fixed.
				var item = await _catalogService.UpdateItem(space, entity, CatalogSetItemOptions.OnCollision.ChangeName, CatalogDtoBuilder.ToEntityPatchValidationBehavior(previous, patch), user, _currentContext.InitiatorContext, token);
				return Ok(CatalogDtoBuilder.ToDto(item));
			} catch (ConstraintException cex) {
				return ErrorResponseBuilder.BadArguments(new FieldError("DisplayName", cex.Message, FieldErrorType.BadValue));
			} catch (Exception ex) {
				return this.BuildErrorResponse("Writing data catalog entry failed", ex);
			}
		}

		/// <summary>
		/// Moves an item into the directory given by "to", with the same collision default and
		/// kind-based authorization as RenameItemAsync.
		/// </summary>
		[HttpPut("item/{itemId:guid}/move")]
		public async Task<IActionResult> MoveItemAsync(Guid itemId, [FromQuery(Name = "to")] Guid? targetDirectoryId, [FromQuery(Name = "ifExists")] CatalogSetItemOptions.OnCollision ifExists = CatalogSetItemOptions.OnCollision.ChangeName, [FromHeader(Name = "X-ClientIdentity")] string clientIdentity = null, CancellationToken token = default) {
			var space = _currentContext.Space;

			var item = await _catalogService.GetItem(space, itemId, CatalogRetrievalOptions.None, token);
			if (item != null) {
				var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new CatalogItemResource(space, item.GetCatalogEntityKind()), CatalogItemOperations.CatalogItemUpdate, token);
				if (!authorizationResult.Succeeded)
                    return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");
			}

			var user = IdentityHelper.GetUserName(User.Identity, clientIdentity);
			try {
				var update = await _catalogService.MoveItem(space, itemId, targetDirectoryId, ifExists, user, _currentContext.InitiatorContext, token);
				return Ok(CatalogDtoBuilder.ToDto(update));
			} catch (Exception ex) {
				return this.BuildErrorResponse("Writing data catalog entry failed", ex);
			}
		}

		/// <summary>
		/// Replaces the command list of an item. The permission checked is update on ComputedAsset,
		/// whatever kind the item actually has.
		/// </summary>
		[HttpPut("item/{itemId:guid}/commands")]
		[ApiErrorHandlingConfiguration(ErrorPreamble = "Setting catalog item commands failed.")]
		public async Task<IActionResult> SetItemCommandsAsync([Required] Guid itemId,
			[FromBody] Dto.Catalog.SetCatalogItemCommandsRequestDto dto, CancellationToken cancellationToken) {
			var space = _currentContext.Space;

			var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new CatalogItemResource(space, CatalogEntityKind.ComputedAsset), CatalogItemOperations.CatalogItemUpdate, cancellationToken);
			if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");

			// TryValidateModel fills ModelState, which is returned as 400; this runs after
			// authorization, unlike CreateItemAsync.
			if (!TryValidateModel(dto)) {
				return ErrorResponseBuilder.BadArguments(ModelState);
			}

			try {
				// A null Commands list is sent to the service as an empty list. The user name here
				// is built from the identity and the remote IP address rather than from the
				// X-ClientIdentity header.
				var updatedEntity = await _catalogService.SetItemCommandsAsync(
					space, itemId, dto.Commands?.Select(CatalogDtoBuilder.FromDto).ToList() ?? new List<CatalogItemCommandEntity>(),
					IdentityHelper.GetUserName(User.Identity, HttpContext.Connection.RemoteIpAddress),
					_currentContext.InitiatorContext, cancellationToken);
				return Ok(CatalogDtoBuilder.ToDto(updatedEntity));
			} catch (ApiNotFoundException) {
				return NotFound($"Catalog item with ID {itemId} not found");
			}
		}

		/// <summary>
		/// Reads the parameters of a project given by a path relative to the space's public folder.
		/// It needs the run-computed permission and does not take a cancellation token.
		/// </summary>
		[HttpPost("project/getParameters")]
		public async Task<IActionResult> GetProjectInfo([FromBody] GetCatalogProjectInfoRequestDto requestDto, 
			[FromServices] IComputingAgentResolvingService computingAgentResolvingService, 
			[FromServices] IFilePathMapper filePathMapper) {

	        var space = _currentContext.Space;

			var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), CatalogOperations.CatalogItemsRunComputed);
			if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");

			var agent = computingAgentResolvingService.ResolveAgent(space);

			try {
				// The relative path is mapped against the space's public folder before being
				// handed to the computing agent. ParameterFilter.IncludeAll asks for every
				// parameter, and any failure is turned into a response by MapException.
				var externalProjectPath = filePathMapper.Map(space.SpaceSettings.PublicFolder, requestDto.ProjectRelativePath);
				var projectDetails = await agent.MorphProjectServices.GetProjectDetailsAsync(externalProjectPath, FSharpOption<string>.None, ParameterFilter.IncludeAll);
				return Ok(DataCatalogItemParametersInfoDtoBuilder.ToDto(projectDetails.AssignableParameters, projectDetails.ProjectSignatureVerificationResult, projectDetails.ResultTable));
			} catch (Exception exc) {
				return DataCatalogItemParametersInfoDtoBuilder.MapException(exc);
			}
		}
		
		/// <summary>
		/// Returns the parameters of a computable entry. The checks run in this order: 404 when
		/// missing, a general error when the entry can't be computed, then the run-computed
		/// permission.
		/// </summary>
		[HttpGet("item/{catalogEntryId:guid}/parameters")]
		public async Task<IActionResult> GetParameters(Guid catalogEntryId, CancellationToken cancellationToken,
			[FromServices] IComputingAgentResolvingService computingAgentResolvingService, [FromServices] IFilePathMapper filePathMapper, bool includeUploadParameters = false) {

	        var space = _currentContext.Space;

	        var catalogEntity = await _catalogService.GetItem(space, catalogEntryId, CatalogRetrievalOptions.None, cancellationToken);
	        if (catalogEntity == null) {
		        return ErrorResponseBuilder.NotFound($"Catalog entry with id {catalogEntryId} not found");
	        }

	        if (!catalogEntity.CanBeComputed()) {
		        return ErrorResponseBuilder.GeneralError("Catalog entity can't be computed");
	        }
	        var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), CatalogOperations.CatalogItemsRunComputed);
			if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");

			if (catalogEntity.HasProjectFile()) {
				// too short circuiting, if the project uses no parameters. (To be consistent with queries logic below)
				if (catalogEntity.ParameterNames?.Length == 0) {
					return Ok(new DataCatalogItemParametersInfoDto());
				}
				try {
					var agent = computingAgentResolvingService.ResolveAgent(space);
					var projectDetails = await agent.MorphProjectServices.GetProjectDetailsAsync(catalogEntity.GetAbsoluteProjectPath(space, filePathMapper), FSharpOption<string>.None, ParameterFilter.NewSpecific(catalogEntity.ParameterNames));
					// Upload parameters are removed unless includeUploadParameters is set; for
					// example, with parameters [Text, Uploads] and the flag false, only [Text] is
					// returned.
					var parameters = includeUploadParameters ? projectDetails.AssignableParameters : projectDetails.AssignableParameters.Where(p => p is not MorphParameterUploads).ToArray();
					return Ok(DataCatalogItemParametersInfoDtoBuilder.ToDto(parameters, projectDetails.ProjectSignatureVerificationResult, projectDetails.ResultTable));
				} catch (Exception exc) {
					return DataCatalogItemParametersInfoDtoBuilder.MapException(exc);
				}
			} 
			else if (catalogEntity.ResultDetail is CatalogDatabaseQueryResult resultDetail) {
				var parameters = MorphParameterConverter.ExtractMorphParameters(resultDetail.AsQuery().Parameters).ToArray();
				return Ok(DataCatalogItemParametersInfoDtoBuilder.ToDto(parameters));
			}
	        else {
	        	return Ok(new DataCatalogItemParametersInfoDto());
	        }
        }
		
		/// <summary>
		/// Unlike GetParameters, authorization comes first, and the service itself locates the
		/// entry; a null result means the entry was not found.
		/// </summary>
		[HttpGet("item/{catalogEntryId:guid}/parametersForCommand")]
		public async Task<IActionResult> GetParametersForCommand(Guid catalogEntryId, CancellationToken cancellationToken) {

	        var space = _currentContext.Space;
	        var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), CatalogOperations.CatalogItemsRunComputed);
			if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");
			var info = await _catalogService.GetItemParametersForCommand(space, catalogEntryId, cancellationToken);
	        if (info == null)
	        {
		        return ErrorResponseBuilder.NotFound($"Catalog entry with id {catalogEntryId} not found");
	        }

	        return Ok(DataCatalogItemParametersInfoDtoBuilder.ToDto(info.Parameters, info.EditorInfo, info.ResultTable));
        }

        /// <summary>
        /// Evaluates an asset with the parameters from the request body. There is no try/catch or
        /// explicit authorization call in this method; the service receives the initiator context.
        /// </summary>
        [HttpPost("item/{catalogAssetId:guid}/evaluate")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Evaluating asset failed.")]
        public async Task<IActionResult> EvaluateAssetAsync(Guid catalogAssetId, CancellationToken cancellationToken,
	        [FromBody] Dto.Catalog.CatalogEvaluateItemRequestDto requestDto) {

	        var space = _currentContext.Space;
	        var parameters = CatalogDtoBuilder.FromEvaluateAssetParametersDto(requestDto.Parameters);
	        var evaluatedEntity = await _catalogService.EvaluateAsset(space, catalogAssetId, parameters, _currentContext.InitiatorContext, cancellationToken);
	        return Ok(CatalogDtoBuilder.ToEvaluateItemResponseDto(evaluatedEntity));
        }

		/// <summary>
		/// Accepts exactly one streamed file and stores it as an input dataset, returning a ticket
		/// and an estimated size. Model binding of form values is disabled and the request size
		/// limit is removed, so the body is read only by FileStreamingHelper.
		/// </summary>
		[HttpPost("input-dataset")]
		[DisableFormValueModelBinding]
		[DisableRequestSizeLimit]
		public async Task<IActionResult> UploadInputDataset(CancellationToken token) {
			var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(_currentContext.Space), FilesOperations.FileUpload, token);
			if (!authorizationResult.Succeeded)
				return Challenge(_currentContext, "Uploading input dataset to this space is forbidden");


			// These locals are written from inside the streaming callback and read after
			// StreamFiles returns; uploaded guards against a second file and tells whether any
			// file arrived at all.
			string  ticket = null;
			long? estimatedSize = null;
			bool uploaded = false;

			await FileStreamingHelper.StreamFiles(Request, async (inputStream, _, fileSize, _, _, _) => {
				// A second file section makes the callback throw, so only the first file is turned
				// into a ticket.
				if (uploaded)
					throw new InvalidOperationException("Multiple files are not allowed");
				var ticketInfo = await _inputDatasetTicketService.CreateFromUploadAsync(_currentContext.Space, inputStream, fileSize, token).ConfigureAwait(false);
				ticket = ticketInfo.Ticket;
				estimatedSize = ticketInfo.EstimatedSize;
				uploaded = true;
			}, token);

			// When the request held no file section, the callback never ran and uploaded is still
			// false, so 400 is returned instead of a null ticket.
			if (!uploaded) {
				return BadRequest("No file was uploaded");
			}

			return Ok(new Morph.Server.Dto.Catalog.CatalogInputDatasetTicketDto {
				Ticket = ticket,
				EstimatedSize = estimatedSize
			});
		}


		/// <summary>
		/// Creates an input-dataset ticket from a file that already exists in the space. It
		/// requires the file-download permission on the space.
		/// </summary>
		[HttpPost("input-dataset/from-space-file")]
		public async Task<IActionResult> CreateInputDatasetFromSpaceFile([FromBody] Morph.Server.Dto.Catalog.CatalogInputDatasetFromSpaceFileRequestDto request, CancellationToken token) {
			var space = _currentContext.Space;
			var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), FilesOperations.FileDownload, token);
			if (!authorizationResult.Succeeded)
				return Challenge(_currentContext, "Downloading from this space is forbidden");

			// The null-conditional access also covers a missing body; nameof(request.Path) is
			// resolved at compile time, so it is safe even when request is null.
			if (string.IsNullOrWhiteSpace(request?.Path)) {
				return ErrorResponseBuilder.BadArguments(new FieldError(nameof(request.Path), "Space file path is required", FieldErrorType.Required));
			}

			try {
				var ticketInfo = await _inputDatasetTicketService.CreateFromSpaceFileAsync(space, request.Path, token).ConfigureAwait(false);
				return Ok(new Morph.Server.Dto.Catalog.CatalogInputDatasetTicketDto {
					Ticket = ticketInfo.Ticket,
					EstimatedSize = ticketInfo.EstimatedSize
				});
			} catch (FileNotFoundException) {
				return ErrorResponseBuilder.NotFound("Specified file not found");
			} catch (UnauthorizedAccessException) {
				return ErrorResponseBuilder.Forbidden("Access to this file is denied.");
			}
		}


	/// <summary>
	/// Links another asset to an entry. Authorization uses the source entry's kind, and the user
	/// name comes from the identity and the remote IP address.
	/// </summary>
	[HttpPost("item/{catalogEntityId:guid}/related-asset")]
	[ApiErrorHandlingConfiguration(ErrorPreamble = "Adding related asset failed.")]
	public async Task<IActionResult> AddRelatedAssetAsync(Guid catalogEntityId,
		[FromBody] Morph.Server.Dto.Catalog.AddOrRemoveCatalogRelatedAssetRequestDto requestDto,
		CancellationToken cancellationToken) {

        var space = _currentContext.Space;

		var catalogEntity = await _catalogService.GetItem(space, catalogEntityId, CatalogRetrievalOptions.None, cancellationToken);
		if (catalogEntity != null) {
			var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new CatalogItemResource(space, catalogEntity.GetCatalogEntityKind()), CatalogItemOperations.CatalogItemUpdate, cancellationToken);
			if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");
		}

		try {
			var updatedEntity = await _catalogService.AddRelatedAssetAsync(space, catalogEntityId, requestDto.RelatedAssetId, IdentityHelper.GetUserName(User.Identity, HttpContext.Connection.RemoteIpAddress), _currentContext.InitiatorContext, cancellationToken);
			return Ok(CatalogDtoBuilder.ToRelatedEntityDto(updatedEntity));
		} catch (Exception ex) {
			return this.BuildErrorResponse("Add related asset failed", ex);
		}
	}

	/// <summary>
	/// Removes a related-asset link; the request body is read even on DELETE, and the service
	/// result is returned as the response body without conversion.
	/// </summary>
	[HttpDelete("item/{catalogEntityId:guid}/related-asset")]
	[ApiErrorHandlingConfiguration(ErrorPreamble = "Removing related asset failed.")]
	public async Task<IActionResult> RemoveRelatedAssetAsync(Guid catalogEntityId,
		[FromBody]Morph.Server.Dto.Catalog.AddOrRemoveCatalogRelatedAssetRequestDto requestDto,
		CancellationToken cancellationToken) {

        var space = _currentContext.Space;

		var catalogEntity = await _catalogService.GetItem(space, catalogEntityId, CatalogRetrievalOptions.None, cancellationToken);
		if (catalogEntity != null) {
			var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new CatalogItemResource(space, catalogEntity.GetCatalogEntityKind()), CatalogItemOperations.CatalogItemUpdate, cancellationToken);
			if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");
		}

		try {
			var removed = await _catalogService.RemoveRelatedAssetAsync(space, catalogEntityId, requestDto.RelatedAssetId, IdentityHelper.GetUserName(User.Identity, HttpContext.Connection.RemoteIpAddress), _currentContext.InitiatorContext, cancellationToken);
			return Ok(removed);
		} catch (Exception ex) {
			return this.BuildErrorResponse("Remove related asset failed", ex);
		}
	}

	// Special Data Catalog states require special handling
	protected override IActionResult AuthorizationChallengeResponse(ICurrentContext currentContext, AuthorizationResult authorizationResult, string defaultForbiddenMessage)
	{
		// While the catalog feature is enabled, the normal base handling is used; when it is off,
		// every authorization failure becomes the same forbidden message, whatever the reason in
		// authorizationResult.
		if (currentContext.Space.SpaceFeatures.DataCatalog.IsEnabled)
		{
			return base.AuthorizationChallengeResponse(currentContext, authorizationResult, defaultForbiddenMessage);
		}
		return ErrorResponseBuilder.Forbidden("Catalog is disabled.");
	}

	/// <summary>
	/// Builds a catalog error response from a preamble and an exception. A null exception yields
	/// the preamble with UnspecifiedError.
	/// </summary>
	internal IActionResult BuildErrorResponse(string preamble, Exception error) {
		if (error == null)
			return ErrorResponseBuilder.DataCatalogError(preamble, DataCatalogErrorCode.UnspecifiedError);
		// Joins the preamble and the exception message with ". ", for example "Get list failed"
		// and "Id is invalid" give "Get list failed. Id is invalid"; an empty preamble leaves the
		// message alone.
		var message = string.IsNullOrEmpty(preamble) ? error.Message : $"{preamble}. {error.Message}";
		// The first matching arm wins, and type patterns also match subclasses, so
		// ArgumentNullException falls under ValidationError; any type not listed becomes
		// UnspecifiedError.
		return error switch {
			ConstraintException => ErrorResponseBuilder.DataCatalogError(message, DataCatalogErrorCode.ConstraintError),
			ArgumentException => ErrorResponseBuilder.DataCatalogError(message, DataCatalogErrorCode.ValidationError),
			InvalidOperationException => ErrorResponseBuilder.DataCatalogError(message, DataCatalogErrorCode.ValidationError),
			DataDrivers.RestApi.Exceptions.NotFoundApiException => ErrorResponseBuilder.DataCatalogError(message, DataCatalogErrorCode.NotFoundError),
			_ => ErrorResponseBuilder.DataCatalogError(message, DataCatalogErrorCode.UnspecifiedError),
		};
	}

		/// <summary>
		/// Turns the three search strings into tokens in a fixed order: one free-text token for the
		/// whole search string, then property-includes tokens, then property-equals tokens. Null,
		/// empty or whitespace input adds none, so the list can be empty.
		/// </summary>
		private List<CatalogSearchToken> BuildSearchTokens(string searchString, string propertyIncludesText, string propertyTextEquals) {
			var tokens = new List<CatalogSearchToken>();
			void MaybeAddtokens(CatalogSearchTokenKind kind, string text) {
				if (string.IsNullOrWhiteSpace(text))
					return;
				// Each key-value pair that StringUtil.ToKeyValuePairs returns for the text and '~'
				// becomes one token, with the key as Context and the value as Needle.
				tokens.AddRange(StringUtil.ToKeyValuePairs(text, '~').Select(pair => new CatalogSearchToken { TokenKind = kind, Context = pair.Key, Needle = pair.Value}));
			}

			if (!string.IsNullOrWhiteSpace(searchString)) {
				tokens.Add(new CatalogSearchToken {TokenKind = CatalogSearchTokenKind.Freetext, Needle = searchString});
			}
			MaybeAddtokens(CatalogSearchTokenKind.PropertyIncludes, propertyIncludesText);
			MaybeAddtokens(CatalogSearchTokenKind.PropertyEquals, propertyTextEquals);
			return tokens;
		}

		/// <summary>
		/// Selects the module filtering in GetEntryAsync: Default keeps all modules, while
		/// CatalogCommand drops the default ones.
		/// </summary>
		public enum GetEntryUseCase { Default, CatalogCommand }
	}
}
