/*
 * Maps webhook gateway endpoint models into WebHookEndpointDetailsDto objects. Each public ToDto
 * overload creates a new details DTO and passes it to FillProperties, which copies identity,
 * masked secret, metrics and authentication, then branches on the endpoint's webhook type. The
 * create and change-secret overloads set the plain Secret afterwards. Trigger webhooks fetch their
 * trigger info asynchronously through the mapping service. Regular webhooks map their push action,
 * and any bound task is checked against the space and task services so missing or disabled targets
 * show up as error strings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Morph.Server.WebConsole.DtoBuilders.V1.Triggers;
using Morph.Server.Dto.V1.Admin.WebHookGateway;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.FSContracts;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public class GatewayEndpointDtoMapper
    {
        /// <summary>
        /// The space and task services are used only when resolving a bound task; the mapping
        /// service and trigger mapper are used only on the trigger webhook path.
        /// </summary>
        private readonly ISpacesService _spacesService;
        private readonly ISpaceTasksService _spaceTasksService;
        private readonly ITriggerWebhookMappingService _triggerWebhookMappingService;
        private readonly ITriggerDtoMapper _triggerDtoMapper;


        public GatewayEndpointDtoMapper(
            ISpacesService spacesService,
            ISpaceTasksService spaceTasksService,
            ITriggerWebhookMappingService triggerWebhookMappingService,
            ITriggerDtoMapper triggerDtoMapper)
        {
            _spacesService = spacesService;
            _spaceTasksService = spaceTasksService;
            _triggerWebhookMappingService = triggerWebhookMappingService;
            _triggerDtoMapper = triggerDtoMapper;
        }

        /// <summary>
        /// The create response carries the plain secret, which is copied after FillProperties so
        /// the DTO holds it next to the masked form.
        /// </summary>
        public async Task<WebHookEndpointDetailsDto> ToDto(CreateEndpointResponse model) {
            if (model is null) throw new System.ArgumentNullException(nameof(model));
            var dto = new WebHookEndpointDetailsDto();
            await FillProperties(dto, model.Endpoint);
            dto.Secret = model.Secret;
            return dto;
        }

        /// <summary>
        /// Same steps as the create overload; here the response carries the new plain secret after
        /// a secret change.
        /// </summary>
        public async Task<WebHookEndpointDetailsDto> ToDto(ChangeEndpointSecretResponse model) {
            if (model is null) throw new System.ArgumentNullException(nameof(model));
            var dto = new WebHookEndpointDetailsDto();
            await FillProperties(dto, model.Endpoint);
            dto.Secret = model.Secret;
            return dto;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null dto or endpoint, and ArgumentOutOfRangeException
        /// for a webhook type that is neither trigger nor regular.
        /// </summary>
        private async Task FillProperties(
            WebHookEndpointDetailsDto dto,
            WebHookEndpoint endpoint) {
            if (dto is null) throw new System.ArgumentNullException(nameof(dto));
            if (endpoint is null) throw new System.ArgumentNullException(nameof(endpoint));

            dto.Id = endpoint.Id;
            dto.Name = endpoint.Name;
            dto.Url = endpoint.Url;
            dto.MaskedSecret = endpoint.MaskedSecret;
            dto.TenantId = endpoint.TenantId;
            dto.SecretUpdatedOn = endpoint.SecretUpdatedOn;
            dto.Queue = endpoint.Metrics.Queue;
            dto.InProgress = endpoint.Metrics.InProgressCount;
            dto.QuotaUsage = endpoint.Metrics.QuotaUsage;
            dto.LastPushed = endpoint.Metrics.LastPushed.AsNullable();
            dto.LastPulled = endpoint.Metrics.LastPulled.AsNullable();
            dto.EndpointAuthentication = ToDto(endpoint.Authentication);
            // The cases are guard clauses tested in order, so a type that reported both flags
            // would take the trigger branch.
            switch (endpoint.WebHookType)
            {
                case var _ when endpoint.WebHookType.IsTriggerWebhook:
                    // Trigger should read OnPushReceivedAction аs Nothing 
                    var info = await _triggerWebhookMappingService.GetTriggerInfoForWebhook(endpoint.Id);
                    dto.TriggerInfo =
                        Gateway.TriggerWebhookInfoDtoMapper.ToDto(info, _triggerDtoMapper);
                    // The stored push action is not read for trigger webhooks, and Nothing carries
                    // no bound task, so the space and task services are not called on this path.
                    dto.ReactiveEndpointConfiguration = ToDto(OnPushReceivedAction.Nothing);
                    dto.WebhookType = WebHookEndpointTypeDto.Trigger;
                    break;
                
                case var _ when endpoint.WebHookType.IsRegularWebhook:
                    dto.ReactiveEndpointConfiguration = ToDto(endpoint.OnPushReceivedAction);
                    // TriggerInfo is set to null explicitly, so a regular endpoint's DTO carries
                    // no trigger data.
                    dto.TriggerInfo = null;
                    dto.WebhookType = WebHookEndpointTypeDto.Regular;
                    break;

                default:
                    throw new System.ArgumentOutOfRangeException(
                        nameof(endpoint.WebHookType),
                        endpoint.WebHookType,
                        null);
            }
        }

        /// <summary>
        /// Nothing yields only the enum value. TriggerTask and DisabledBoundTask both resolve their
        /// bound task through ToDto(BoundTask) and differ only in the enum value. Any other case
        /// throws NotSupportedException.
        /// </summary>
        private ReactiveEndpointConfigurationDto ToDto(
            OnPushReceivedAction endpointOnPushReceivedAction) {
            return endpointOnPushReceivedAction switch
            {
                { IsNothing: true } => new ReactiveEndpointConfigurationDto
                {
                    OnPushReceivedAction = OnPushReceivedActionEnum.Nothing,
                },
                OnPushReceivedAction.TriggerTask withBoundTask => new ReactiveEndpointConfigurationDto
                {
                    OnPushReceivedAction = OnPushReceivedActionEnum.TrigerTask,
                    BoundTask = ToDto(withBoundTask.boundTask),
                },
                OnPushReceivedAction.DisabledBoundTask disabledBoundTask => new ReactiveEndpointConfigurationDto
                {
                    OnPushReceivedAction = OnPushReceivedActionEnum.DisabledBoundTask,
                    BoundTask = ToDto(disabledBoundTask.boundTask),
                },
                _ => throw new System.NotSupportedException("Not supported OnPushReceivedAction")
            };
        }

        /// <summary>
        /// Reports lookup failures as strings instead of throwing. A missing space adds "Space not
        /// found" and skips the task lookup. A missing task adds "Task not found". A disabled task
        /// keeps its note but adds "Task disabled". Example: the space and task both exist and
        /// IsDisabled is true, which gives SpaceErrors empty, TaskErrors ["Task disabled"] and
        /// TaskNote set to the task's note.
        /// </summary>
        private BoundTaskDto ToDto(BoundTask boundTask) {
            // A null binding maps to a null BoundTask rather than to an empty DTO with errors.
            if (boundTask == null) return null;

            var spaceErrors = new List<string>();
            var taskErrors = new List<string>();
            // Starts as an empty string, so TaskNote is empty rather than null when the space or
            // task cannot be found.
            string? taskNotes = string.Empty;

            _spacesService
                .TryGetSpace(boundTask.SpaceName)
                .MatchUnit(
                    onSome: s =>
                    {
                        _spaceTasksService
                            .GetSpaceTaskOption(s, boundTask.TaskId)
                            .MatchUnit(
                                onSome: t =>
                                {
                                    taskNotes = t.Note;
                                    if (t.IsDisabled)
                                    {
                                        taskErrors.Add("Task disabled");
                                    }
                                },
                                onNone: () => {
                                    taskErrors.Add("Task not found");
                                });
                    },
                    onNone: () => { spaceErrors.Add("Space not found"); });

            // SpaceName, TaskId and TaskName come from the stored binding, not from the looked-up
            // task, so they are filled even when both lookups fail.
            return new BoundTaskDto
            {
                SpaceName = boundTask.SpaceName,
                TaskId = boundTask.TaskId,
                TaskName = boundTask.TaskName,
                TaskNote = taskNotes,
                SpaceErrors = spaceErrors.ToArray(),
                TaskErrors = taskErrors.ToArray()
            };
        }
        
        /// <summary>
        /// Unlike the bound task mapper, a null input throws here. None sets only the type. The
        /// header and URL parameter modes both copy their name and value into the shared
        /// ElementName and ElementValue fields.
        /// </summary>
        private static EndpointAuthenticationDto ToDto(EndpointAuthentication authentication) {
            if (authentication is null) throw new System.ArgumentNullException(nameof(authentication));
            return authentication switch
            {
                { IsNone: true } => new EndpointAuthenticationDto{AuthenticationType = EndpointAuthenticationTypeDto.None},
                EndpointAuthentication.ByHeader x => new EndpointAuthenticationDto
                {
                    AuthenticationType = EndpointAuthenticationTypeDto.ByHeader,
                    ElementName = x.headerName,
                    ElementValue = x.headerValue
                },
                EndpointAuthentication.ByUrlParameter x2 => new EndpointAuthenticationDto
                {
                    AuthenticationType = EndpointAuthenticationTypeDto.ByUrlParameter,
                    ElementName = x2.parameterName,
                    ElementValue = x2.parameterValue
                },
                _ => throw new System.NotSupportedException("Not supported EndpointAuthentication")
            };
        }

        /// <summary>
        /// Builds and fills the fuller details DTO but returns it as WebHookEndpointItemDto, and no
        /// Secret is set on this path. A null endpoint throws from FillProperties.
        /// </summary>
        public async Task<WebHookEndpointItemDto> ToDto(
            WebHookEndpoint webHookEndpoint) {
            
            var dto = new WebHookEndpointDetailsDto();
            await FillProperties(dto, webHookEndpoint);
            return dto;
        }
    }
}
