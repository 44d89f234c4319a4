/*
 * Maps webhook gateway admin data between API DTOs and model types. The ToDto methods turn the
 * quota and configuration models into DTOs, converting F# options into nullable values or empty
 * strings. The ToRequest overloads check their inputs for null and then build the model requests
 * that create an endpoint, rename it, bind a task to it or change its authentication. Each method
 * is an independent static mapping with no shared state.
 */
using System;
using Morph.Server.Dto.V1.Admin.WebHookGateway;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.FSContracts;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class GatewayAdminDtoBuilder
    {
        public static TenantQuotaDto ToDto(TenantQuota tenantQuota)
        {
            if (tenantQuota is null) throw new ArgumentNullException(nameof(tenantQuota));
            
            // Usage percent and the daily maximum are optional and become null when absent, while
            // the processed count is always copied as is.
            return new TenantQuotaDto
            {
                UsagePercent = OptionExt.AsNullable(tenantQuota.UsagePercent),
                ProcessedPerLast24h = tenantQuota.ProcessedPerLast24h,
                MaxProcessedPerLast24h = OptionExt.AsNullable(tenantQuota.MaxProcessedPerLast24h)
            };
        }

        public static WebHookGatewayConfigurationDto ToDto(WebHookGatewayConfiguration configuration)
        {
            if (configuration is null) throw new ArgumentNullException(nameof(configuration));

            // An absent option becomes an empty string rather than null, so these string fields
            // are never null when they come from this mapping.
            return new WebHookGatewayConfigurationDto
            {
                GatewayUrl = OptionExt.Match(configuration.GatewayUri, x => x.ToString(), () => string.Empty),
                TenantId = OptionExt.Match(configuration.TenantId, x => x, () => string.Empty),
                ChosenKeyPairId = OptionExt.Match(configuration.PublicKeyHash, x => x, () => string.Empty),
                ChosenPublicKeyPairHash = OptionExt.Match(configuration.PublicKeyHash, x => x, () => string.Empty)
            };
        }

        public static CreateEndpointRequest ToRequest(WebHookEndpointCreateRequestDto requestDto)
        {
            if (requestDto == null) throw new ArgumentNullException(nameof(requestDto));
            
            return new CreateEndpointRequest(requestDto.Name);
        }

        public static RenameEndpointRequest ToRequest(string webhookId, WebHookEndpointRenameRequestDto requestDto)
        {
            if (webhookId == null) throw new ArgumentNullException(nameof(webhookId));
            if (requestDto == null) throw new ArgumentNullException(nameof(requestDto));
            
            return new RenameEndpointRequest(webhookId, requestDto.Name);
        }

        public static ChangeEndpointTaskBoundRequest ToRequest(string webhookId,
            WebHookEndpointBindTaskRequestDto requestDto)
        {
            if (webhookId == null) throw new ArgumentNullException(nameof(webhookId));
            if (requestDto == null) throw new ArgumentNullException(nameof(requestDto));

            // The action starts as Nothing and keeps that value unless both SpaceName and TaskId
            // are non-empty and the enum holds one of the four handled values; for example, a
            // space name with an empty TaskId still yields Nothing.
            var onPushReceivedAction = OnPushReceivedAction.Nothing;
            if (!string.IsNullOrEmpty(requestDto.SpaceName) && !string.IsNullOrEmpty(requestDto.TaskId))
            {
                // TaskIdGuid is only reached after TaskId has been checked for non-empty, and both
                // branches of the switch below share this one BoundTask.
                var boundTask = new BoundTask(requestDto.SpaceName, requestDto.TaskIdGuid(), "<NONE>");
                switch (requestDto.OnPushReceivedAction)
                {
                    // Both TrigerTask and NewTriggerTask map to the same trigger action, and enum
                    // values without a case leave the action as Nothing.
                    case OnPushReceivedActionEnum.TrigerTask:
                    case OnPushReceivedActionEnum.NewTriggerTask:
                        onPushReceivedAction = OnPushReceivedAction.NewTriggerTask(boundTask);
                        break;
                    // Both disabled variants map to the same disabled binding, which keeps the
                    // task attached but inactive in the model.
                    case OnPushReceivedActionEnum.DisabledBoundTask:
                    case OnPushReceivedActionEnum.NewDisabledBoundTask:
                        onPushReceivedAction = OnPushReceivedAction.NewDisabledBoundTask(boundTask);
                        break;
                }
            }
            
            return new ChangeEndpointTaskBoundRequest(webhookId, onPushReceivedAction);
        }

        public static ChangeAuthenticationRequest ToRequest(string webhookId,
            WebHookEndpointChangeAuthenticationRequestDto requestDto)
        {
            if (webhookId == null) throw new ArgumentNullException(nameof(webhookId));
            if (requestDto == null) throw new ArgumentNullException(nameof(requestDto));
            
            return new ChangeAuthenticationRequest(webhookId, ToModel(requestDto));
        }

        /// <summary>
        /// With None, ElementName and ElementValue are ignored, while the header and URL-parameter
        /// modes pass both through unchanged. An enum value outside these three throws
        /// NotSupportedException, which then surfaces from ToRequest.
        /// </summary>
        private static EndpointAuthentication ToModel(WebHookEndpointChangeAuthenticationRequestDto requestDto)
        {
            switch (requestDto.AuthenticationType)
            {
                case EndpointAuthenticationTypeDto.None:
                    return EndpointAuthentication.None;
                case EndpointAuthenticationTypeDto.ByHeader:
                    return EndpointAuthentication.NewByHeader(requestDto.ElementName, requestDto.ElementValue);
                case EndpointAuthenticationTypeDto.ByUrlParameter:
                    return EndpointAuthentication.NewByUrlParameter(requestDto.ElementName, requestDto.ElementValue);
                default:
                    throw new NotSupportedException("Not supported AuthenticationType");
            }
        }
    }
}
