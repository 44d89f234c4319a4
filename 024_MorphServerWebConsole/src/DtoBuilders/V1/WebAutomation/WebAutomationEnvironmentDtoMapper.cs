/*
 * Builds the web-automation environment DTO from a feature state, an environment model and the
 * caller's evaluated permissions. ToDto copies the gateway flag, converts the state through
 * SpaceFeatureStateDtoBuilder and the permissions through Map. It attaches a web space link from
 * ToWebSpaceLinkDto only when the environment holds a web space entity. Each permission maps to
 * the DTO member with the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.Server.Dto.V1.WebAutomation.Environment;
using Morph.Server.FSLogic.Authorization.DiscoveryEvaluator;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.WebHooks;
using Morph.Server.WebConsole.DtoBuilders.V1.SpaceFeatures;
using Morph.FSContracts;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;

public static class WebAutomationEnvironmentDtoMapper
{
    /// <summary>
    /// featureState is not checked here. It goes straight to SpaceFeatureStateDtoBuilder.ToDto, so
    /// null handling for it is up to that method.
    /// </summary>
    public static WebAutomationEnvironmentDto ToDto(
        FSLogic.Models.SpaceFeatureState<IWebAutomationFeature> featureState,
        WebAutomationEnvironment webAutomationEnvironment,
        IEnumerable<WebAutomationEvaluatedPermission> automationEvaluatedPermissions)
    {
        if (webAutomationEnvironment is null)
            throw new ArgumentNullException(nameof(webAutomationEnvironment));

        if (automationEvaluatedPermissions is null)
            throw new ArgumentNullException(nameof(automationEvaluatedPermissions));
        
        var featureStateDto = SpaceFeatureStateDtoBuilder.ToDto(featureState);
        
        // Permissions receives a deferred Select with no ToArray. The mapping runs only when the
        // sequence is enumerated, for example during serialization, and runs again on each
        // enumeration. An unsupported permission therefore throws at that later point, not inside
        // ToDto.
        var dto = new WebAutomationEnvironmentDto
        {
            Gateway = new WebAutomationGatewayDto
            {
                IsGatewayConfigured = webAutomationEnvironment.IsGatewayConfigured
            },
            State = featureStateDto,
            Permissions = Map(automationEvaluatedPermissions)
        };
        
        // .Value is read only after the IsSome check. Without an entity, WebSpaceLink stays at its
        // default.
        if (OptionExt.IsSome(webAutomationEnvironment.WebSpaceEntity))
        {
            dto.WebSpaceLink = ToWebSpaceLinkDto(webAutomationEnvironment.WebSpaceEntity.Value, webAutomationEnvironment);
        }

        return dto;
    }
    
    /// <summary>
    /// The local function Map shadows the outer method's name. Inside this method, Map refers to
    /// the per-item translator.
    /// </summary>
    private static IEnumerable<WebAutomationPermissionDto> Map(IEnumerable<WebAutomationEvaluatedPermission> automationEvaluatedPermissions)
    {
        WebAutomationPermissionDto Map(WebAutomationEvaluatedPermission permission)
        {
            switch (permission)
            {
                case WebAutomationEvaluatedPermission.AllowViewSpaceDynamicModels:
                    return WebAutomationPermissionDto.AllowViewSpaceDynamicModels;
                
                case WebAutomationEvaluatedPermission.AllowViewTask:
                    return WebAutomationPermissionDto.AllowViewTask;
                
                case WebAutomationEvaluatedPermission.AllowViewPublicTask:
                    return WebAutomationPermissionDto.AllowViewPublicTask;
                
                case WebAutomationEvaluatedPermission.AllowEditTask:
                    return WebAutomationPermissionDto.AllowEditTask;
                
                case WebAutomationEvaluatedPermission.AllowEditPublicTask:
                    return WebAutomationPermissionDto.AllowEditPublicTask;
                
                case WebAutomationEvaluatedPermission.AllowViewCtl:
                    return WebAutomationPermissionDto.AllowViewCtl;
                
                case WebAutomationEvaluatedPermission.AllowViewPublicTaskPage:
                    return WebAutomationPermissionDto.AllowViewPublicTaskPage;
                
                case WebAutomationEvaluatedPermission.ManageExternalUsers:
                    return WebAutomationPermissionDto.ManageExternalUsers;
                
                case WebAutomationEvaluatedPermission.WebTasksView:
                    return WebAutomationPermissionDto.WebTasksView;
                
                case WebAutomationEvaluatedPermission.WebTaskAdd:
                    return WebAutomationPermissionDto.WebTaskAdd;
                
                case WebAutomationEvaluatedPermission.WebTaskEdit:
                    return WebAutomationPermissionDto.WebTaskEdit;
                
                case WebAutomationEvaluatedPermission.WebTaskDelete:
                    return WebAutomationPermissionDto.WebTaskDelete;
                
                case WebAutomationEvaluatedPermission.WebTasksSync:
                    return WebAutomationPermissionDto.WebTasksSync;
                
                case WebAutomationEvaluatedPermission.OrphanWebTaskRemove:
                    return WebAutomationPermissionDto.OrphanWebTaskRemove;
                
                // A permission without a case throws NotSupportedException while the sequence is
                // being enumerated.
                default:
                    throw new NotSupportedException();
            }
        }
        
        return automationEvaluatedPermissions.Select(Map);
    }

    /// <summary>
    /// Only value is null-checked. webAutomationEnvironment is read for PublicUrl and must be
    /// non-null.
    /// </summary>
    public static WebSpaceLinkDto ToWebSpaceLinkDto(
        WebSpaceEntity value, WebAutomationEnvironment webAutomationEnvironment)
    {
        if (value is null)
            throw new ArgumentNullException(nameof(value));

        // ExternalId comes from the gateway sync details, while WebSpaceId is the local id
        // converted with AsString. PublicUrl is flattened from the environment's option into a
        // plain string.
        return new WebSpaceLinkDto
        {
            Name = value.WebSpaceConfiguration.Name,
            Slug = value.WebSpaceConfiguration.Slug,
            ExternalId = value.SyncDetails.GatewayWebSpaceId,
            WebSpaceId = value.WebSpaceId.AsString(),
            PublicUrl = OptionExt.NoneAsEmptyString(webAutomationEnvironment.PublicUrl)
        };
    }
}
