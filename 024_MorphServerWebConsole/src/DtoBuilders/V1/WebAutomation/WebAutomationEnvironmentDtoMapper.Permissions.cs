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

public static partial class WebAutomationEnvironmentDtoMapper
{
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
        
        var dto = new WebAutomationEnvironmentDto
        {
            Gateway = new WebAutomationGatewayDto
            {
                IsGatewayConfigured = webAutomationEnvironment.IsGatewayConfigured
            },
            State = featureStateDto,
            Permissions = Map(automationEvaluatedPermissions)
        };
        
        // WebSpaceLink is left unset when no web space entity exists, so clients must handle its
        // absence.
        if (OptionExt.IsSome(webAutomationEnvironment.WebSpaceEntity))
        {
            dto.WebSpaceLink = ToWebSpaceLinkDto(webAutomationEnvironment.WebSpaceEntity.Value, webAutomationEnvironment);
        }

        return dto;
    }
    
    /// <summary>
    /// The result is lazy; the inner Map runs, and may throw for an unknown permission, only when
    /// the sequence is enumerated, for example during serialization.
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
                
                default:
                    throw new NotSupportedException();
            }
        }
        
        return automationEvaluatedPermissions.Select(Map);
    }
}
