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

/// <summary>
/// Builds the web automation environment view: gateway status, feature state, evaluated permissions
/// and, when present, the web space link.
/// </summary>
public static partial class WebAutomationEnvironmentDtoMapper
{
    /// <summary>
    /// A missing public URL is returned as an empty string, not null.
    /// </summary>
    public static WebSpaceLinkDto ToWebSpaceLinkDto(
        WebSpaceEntity value, WebAutomationEnvironment webAutomationEnvironment)
    {
        if (value is null)
            throw new ArgumentNullException(nameof(value));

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
