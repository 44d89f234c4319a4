/*
 * Maps SFTP server state, settings, host-key metadata and enabled spaces into web console DTOs,
 * and maps a save request back into SftpServerSettings. The page-data ToDto builds one response by
 * composing the other ToDto overloads, which the compiler picks by argument type. Each overload
 * that takes a reference argument throws ArgumentNullException on null, except the space overload.
 */
using System.Linq;
using Morph.Server.BusinessLogic.Model.SftpServer;
using Morph.Server.Dto.V1.Admin.SftpServer;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

public static class SftpServerSettingsDtoBuilder
{
    public static SftpServerStateDto ToDto(SftpServerState state)
    {
        if (state == null)
        {
            throw new global::System.ArgumentNullException("state");
        }
        return new SftpServerStateDto
        {
            IsEnabled = state.IsEnabled,
            IsError = state.IsError,
            StateMessage = state.StatusMessage
        };
    }

    public static SftpServerSettingsDto ToDto(SftpServerSettings settings)
    {
        if (settings == null)
        {
            throw new global::System.ArgumentNullException("settings");
        }
        return new SftpServerSettingsDto
        {
            SftpPort = settings.SftpPort,
            AllowObsoleteAlgorithms = settings.AllowObsoleteAlgorithms
        };
    }

    public static SftpServerSettingsHostKeyMetadataDto ToDto(SftpServerHostKeyMetadata hostKey)
    {
        if (hostKey == null)
        {
            throw new global::System.ArgumentNullException("hostKey");
        }
        return new SftpServerSettingsHostKeyMetadataDto
        {
            PublicKeyHash = hostKey.PublicKeyHash,
            PublicKey = hostKey.PublicKey,
            GenerationDate = hostKey.GenerationDate
        };
    }

    /// <summary>
    /// This overload is passed as a method group to Select in the page-data builder, so it is
    /// called once per enabled space.
    /// </summary>
    public static SftpServerSettingsSpaceDto ToDto(IServerSpace serverSpace)
    {
        return new SftpServerSettingsSpaceDto
        {
            SpaceName = serverSpace.Name,
            SpaceNameNormalized = serverSpace.NameNormalized
        };
    }

    public static SftpServerSettingsPageDataDto ToDto(SftpServerSettingsPageData pageData)
    {
        if (pageData == null)
        {
            throw new global::System.ArgumentNullException("pageData");
        }
        return new SftpServerSettingsPageDataDto
        {
            State = ToDto(pageData.State),
            Settings = ToDto(pageData.Settings),
            HostKeyData = ((pageData.HostKeyData != null) ? ToDto(pageData.HostKeyData) : null),
            Spaces = pageData.EnabledSpaces.Select(ToDto).ToArray()
        };
    }

    public static SftpServerSettings FromRequest(SaveSftpServerSettingsRequestDto request)
    {
        if (request == null)
        {
            throw new global::System.ArgumentNullException("request");
        }
        // Only the port and the obsolete-algorithm flag are read from the request to build the
        // settings model.
        return new SftpServerSettings(request.SftpPort, request.AllowObsoleteAlgorithms);
    }
}
