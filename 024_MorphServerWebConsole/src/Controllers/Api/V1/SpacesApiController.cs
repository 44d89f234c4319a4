/*
 * Serves the admin-only REST API under api/v1/spaces for listing, reading, creating, updating and
 * deleting spaces, and for managing their locations, general settings, access configuration, task
 * reload and feature status. Actions marked with RequireSpaceContextAttribute take the target
 * space from ICurrentContext.Space instead of looking it up themselves. Most write actions follow
 * the same path: validate the input, turn the DTO into a save request through a builder, pass it
 * to ISpacesManager, then build the response with SpaceDtoBuilder from the handle encoder, email
 * settings resolver and feature state service. Input errors are collected either in ModelState or
 * as FieldError lists from SpaceEditValidator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.DtoBuilders.V1.SpaceFeatures;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using Morph.Server.WebConsole.Validators.VLatest;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// Every action needs the AdminAccess policy; the actions that also carry AllowNoLicenceAccess
    /// stay reachable when no licence is present.
    /// </summary>
    [AuthorizeAccessRoles(Policy = "AdminAccess")]
    [Route("api/v1/spaces")]
    public class SpacesApiController : BaseApiController
    {
        /// <summary>
        /// Carries out every persisted create, update and drop in this controller, and is also
        /// passed to the validators.
        /// </summary>
        private readonly ISpacesManager _spacesManager;
        /// <summary>
        /// Passed into the DTO builders in both directions, for building response DTOs and for
        /// converting incoming requests.
        /// </summary>
        private readonly IHandleEncoder _handleEncoder;
        private readonly IComputingAgentResolvingService _computingAgentResolvingService;
        private readonly IRunAsAccountsManager _runAsAccountsManager;
        private readonly ILocationsResolvingService _locationsResolvingService;
        private readonly IEmailSendingSettingsResolver _emailSendingSettingsResolver;
        private readonly IUserSessionService _userSessionService;
        private readonly IAggregatedSpaceFeatureStateService _aggregatedSpaceFeatureStateService;
        /// <summary>
        /// Used to queue events and to log exceptions; ReloadSpace is also handed an instance of
        /// the same generic type through FromServices.
        /// </summary>
        private readonly IEventBusPipe<SpacesApiController> _eventBusPipe;

        /// <summary>
        /// Only stores the dependencies; the NotNull annotations are hints and are not checked
        /// here.
        /// </summary>
        public SpacesApiController(
            [NotNull] ISpacesManager spacesManager,
            [NotNull] IHandleEncoder handleEncoder,
            [NotNull] IComputingAgentResolvingService computingAgentResolvingService,
            [NotNull] IRunAsAccountsManager runAsAccountsManager,
            [NotNull] ILocationsResolvingService locationsResolvingService,
            [NotNull] IEmailSendingSettingsResolver emailSendingSettingsResolver,
            [NotNull] IUserSessionService userSessionService,
            [NotNull] IAggregatedSpaceFeatureStateService aggregatedSpaceFeatureStateService,
            [NotNull] IEventBusPipe<SpacesApiController> eventBusPipe)
        {
            _spacesManager = spacesManager;
            _handleEncoder = handleEncoder;
            _computingAgentResolvingService = computingAgentResolvingService;
            _runAsAccountsManager = runAsAccountsManager;
            _locationsResolvingService = locationsResolvingService;
            _emailSendingSettingsResolver = emailSendingSettingsResolver;
            _userSessionService = userSessionService;
            _aggregatedSpaceFeatureStateService = aggregatedSpaceFeatureStateService;
            _eventBusPipe = eventBusPipe;
        }

        [HttpGet]
        [AllowNoLicenceAccess]
        public IActionResult Index(
            [NotNull][FromServices] ISpacesDashboardService spacesDashboardService)
        {
            // The dashboard comes straight from the injected service and is only reshaped into a
            // DTO.
            var dto = SpacesDashboardDtoBuilder.ToDto(spacesDashboardService.GetDashboard());

            return Ok(dto);
        }

        [HttpGet("{spaceid}")]
        [AllowNoLicenceAccess]
        [ServiceFilter(typeof(RequireSpaceContextAttribute))]
        public IActionResult GetSpace(
            [NotNull][FromServices] ICurrentContext currentContext)
        {
            // Built from the space already held in the request context, with no further lookup.
            var dto = SpaceDtoBuilder.BuildDto(currentContext.Space, _handleEncoder, _emailSendingSettingsResolver, _aggregatedSpaceFeatureStateService);

            return Ok(dto);
        }

        /// <summary>
        /// The patch is applied to a DTO built from the space's current state, so any field the
        /// patch does not touch keeps its stored value.
        /// </summary>
        [HttpPatch("{spaceid}")]
        [ServiceFilter(typeof(RequireSpaceContextAttribute))]
        public async Task<IActionResult> PatchSpace(
            [NotNull][FromServices] ICurrentContext currentContext,
            [NotNull][FromBody] JsonPatchDocument<SpaceUpdateRequestDto> patch)
        {
            var dto = SpaceUpdateRequestDtoBuilder.AsUpdateRequestDto(currentContext.Space);
            // Passing ModelState makes patch failures such as an unknown path get recorded as
            // model errors, so the IsValid check below reports them together with validation
            // failures.
            patch.ApplyTo<SpaceUpdateRequestDto>(dto, ModelState);

            // Needed because model binding validated only the patch document; the patched DTO has
            // not been validated until this call.
            TryValidateModel(dto);
            if (!ModelState.IsValid)
            {
                return ErrorResponseBuilder.BadArguments(ModelState);
            }

            var request = SpaceUpdateRequestDtoBuilder.DtoToSaveRequest(
                                        currentContext.Space,
                                        dto,
                                        _runAsAccountsManager);

            // The response below is built from the space returned by the update.
            var updatedSpace = await _spacesManager.UpdateSpaceAsync(request);

            var saveResponse = SpaceDtoBuilder.BuildDto(updatedSpace, _handleEncoder, _emailSendingSettingsResolver, _aggregatedSpaceFeatureStateService);
            return Ok(saveResponse);
        }
        
        /// <summary>
        /// Full replacement of the updatable settings; validation here relies only on model binding
        /// having filled ModelState for the bound DTO.
        /// </summary>
        [HttpPut("{spaceid}")]
        [ServiceFilter(typeof(RequireSpaceContextAttribute))]
        public async Task<IActionResult> PutSpace(
            [NotNull][FromServices] ICurrentContext currentContext,
            [NotNull][FromBody] SpaceUpdateRequestDto dto)
        {
            if (!ModelState.IsValid)
            {
                return ErrorResponseBuilder.BadArguments(ModelState);
            }

            var request = SpaceUpdateRequestDtoBuilder.DtoToSaveRequest(
                currentContext.Space,
                dto,
                _runAsAccountsManager);

            await _spacesManager.UpdateSpaceAsync(request);

            var saveResponse = SpaceDtoBuilder.BuildDto(currentContext.Space, _handleEncoder, _emailSendingSettingsResolver, _aggregatedSpaceFeatureStateService);
            return Ok(saveResponse);
        }

        [HttpDelete("{spaceid}")]
        [ServiceFilter(typeof(RequireSpaceContextAttribute))]
        public async Task<IActionResult> DeleteSpace(
            [NotNull][FromServices] ICurrentContext currentContext)
        {
            // Spaces flagged as not deletable are rejected with an exception before anything is
            // dropped.
            if (!currentContext.Space.CanBeDeleted)
            {
                throw new ApiBadRequestException($"Space '{currentContext.Space.Name}' couldn't be deleted");
            }

            await _spacesManager.DropSpaceAsync(currentContext.Space);

            // A successful drop answers 204 with no body.
            return NoContent();
        }

        /// <summary>
        /// Creates a space from the request and answers 201 with a Location header that points at
        /// the new space.
        /// </summary>
        [HttpPost("create")]
        [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
        public async Task<IActionResult> Post(
            [NotNull][FromBody] SpaceCreateRequestDto requestDto,
            [NotNull][FromServices] ICurrentInitiatorContext currentInitiatorContext)
        {
            var errors = new List<FieldError>();
            // Created with a null file system because this path uses the synchronous Validate
            // overload that checks the DTO against the spaces manager.
            var validator = new SpaceEditValidator(null);

            if (!validator.Validate(requestDto, _spacesManager, errors))
            {
                return ErrorResponseBuilder.BadArguments(errors);
            }

            // The name is trimmed, so "  Sales " is stored as "Sales".
            var newSpaceRequest = new SpaceCreateRequest()
                                  {
                                      SpaceName = requestDto.SpaceName.Trim()
                                  };

            // A new space starts with the public and uploads folders of the default space;
            // trailing whitespace is removed, and a null folder stays null because of the ?.
            // operator.
            var defaultSpace = _spacesManager.GetDefaultSpace();
            newSpaceRequest.PublicFolder = defaultSpace.SpaceSettings.PublicFolder?.TrimEnd();
            newSpaceRequest.UploadsFolder = defaultSpace.SpaceSettings.UploadsFolder?.TrimEnd();

            // The token is parsed and matched against all configured run-as accounts; if none
            // matches, the request fails before any space is created.
            var accountId = RunAsAccountRef.FromStringToken(requestDto.RunAsAccountStringToken);
            var account = _runAsAccountsManager.GetAll().FirstOrDefault(x => x.RunAsAccountRef == accountId);
            if (account == null)
            {
                return ErrorResponseBuilder.GeneralError("Specified worker not found");
            }
            newSpaceRequest.RunAsAccountRef = account.RunAsAccountRef;

            // A null, empty or whitespace-only read password means the repository gets no
            // encryption.
            var repositoryEncryptionConfig = !string.IsNullOrWhiteSpace(requestDto.RepositoryReadPassword)
                ? RepositoryEncryptionConfig.NewPassphrase(requestDto.RepositoryReadPassword)
                : RepositoryEncryptionConfig.None;
            // Empty builds the repository from the space named "default". New creates a repository
            // protected by the write password, where a null write password becomes an empty
            // string. Any other value throws NotSupportedException.
            switch (requestDto.RepositorySourceType)
            {
                case SpaceCreationRepositorySourceTypeDto.Empty:
                    newSpaceRequest.SpaceRepositoryFileSource = new SpaceRepositoryFileSource.FromSpace("default", repositoryEncryptionConfig);
                    break;
                case SpaceCreationRepositorySourceTypeDto.New:
                    newSpaceRequest.SpaceRepositoryFileSource = new SpaceRepositoryFileSource.New(requestDto.RepositoryWritePassword ?? string.Empty, repositoryEncryptionConfig);
                    break;
                default:
                    throw new NotSupportedException($"Repository source type '{requestDto.RepositorySourceType}' is not supported");
            }
            
            var space = await _spacesManager.AddSpaceAsync(newSpaceRequest, currentInitiatorContext.InitiatorContext);

            var spaceDto = SpaceDtoBuilder.BuildDto(space, _handleEncoder, _emailSendingSettingsResolver, _aggregatedSpaceFeatureStateService);
            // The Location path uses the normalized name, escaped: if NameNormalized were "my
            // space", the path would be /api/v1/spaces/my%20space.
            var locationUrl = UrlBuilderHelper.BuildAbsoluteUri(Request, "/api/v1/spaces/" + Uri.EscapeDataString(space.NameNormalized));
            return Created(locationUrl, spaceDto);
        }

        /// <summary>
        /// Reloads the space's tasks from its repository and reports any load errors as one general
        /// error.
        /// </summary>
        [HttpPost("{spaceid}/reload")]
        [ServiceFilter(typeof(RequireSpaceContextAttribute))]
        public IActionResult ReloadSpace(
            [NotNull][FromServices] ICurrentContext currentContext,
            [NotNull][FromServices] IEventBusPipe<SpacesApiController> eventBusPipe,
            [NotNull][FromServices] ISpaceTasksService spaceTasksService)
        {
            var errors = spaceTasksService.GetTaskRepository(currentContext.Space).ReloadTasks();
            // The event is queued before the error check, so listeners are told about the reload
            // even when some tasks failed to load.
            eventBusPipe.EnqueueEvent(new SpaceTasksReloadedEvent(currentContext.Space.Name));

            if (errors.Any())
            {
                foreach (var error in errors)
                {
                    // Each error is logged separately through the constructor-injected pipe, and
                    // the client gets only a summary message.
                    _eventBusPipe.LogException(error, "Space task reload error");
                }

                return ErrorResponseBuilder.GeneralError("Errors occured during reload. See server log for details.");
            }

            // 204 is returned only when the reload produced no errors.
            return NoContent();
        }

        [HttpGet("{spaceid}/locations")]
        [ServiceFilter(typeof(RequireSpaceContextAttribute))]
        public async Task<IActionResult> GetLocation(
            [NotNull][FromServices] ICurrentContext currentContext,
            CancellationToken cancellationToken)
        {
            // Locations come from the resolving service scoped to this space, and the request's
            // cancellation token is passed through.
            var locations = await _locationsResolvingService
                                  .ForSpace(currentContext.Space)
                                  .GetSpaceLocationItemsAsync(cancellationToken)
                                  .ConfigureAwait(false);
            
            return Ok(SpaceLocationDtoBuilder.ToDto(locations));
        }

        /// <summary>
        /// Replaces the space's locations with the resolvable items whose ids appear in the
        /// request; handles that match no item are ignored, and an empty handle list saves no
        /// locations.
        /// </summary>
        [HttpPut("{spaceid}/locations")]
        [ServiceFilter(typeof(RequireSpaceContextAttribute))]
        public async Task<IActionResult> PutLocation(
            [NotNull][FromBody] SpaceSaveLocationsRequestDto requestDto,
            [NotNull][FromServices] ICurrentContext currentContext,
            CancellationToken cancellationToken)
        {
            var space = currentContext.Space;
            // Fetching the resolvable items first limits the save to locations the service knows
            // about, so arbitrary handles cannot be stored.
            IEnumerable<ManageableLocationItem> selectedLocationItems = await _locationsResolvingService
                                              .ForSpace(space)
                                              .GetSpaceLocationItemsAsync(cancellationToken)
                                              .ConfigureAwait(false);
            // The filter is deferred and only runs when ToList is called inside the save request.
            selectedLocationItems = selectedLocationItems
                                    .Where(x => requestDto.LocationHandles.Contains(x.Id));

            await _spacesManager.UpdateSpaceAsync(new SpaceSaveLocationsRequest()
                                                  {
                                                      SpaceName = space.Name,
                                                      Locations = selectedLocationItems
                                                                  .Select(x => x.Location.LocationBase)
                                                                  .ToList()
                                                  });

            // Return details
            var dto = SpaceDtoBuilder.BuildDto(space, _handleEncoder, _emailSendingSettingsResolver, _aggregatedSpaceFeatureStateService);
            // The response is built from the space taken from context before the update, not from
            // a value returned by the manager.
            return Ok(dto);
        }
        
        /// <summary>
        /// Saves the general settings after async validation against the file system of the space's
        /// computing agent.
        /// </summary>
        [HttpPut("{spaceid}/general")]
        [ServiceFilter(typeof(RequireSpaceContextAttribute))]
        public async Task<IActionResult> PutGeneral(
            [NotNull][FromBody] SpaceSaveGeneralRequestDto request,
            [NotNull][FromServices] ICurrentContext currentContext)
        {
            // Resolve space
            var space = currentContext.Space;

            // The agent is resolved per space, so validation uses the file system that this
            // space's agent sees.
            var computingAgent = _computingAgentResolvingService.ResolveAgent(space);
            var errors = new List<FieldError>();

            var validator = new SpaceEditValidator(computingAgent.FileSystem);

            // Validation errors are gathered into the list and returned as bad arguments, with
            // nothing saved.
            if (!await validator.ValidateAsync(request, _spacesManager, errors))
            {
                return ErrorResponseBuilder.BadArguments(errors);
            }

            // Convert
            var saveRequest = SpaceDtoBuilder.DtoToSaveRequest(space, request, _handleEncoder);
            // Update details
            space = await _spacesManager.UpdateSpaceAsync(saveRequest);
            
            // Return details
            var dto = SpaceDtoBuilder.BuildDto(space, _handleEncoder, _emailSendingSettingsResolver, _aggregatedSpaceFeatureStateService);
            // The response reflects the space returned by the update.
            return Ok(dto);
        }

        /// <summary>
        /// Saves user access settings; this path uses the synchronous Validate overload, which
        /// checks the request against the space itself rather than the spaces manager.
        /// </summary>
        [HttpPut("{spaceid}/access-configuration")]
        [ServiceFilter(typeof(RequireSpaceContextAttribute))]
        public async Task<IActionResult> PutSecurity(
            [NotNull][FromBody] SpaceSaveUserAccessConfigRequestDto request,
            [NotNull][FromServices] ICurrentContext currentContext)
        {
            // Resolve space
            var space = currentContext.Space;
            
            var computingAgent = _computingAgentResolvingService.ResolveAgent(space);

            var errors = new List<FieldError>();
            var validator = new SpaceEditValidator(computingAgent.FileSystem);

            if (!validator.Validate(request, space, errors))
            {
                return ErrorResponseBuilder.BadArguments(errors);
            }

            var saveRequest = SpaceDtoBuilder.DtoToSaveRequest(space, request, _handleEncoder);
            // The returned space replaces the local one so the response shows the saved access
            // configuration.
            space = await _spacesManager.UpdateSpaceAsync(saveRequest);

            var dto = SpaceDtoBuilder.BuildDto(space, _handleEncoder, _emailSendingSettingsResolver, _aggregatedSpaceFeatureStateService);
            return Ok(dto);
        }
        
        /// <summary>
        /// Queues a restart of one feature and answers 204 at once, so success means only that the
        /// request was queued, not that the restart finished.
        /// </summary>
        [HttpPost("{spaceid}/features/restart/{featureType}")]
        [ServiceFilter(typeof(RequireSpaceContextAttribute))]
        [AllowNoLicenceAccess]
        public IActionResult RestartFeature(
            SpaceFeatureTypeDto featureType,
            [NotNull][FromServices] ICurrentContext currentContext
            )
        {
            // Converts the route value into the model's feature type before it is placed in the
            // event.
            var featureTypeModel = SpaceFeatureDtoBuilder.ToModel(featureType);

            // The event carries the initiator, the space name, the space's current feature
            // configuration and the feature to restart.
            var evt = new SpaceFeatureRestartRequestedEvent(currentContext.InitiatorContext, currentContext.Space.Name,
                currentContext.Space.SpaceFeatures, featureTypeModel);

            _eventBusPipe.EnqueueEvent(evt);
            
            return NoContent();
        }

        /// <summary>
        /// Reports the enabled state of the stateless features, and for web pages also any
        /// configuration errors, found by running the web pages validator again on the stored
        /// settings.
        /// </summary>
        [HttpGet("{spaceid}/features/stateless-status")]
        [ServiceFilter(typeof(RequireSpaceContextAttribute))]
        [AllowNoLicenceAccess]
        public async Task<IActionResult> StatelessFeaturesStatus([NotNull][FromServices] ICurrentContext currentContext)
        {
            var space = currentContext.Space;
            // The agent's file system is given to the validator so the web pages settings are
            // checked against this space's agent.
            var computingAgent = _computingAgentResolvingService.ResolveAgent(space);
            
            var webPagesErrors = new List<FieldError>();
            var webPagesFeatureValidator = new WebPagesFeatureValidator(computingAgent.FileSystem);
            
            // The stored web pages settings are wrapped in the same DTO type the validator expects
            // for user input.
            var webPagesConfigDto = new WebPagesFeatureConfigurationDto()
            {
                Enabled = space.SpaceFeatures.WebPages.IsEnabled,
                RootFolder = space.SpaceFeatures.WebPages.RootFolder.DefaultValue(string.Empty)
            };
            // The validator's boolean result is not used; any problems are read from the collected
            // error list instead.
            await webPagesFeatureValidator.ValidateAsync(webPagesConfigDto, _spacesManager, webPagesErrors);
            
            // Files reports only whether it is enabled, while WebPages also includes HasErrors and
            // an error object built from the collected errors.
            var status = new SpaceStatelessFeaturesStatusDto()
            {
                Files = new SpaceStatelessFeatureStatusDto()
                {
                    Enabled = space.SpaceFeatures.WebFiles.IsEnabled
                },
                WebPages = new SpaceStatelessFeatureStatusDto()
                {
                    Enabled = space.SpaceFeatures.WebPages.IsEnabled,
                    HasErrors = webPagesErrors.Any(),
                    Error = ErrorResponseBuilder.BuildErrorObject(webPagesErrors)
                }
            };
            
            return Ok(status);
        }
    }
}
