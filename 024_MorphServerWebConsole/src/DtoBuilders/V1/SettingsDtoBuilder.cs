/*
 * Converts server settings between the web console's DTO shapes and the business-logic model.
 * ToSaveRequest turns an incoming update DTO into a save request, and ToDto renders the current
 * settings for display. Both hand the outgoing SSL part to OutgoingSslSettingsDtoBuilder, and only
 * the save path also receives the current settings.
 */
using Morph.FSContracts;
using Morph.Server.Dto.V1.Settings;
using Morph.Server.WebConsole.Services;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Interfaces;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

public static class SettingsDtoBuilder
{
	public static SaveServerSettingsRequest ToSaveRequest(ServerSettingsUpdateRequestDto dto, IHandleEncoder handleEncoder, IServerSettings currentServerSettings)
	{
		if (dto == null)
		{
			throw new global::System.ArgumentNullException("dto");
		}
		return new SaveServerSettingsRequest
		{
			LogsFolder = dto.LogsFolder,
			ServerHost = dto.ServerHost,
			ServerPort = dto.ServerPort,
			IsSpacesListingEnabled = dto.SpacesListing == global::Morph.Server.Dto.Types.SwitchState.Enabled,
			OutgoingSslSettings = OutgoingSslSettingsDtoBuilder.ToModel(dto.OutgoingSslSettings, currentServerSettings)
		};
	}

	public static ServerSettingsDto ToDto(IServerSettings settings, string systemFolder)
	{
		return new ServerSettingsDto
		{
			LicenseKeyFile = settings.LicenseKeyFile,
			LogsFolder = settings.LogsFolder,
			SystemFolder = systemFolder,
			ServerHost = settings.ServerNameSetting.ServerHost.Match((string x) => x, () => ""),
			ServerPort = settings.ServerNameSetting.ServerPort.Match((int x) => (int?)x, () => null),
			SpacesListing = (settings.IsSpacesListingEnabled ? global::Morph.Server.Dto.Types.SwitchState.Enabled : global::Morph.Server.Dto.Types.SwitchState.Disabled),
			OutgoingSslSettings = OutgoingSslSettingsDtoBuilder.ToDto(settings.OutgoingSsl)
		};
	}
}
