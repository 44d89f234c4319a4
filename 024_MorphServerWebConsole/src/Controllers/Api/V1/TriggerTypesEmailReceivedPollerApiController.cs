/*
 * Backs the setup of an email-received polling trigger: one action lists the connectors applicable
 * to email polling in the current space, and the other lists the mail folders reachable through
 * one of those connectors. Both actions authorize the initiator for TasksList on the space and
 * then obtain the space's composed task feature. They ask its triggers runtime service for
 * connectors matching the notification source type that TriggerTypeMapper derives from
 * EmailReceivedPoller. Because the folder action searches the same filtered list, a client has to
 * pick a name from the connectors list before asking for folders.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Engine.Email;
using Morph.Engine.Email.Interfaces;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.WebConsole.DtoBuilders.V1.Triggers;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/space/{spaceid}/trigger-types/emailReceivedPoller")]
    [TrackRecentSection(TrackedFeature.Tasks)]
    [ServiceFilter(typeof(ForbidLegacyClientsAccessAttribute))]
    public class TriggerTypesEmailReceivedPollerApiController : FeatureBaseApiController
    {
        private readonly ICurrentContext _currentContext;
        private readonly IAuthorizationService _authorizationService;
        private readonly ISpaceTasksService _spaceTasksService;
        /// <summary>
        /// Fetches folder names from a mailbox for a given connector choice; only GetFolders uses
        /// it.
        /// </summary>
        private readonly IEmailFolderNamesService _emailFolderNamesService;

        public TriggerTypesEmailReceivedPollerApiController(
            ICurrentContext currentContext,
            IAuthorizationService authorizationService,
            ISpaceTasksService spaceTasksService,
            IEmailFolderNamesService emailFolderNamesService)
        {
            _currentContext = currentContext;
            _authorizationService = authorizationService;
            _spaceTasksService = spaceTasksService;
            _emailFolderNamesService = emailFolderNamesService;
        }

        // Loads the list of email folders.
        [HttpGet("folders")]
        [AllowNoLicenceAccess]
        [ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
        public async Task<IActionResult> GetFolders([FromServices] TriggerTypeMapper triggerTypeMapper, [Required][FromQuery(Name = "connectorName")] string connectorName, CancellationToken cancellationToken)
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

            // The DTO trigger type is translated into the notification source type the runtime
            // uses to decide which connectors apply.
            var notificationSourceType = triggerTypeMapper.ToNotificationSourceType(TriggerTypeDto.EmailReceivedPoller);

            // Matching uses exact string equality on Name, so casing must agree; if several
            // applicable connectors share that name, the first in the returned order is used.
            var connector = (await taskFeature.TriggersRuntimeService.GetApplicableConnectors(notificationSourceType).ConfigureAwait(false)).FirstOrDefault(x => x.Name == connectorName);
            if (connector == null)
                return ErrorResponseBuilder.NotFound($"Connector '{connectorName}' was not found or is not applicable.");

            // The connector is turned into its default choice before the mailbox is queried; the
            // returned task is awaited on the next line.
            var responseSource = _emailFolderNamesService.GetAllFolderNames(cancellationToken, connector.ToDefaultChoice());
            var folders = await responseSource;

            // Each folder name becomes one MailFolderDto carrying only that name; no folders gives
            // an empty Values array.
            var foldersResponse = new MailFoldersDto
            {
                Values = folders.Select(folderName =>
                    new MailFolderDto
                    {
                        Name = folderName
                    }).ToArray()
            };
            return Ok(foldersResponse);
        }

        // Loads the list of connectors available for email notification source type.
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

            var notificationSourceType = triggerTypeMapper.ToNotificationSourceType(TriggerTypeDto.EmailReceivedPoller);
            // Same lookup as in GetFolders, except that the whole applicable list is mapped
            // instead of a single entry being picked.
            var connectors = await taskFeature.TriggersRuntimeService.GetApplicableConnectors(notificationSourceType).ConfigureAwait(false);

            var connectorsDto = TriggerDataConnectorsDtoMapper.ToDto(connectors);
            return Ok(connectorsDto);
        }
    }
}
