/*
 * Lists the connectors that can serve a web-response-changed polling trigger in the current space.
 * The single action authorizes the initiator for TasksList on the space and returns a challenge if
 * refused. Otherwise it asks the space's composed task feature for connectors applicable to the
 * notification source type mapped from WebResponseChangedPoller.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.WebConsole.DtoBuilders.V1.Triggers;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// The route segment is webResponseChanged, while the trigger type used below is
    /// WebResponseChangedPoller; clients call the route form.
    /// </summary>
    [Route("api/v1/space/{spaceid}/trigger-types/webResponseChanged")]
    [TrackRecentSection(TrackedFeature.Tasks)]
    [ServiceFilter(typeof(ForbidLegacyClientsAccessAttribute))]
    public class TriggerTypesWebResponseChangedPollerApiController : FeatureBaseApiController
    {
        private readonly ICurrentContext _currentContext;
        private readonly IAuthorizationService _authorizationService;
        private readonly ISpaceTasksService _spaceTasksService;

        public TriggerTypesWebResponseChangedPollerApiController(
            ICurrentContext currentContext,
            IAuthorizationService authorizationService,
            ISpaceTasksService spaceTasksService)
        {
            _currentContext = currentContext;
            _authorizationService = authorizationService;
            _spaceTasksService = spaceTasksService;
        }

        [HttpGet("connectors")]
        [AllowNoLicenceAccess]
        [ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
        public async Task<IActionResult> GetConnectors([FromServices] TriggerTypeMapper triggerTypeMapper, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            var result = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new SpaceResource(space),
                TasksOperations.TasksList,
                cancellationToken
            );
            if (!result.Succeeded)
            {
                return Challenge(_currentContext, "Task reading is forbidden.");
            }

            var taskFeature = _spaceTasksService.GetComposedServerTaskFeature(space);

            // This enum value alone selects which connectors count as applicable, so changing it
            // would return connectors for a different trigger type.
            var notificationSourceType = triggerTypeMapper.ToNotificationSourceType(TriggerTypeDto.WebResponseChangedPoller);
            var connectors = await taskFeature.TriggersRuntimeService.GetApplicableConnectors(notificationSourceType).ConfigureAwait(false);

            // The list is returned as the runtime service gives it, and an empty list still
            // produces 200.
            var connectorsDto = TriggerDataConnectorsDtoMapper.ToDto(connectors);
            return Ok(connectorsDto);
        }
    }
}
