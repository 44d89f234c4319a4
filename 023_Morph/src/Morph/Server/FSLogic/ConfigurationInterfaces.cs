/*
 * Interfaces through which server code reads configuration: core settings such as folders, port
 * and the SSL flag, drive mappings, system paths, email sending, the action journal and the
 * webhook gateway. The resolvers deriving from IBaseSettingResolver also expose SystemCoreSettings
 * and UpdateSettings. The journal and webhook resolvers add an Update method that takes a save
 * request.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Mail;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.FSLogic;

public interface IBaseSettingResolver
{
    ISystemCoreSettings SystemCoreSettings { get; }

    /// <summary>
    /// Returns nothing, so callers see refreshed values only by reading the properties again after
    /// the call.
    /// </summary>
    void UpdateSettings();
}

public interface ISystemCoreSettings
{
    string LogsFolder { get; }

    string LicenseKeyFile { get; }

    string ServerLogsFolder { get; }

    string ServerDebugLogsFolder { get; }

    int Port { get; }

    string ProductId { get; }

    string SpacesRootFolder { get; }

    ServerNameSetting ServerNameSetting { get; }

    bool UseSSL { get; }

    bool IsSpacesListingEnabled { get; }
}

public interface IDriveMappingSettingsResolver : IBaseSettingResolver
{
    MappedDriveSettingCollection MappedDriveSettings { get; }

    string MappedXmlConfigFilePath { get; }
}

public interface ISystemPathResolver
{
    string MapGlobalConfigPath(string relativePath);

    string GetSettingsXmlPath();

    string MapAppDirectoryPath(string relativePath);

    string AppRootDirectory { get; }

    string OtherLogsFolder { get; }

    string EmbeddedJournalDbPath { get; }

    string PasswordVaultPath { get; }

    string SpacelessRepoPath { get; }
}

public interface IEmailSendingSettingsResolver : IBaseSettingResolver
{
    EmailSendingSettings EmailSendingSettings { get; }

    bool IsMailConfigured { get; }
}

public interface IActionJournalSettingsResolver : IBaseSettingResolver
{
    ActionJournalConfiguration ActionJournalSettings { get; }

    void Update(SaveActionJournalSettingsRequest request);
}

public interface IWebHookGatewaySettingResolver : IBaseSettingResolver
{
    WebHookGatewayConfiguration WebHookGatewaySettings { get; }

    void Update(SaveWebHookGatewaySettingsRequest request);
}
