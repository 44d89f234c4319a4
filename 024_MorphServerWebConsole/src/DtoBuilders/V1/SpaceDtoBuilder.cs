/*
 * Converts space DTOs from the web console into save requests for general settings and access
 * configuration, and builds the full SpaceDto view of a space. BuildDto draws on the space itself,
 * the email sending settings resolver and the aggregated feature-state service. It hands
 * notification suppression and both feature sections to their own builders. In both save requests
 * the space name comes from the server-side space, not from the DTO.
 */
using System.Linq;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

public static class SpaceDtoBuilder
{
	public static SpaceSaveGeneralRequest DtoToSaveRequest(IServerSpace serverSpace, SpaceSaveGeneralRequestDto requestDto, IHandleEncoder handleEncoder)
	{
		if (serverSpace == null)
		{
			throw new global::System.ArgumentNullException("serverSpace");
		}
		if (requestDto == null)
		{
			throw new global::System.ArgumentNullException("requestDto");
		}
		if (handleEncoder == null)
		{
			throw new global::System.ArgumentNullException("handleEncoder");
		}
		string name = serverSpace.Name;
		// The public and uploads folders go through different PathUtilityHelper normalization
		// methods.
		string publicFolder = PathUtilityHelper.NormalizePathBackslash(requestDto.PublicFolder, false);
		string uploadsFolder = PathUtilityHelper.NormalizePartialOrFullyQualifiedPath(requestDto.UploadsFolder);
		// Recipients are trimmed before Distinct, so " ops" and "ops" collapse into one entry,
		// while Distinct is case-sensitive and keeps "Ops" separate; a null list becomes an empty
		// array.
		string[] emailRecipients = requestDto.EmailRecipients?.Select((string x) => x.Trim()).Distinct().ToArray() ?? new string[0];
		var suppressionMode = NotificationsSuppressionModeDtoSerializer.ToModel(requestDto.NotificationsSuppression);
		return new SpaceSaveGeneralRequest(name, publicFolder, uploadsFolder, emailRecipients, suppressionMode, requestDto.DisableProgramsExecution, requestDto.AllowUnsignedProjects);
	}

	public static SpaceSaveAccessConfigRequest DtoToSaveRequest(IServerSpace serverSpace, SpaceSaveUserAccessConfigRequestDto requestDto, IHandleEncoder handleEncoder)
	{
		if (requestDto == null)
		{
			throw new global::System.ArgumentNullException("requestDto");
		}
		if (handleEncoder == null)
		{
			throw new global::System.ArgumentNullException("handleEncoder");
		}
		// The password is passed on as received, while the DTO from BuildDto reports only whether
		// one is set.
		return new SpaceSaveAccessConfigRequest
		{
			SpaceName = serverSpace.Name,
			AllowAnonymousAccess = requestDto.AllowAnonymousAccess,
			PwdProtectedPassword = requestDto.PwdProtectedPassword,
			AllowPwdProtectedAccess = requestDto.AllowPwdProtectedAccess
		};
	}

	public static SpaceDto BuildDto(IServerSpace space, IHandleEncoder handleEncoder, IEmailSendingSettingsResolver sendingSettingsResolver, IAggregatedSpaceFeatureStateService aggregatedSpaceFeatureStateService)
	{
		if (space == null)
		{
			throw new global::System.ArgumentNullException("space");
		}
		if (sendingSettingsResolver == null)
		{
			throw new global::System.ArgumentNullException("sendingSettingsResolver");
		}
		if (aggregatedSpaceFeatureStateService == null)
		{
			throw new global::System.ArgumentNullException("aggregatedSpaceFeatureStateService");
		}
		// Feature state is computed for this space first and then converted by
		// SpaceFeaturesStateDtoBuilder below.
		BusinessLogic.Services.AggregatedSpaceFeaturesState featuresState = aggregatedSpaceFeatureStateService.GetForSpace(space);
		return new SpaceDto
		{
			SpaceName = space.Name,
			Description = space.Description.DefaultValue(string.Empty),
			PublicFolder = space.SpaceSettings.PublicFolder,
			UploadsFolder = space.SpaceSettings.UploadsFolder,
			RepositoryFile = space.SpaceSettings.RepositoryFile,
			DisableProgramsExecution = space.SpaceSecurity.DisableProgramsExecution,
			RunAsAccountStringToken = space.SpaceSecurity.RunAsAccountRef.ToStringToken(),
			EmailRecipients = space.EmailRecipients,
			IsEmailNotificationsEnabled = sendingSettingsResolver.IsMailConfigured,
			AllowUnsignedProjects = space.SpaceSecurity.AllowUnsignedProjects,
			NotificationsSuppression = NotificationsSuppressionModeDtoSerializer.ToDto(space.NotificationsSuppression),
			FeaturesConfiguration = Morph.Server.WebConsole.DtoBuilders.V1.SpaceFeatures.SpaceFeaturesConfigurationDtoBuilder.ToDto(space.SpaceFeatures),
			FeaturesState = Morph.Server.WebConsole.DtoBuilders.V1.SpaceFeatures.SpaceFeaturesStateDtoBuilder.ToDto(featuresState),
			UserAccessConfiguration = ToUserAccessConfigurationDto(space.SpaceAccessConfig),
			RepositorySharing = space.CrossLinks.ByRepositoryPath
		};
	}

	/// <summary>
	/// Exposes only whether a password is set, never the password itself.
	/// </summary>
	private static SpaceUserAccessConfigDto ToUserAccessConfigurationDto(ServerSpaceAccessConfig serverSpaceAccessConfig)
	{
		if (serverSpaceAccessConfig == null)
		{
			throw new global::System.ArgumentNullException("serverSpaceAccessConfig");
		}
		return new SpaceUserAccessConfigDto
		{
			AllowPwdProtectedAccess = serverSpaceAccessConfig.AllowPwdProtectedAccess,
			AllowAnonymousAccess = serverSpaceAccessConfig.AllowAnonymousAccess,
			IsPwdProtectedPasswordSet = serverSpaceAccessConfig.IsPwdProtectedPasswordSet
		};
	}
}
