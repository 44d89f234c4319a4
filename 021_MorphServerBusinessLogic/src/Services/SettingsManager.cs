/*
 * Holds the server settings in memory, loaded from an XML file at construction, and writes the
 * whole document back after each change. Each Update overload replaces one section, stores the
 * file, and logs and rethrows any failure. The general server settings update also raises
 * OnSettingChanged, rolls back if a handler throws, and enqueues bus events. The resolver classes
 * read CurrentSettings and call Store through a cast to this type, so all of them share one
 * settings object and one store lock. The two drive mapping resolvers at the end choose
 * server-wide or per-account mappings and their file name.
 */
using Morph.Server.BusinessLogic.Events;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Services;
using System;
using System.IO.Abstractions;
using System.Xml.Linq;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.Services;

public class SettingsManager : ISettingsManager, IEmailSendingSettingsResolver, IRunAsAccountsSettingsResolver
{
    /// <summary>
    /// The single live settings object. Only the rollback in the server settings Update swaps it
    /// for another instance; the other updates change this one.
    /// </summary>
    private ServerSettings _currentSettings;
    private readonly string _settingsXmlFilePath;
    private readonly IEventBusService _eventBusService;

    private readonly IFileSystem _fileSystem;
    private readonly EventBusPipe _logger;
    private readonly ISystemFolderProvider _systemFolderProvider;

    /// <summary>
    /// Serializes Store calls so that two writes cannot interleave on the same file. Reads of
    /// _currentSettings do not take this lock.
    /// </summary>
    private readonly object _storeLock = new object();
    public SettingsManager(IFileSystem fileSystem,
        string settingsXmlFilePath,
        IEventBusService eventBusService,
        ISystemFolderProvider systemFolderProvider)
    {
        _fileSystem = fileSystem;
        _settingsXmlFilePath = settingsXmlFilePath;
        _eventBusService = eventBusService;
        _systemFolderProvider = systemFolderProvider ?? throw new ArgumentNullException(nameof(systemFolderProvider));

        _logger = new EventBusPipe(nameof(SettingsManager), _eventBusService);

        // ReadSettings throws when the file is missing, so the manager cannot be created without
        // an existing settings file.
        _currentSettings = ReadSettings(_fileSystem, _settingsXmlFilePath, _systemFolderProvider.Root);

        // ensure a logs folder is always configured
        if (string.IsNullOrWhiteSpace(_currentSettings.LogsFolder))
        {
            _currentSettings.LogsFolder = _fileSystem.Path.Combine(_systemFolderProvider.Root, "Logs");
        }

        _currentSettings.UpdateCalculableFields(); // UpdateCalculableFields must be called always after settings reading

        // Failures are swallowed by TryCreateDirectory, so construction continues even if a folder
        // cannot be made.
        TryCreateDirectories(_currentSettings);
    }

    public delegate void SettingUpdatedEventHandler(object sender, SettingUpdatedEventArgs e);

    /// <summary>
    /// Raised only by the server settings Update, where an exception from any handler triggers the
    /// rollback.
    /// </summary>
    public event SettingUpdatedEventHandler OnSettingChanged;


    #region Properties

    public virtual IServerSettings CurrentSettings => _currentSettings;
    internal MappedDriveSettingCollection MappedDriveSettings => _currentSettings.MappedDriveSettings;

    ISystemCoreSettings IBaseSettingResolver.SystemCoreSettings => _currentSettings;


    public Morph.Server.FSLogic.Models.Mail.EmailSendingSettings EmailSendingSettings => _currentSettings.EmailSendingSettings;

    /// <summary>
    /// True unless the active mail provider type is None.
    /// </summary>
    public bool IsMailConfigured =>
        EmailSendingSettings.ActiveProviderConfig.ProviderConfigType !=
        Morph.Server.FSLogic.Models.Mail.ProviderConfigType.None;


    public ExternalRunAsAccountSettingsCollection RunAsAccountsConfigurations =>
        _currentSettings.RunAsAccountsConfigurations;

    public Morph.Server.FSLogic.Models.ServerSettings.WebHookGatewayConfiguration WebHookGatewaySettings => _currentSettings.WebHookGatewayConfiguration;

    #endregion Properties


    /// <summary>
    /// The request's gateway URI, tenant id and key hash replace the whole gateway configuration.
    /// If Store fails, the new value stays in memory while the file keeps the old one; the same
    /// holds for the other Update overloads.
    /// </summary>
    public virtual void Update(Morph.Server.FSLogic.SaveWebHookGatewaySettingsRequest request)
    {
        if (request == null) throw new ArgumentNullException(nameof(request));

        try
        {
            _logger.LogDebug("Trying to save webhook gateway settings...");
            _currentSettings.WebHookGatewayConfiguration = new Morph.Server.FSLogic.Models.ServerSettings.WebHookGatewayConfiguration(request.GatewayUri,
                request.TenantId, request.PublicKeyHash);

            Store();
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, $"Unable to save webhook gateway settings");
            throw;
        }
    }

    /// <summary>
    /// The text fields and links come from the request. The logo and hero file names and content
    /// types are carried over from the current settings, so saving the page keeps the stored image
    /// metadata.
    /// </summary>
    public virtual void Update(Morph.Server.FSLogic.SaveUserHomePageSettingsRequest request)
    {
        if (request == null) throw new ArgumentNullException(nameof(request));

        try
        {
            var existing = _currentSettings.UserHomePageSettings;
            var updated = new UserHomePageSettings(
                request.Name,
                request.Title,
                request.Description,
                request.BackgroundColor,
                existing.LogoFileName,
                existing.LogoContentType,
                existing.HeroFileName,
                existing.HeroContentType,
                request.Links);
            _currentSettings.ReplaceUserHomePageSettings(updated);
            Store();
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, $"Unable to save SaveUserHomePageSettings");
            throw;
        }
    }

    public virtual void SetUserHomePageLogo(string fileName, string contentType)
    {
        UpdateUserHomePageImage(true, fileName, contentType);
    }

    public virtual void SetUserHomePageHero(string fileName, string contentType)
    {
        UpdateUserHomePageImage(false, fileName, contentType);
    }

    /// <summary>
    /// isLogo picks which image pair is replaced; the other pair and all text fields are copied
    /// from the current settings. For example, SetUserHomePageHero("", "image/png") stores None as
    /// the hero file name and Some("image/png") as its content type.
    /// </summary>
    private void UpdateUserHomePageImage(bool isLogo, string fileName, string contentType)
    {
        try
        {
            var existing = _currentSettings.UserHomePageSettings;
            var fsharpFile = ToOption(fileName);
            var fsharpContent = ToOption(contentType);

            var updated = isLogo
                ? new UserHomePageSettings(
                    existing.Name,
                    existing.Title,
                    existing.Description,
                    existing.BackgroundColor,
                    fsharpFile,
                    fsharpContent,
                    existing.HeroFileName,
                    existing.HeroContentType,
                    existing.Links)
                : new UserHomePageSettings(
                    existing.Name,
                    existing.Title,
                    existing.Description,
                    existing.BackgroundColor,
                    existing.LogoFileName,
                    existing.LogoContentType,
                    fsharpFile,
                    fsharpContent,
                    existing.Links);

            _currentSettings.ReplaceUserHomePageSettings(updated);
            Store();
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, $"Unable to save user home page image metadata");
            throw;
        }
    }

    /// <summary>
    /// Null and empty strings both become None. Any other value, including whitespace, becomes
    /// Some.
    /// </summary>
    private static Microsoft.FSharp.Core.FSharpOption<string> ToOption(string value)
    {
        return string.IsNullOrEmpty(value)
            ? Microsoft.FSharp.Core.FSharpOption<string>.None
            : Microsoft.FSharp.Core.FSharpOption<string>.Some(value);
    }

    public virtual void Update(Morph.Server.FSLogic.SaveActionJournalSettingsRequest request)
    {
        if (request == null) throw new ArgumentNullException(nameof(request));

        try
        {
            _logger.LogDebug("Trying to save journal  settings...");
            // The journal configuration is rebuilt from its current value via
            // CreateNewWithLocation, using the request's updated configuration.
            _currentSettings.ActionJournalConfiguration = _currentSettings.ActionJournalConfiguration.CreateNewWithLocation(request.updatedConfiguration);

            Store();
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, $"Unable to save journal settings");
            throw;
        }
    }

    public virtual void Update(SaveLicenseFilePathRequest request)
    {
        if (request == null) throw new ArgumentNullException(nameof(request));

        try
        {
            _logger.LogDebug("Trying to save new license setting...");
            // A null path is logged as "<None>" and stored as null.
            _logger.LogDebug(request.LicenseFilePath ?? "<None>");

            _currentSettings.LicenseKeyFile = request.LicenseFilePath;

            Store();
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, $"Unable to save license settings");
            throw;
        }
    }

    public virtual Morph.Server.FSLogic.Models.Mail.EmailSendingSettings Update(SaveMailSettingsRequest saveMailSettingsRequest)
    {
        if (saveMailSettingsRequest == null) throw new ArgumentNullException(nameof(saveMailSettingsRequest));

        try
        {
            _logger.LogDebug("Trying to save new mail setting...");

            // The request's provider config and common options go to SetActiveConfig on the
            // current mail settings. After storing, the method returns
            // _currentSettings.EmailSendingSettings as it then stands.
            _currentSettings.EmailSendingSettings.SetActiveConfig(saveMailSettingsRequest.ProviderConfig,
                saveMailSettingsRequest.Common);

            Store();

            return _currentSettings.EmailSendingSettings;
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, $"Unable to save new mail settings");
            throw;
        }
    }

    public virtual void Update(Morph.Server.FSLogic.SaveSftpServerConfigurationRequest request)
    {
        if (request == null) throw new ArgumentNullException(nameof(request));

        try
        {
            _logger.LogDebug("Trying to save SFTP server settings...");

            // The request's configuration replaces the SFTP section as a whole.
            // SftpServerConfigurationResolver's enable and disable helpers reach the file through
            // here.
            _currentSettings.SftpServerConfiguration = request.updatedConfiguration;

            Store();
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, $"Unable to save SFTP server settings");
            throw;
        }
    }

    /// <summary>
    /// Applies the logs folder, spaces listing flag, server host and port, and outgoing SSL
    /// settings from the request. It then recomputes derived fields, logs the difference against a
    /// clone taken first, creates folders and stores. The file is written before listeners hear of
    /// the change, and a failing listener can be undone from the clone.
    /// </summary>
    public virtual void Update(Morph.Server.FSLogic.Models.InitiatorContext initiatorContext, SaveServerSettingsRequest updateSettingsRequest)
    {
        if (initiatorContext == null) throw new ArgumentNullException(nameof(initiatorContext));

        //backup old outgoing ssl settings
        var currentOutgoingClientSslSettings = _currentSettings.OutgoingSsl;
        // Captured before any change, so the listing event below fires only when the flag actually
        // flips.
        var spacesListingEnabled = _currentSettings.IsSpacesListingEnabled;

        // The rollback covers only exceptions from OnSettingChanged handlers. An earlier failure,
        // for example in Store, leaves the applied values in memory.
        try
        {
            _logger.LogDebug("Trying to apply new settings...");

            // The clone serves both as the baseline for the change log and as the rollback copy.
            var currentSettings = (ServerSettings)_currentSettings.Clone();

            _currentSettings.LogsFolder = updateSettingsRequest.LogsFolder;
            _currentSettings.IsSpacesListingEnabled = updateSettingsRequest.IsSpacesListingEnabled;
            // An empty host or a missing port becomes None. For example, host "" and port 8080
            // give None and Some(8080).
            _currentSettings.ReplaceServerNameSetting(new ServerNameSetting(
                    !string.IsNullOrEmpty(updateSettingsRequest.ServerHost)
                        ? (Microsoft.FSharp.Core.FSharpOption<string>)updateSettingsRequest.ServerHost
                        : Microsoft.FSharp.Core.FSharpOption<string>.None,
                    updateSettingsRequest.ServerPort.HasValue
                        ? (Microsoft.FSharp.Core.FSharpOption<int>)updateSettingsRequest.ServerPort.Value
                        : Microsoft.FSharp.Core.FSharpOption<int>.None));

            _currentSettings.ReplaceOutgoingSslSettings(updateSettingsRequest.OutgoingSslSettings);

            // Derived fields depend on the values just set, so they must be recomputed before the
            // settings are compared, logged or stored.
            _currentSettings.UpdateCalculableFields();

            _logger.LogDebug("changed settings properties:");

            var changingProperties = _currentSettings.ToHumanReadable(currentSettings);
            _logger.LogMulti(Scheduler.LogLevel.Debug, changingProperties.Content);


            TryCreateDirectories(_currentSettings);
            Store();

            try
            {
                // Listeners receive the clone as the old settings and the live object as the new
                // ones.
                OnSettingChanged?.Invoke(this, new SettingUpdatedEventArgs(currentSettings, _currentSettings));
            }
            catch (Exception ex)
            {
                //rollback backup
                _currentSettings = currentSettings;
                // After switching back to the clone, the derived fields, folders and file are
                // restored to the old state. Listeners are then told of a change from fresh
                // default settings built on the root folder to the restored settings. The
                // handler's exception becomes the inner exception, which the outer catch logs and
                // rethrows.
                _currentSettings.UpdateCalculableFields();
                TryCreateDirectories(_currentSettings);
                Store();
                OnSettingChanged?.Invoke(this,
                    new SettingUpdatedEventArgs(new ServerSettings(_systemFolderProvider.Root), currentSettings));
                throw new Exception("Unable to apply new server settings. Rollingback...", ex);
            }

            // Enqueued on every successful update, whether or not the SSL settings differ,
            // carrying both the new and the previous values.
            _eventBusService.EnqueueEvent(new FSLogic.Events.OutgoingSslSettingsUpdatedEvent(initiatorContext,
                newSsl: updateSettingsRequest.OutgoingSslSettings,
                oldSsl: currentOutgoingClientSslSettings));

            if (spacesListingEnabled != updateSettingsRequest.IsSpacesListingEnabled)
            {
                _eventBusService.EnqueueEvent(new FSLogic.Events.ServerSpaceListingEnabledChangedEvent(initiatorContext,
                    spacesListingEnabled,
                    updateSettingsRequest.IsSpacesListingEnabled));
            }
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, $"Unable to save new settings");
            throw;
        }
    }

    /// <summary>
    /// Static, so settings can be parsed without a manager; systemFolder is passed through to
    /// ServerSettings.ReadFromXml. A missing file raises a plain exception rather than yielding
    /// defaults.
    /// </summary>
    public static ServerSettings ReadSettings(IFileSystem fileSystem, string fileName, string systemFolder)
    {
        if (fileSystem == null)
        {
            throw new ArgumentNullException(nameof(fileSystem));
        }

        if (fileName == null)
        {
            throw new ArgumentNullException(nameof(fileName));
        }

        if (fileSystem.File.Exists(fileName))
        {
            using (var stream = fileSystem.File.OpenRead(fileName))
            {
                return ServerSettings.ReadFromXml(XDocument.Load(stream), systemFolder);
            }
        }

        throw new Exception($"File {fileName} not found.");
    }


    internal virtual void Store()
    {
        try
        {
            lock (_storeLock)
            {
                // File.Create truncates an existing file, so the whole document is rewritten on
                // every call. Any failure, including one during serialization, is logged and
                // wrapped.
                using (var stream = _fileSystem.File.Create(_settingsXmlFilePath))
                {
                    _currentSettings.ToXml().Save(stream);
                }
                _logger.LogInfo("Server settings updated");
            }
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, "Unable to store settings");
            throw new Exception("Unable to store settings", ex);
        }
    }



    /// <summary>
    /// The root folder, logs folder, server logs folder and debug logs folder are each attempted on
    /// their own; one failing does not stop the rest.
    /// </summary>
    protected virtual void TryCreateDirectories(ServerSettings settings)
    {
        var dirsToPreview = new string[] { _systemFolderProvider.Root, settings.LogsFolder, settings.ServerLogsFolder, settings.ServerDebugLogsFolder };

        foreach (var dir in dirsToPreview)
        {
            TryCreateDirectory(dir);
        }
    }

    /// <summary>
    /// Returns false instead of throwing. A null or empty path, for example, makes CreateDirectory
    /// throw ArgumentException, which is caught here. Callers in this class ignore the result.
    /// </summary>
    private bool TryCreateDirectory(string dir)
    {
        try
        {

            if (!_fileSystem.Directory.Exists(dir))
            {
                _fileSystem.Directory.CreateDirectory(dir);
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Lets callers holding IBaseSettingResolver write the current settings to the file without
    /// going through an Update overload.
    /// </summary>
    void IBaseSettingResolver.UpdateSettings()
    {
        Store();
    }
}

/// <summary>
/// Drive mapping settings for the default run-as account: the mappings come from the main settings
/// and are paired with the global mapped.xml path. Both the mappings and Store go through a cast to
/// SettingsManager, so any other ISettingsManager implementation throws InvalidCastException.
/// </summary>
public class DefaultRunAsAccountDriveMappingSettingsResolver : IDriveMappingSettingsResolver
{
    private readonly ISystemPathResolver _applicationPathMappingService;
    private readonly ISettingsManager _settingsManager;

    public DefaultRunAsAccountDriveMappingSettingsResolver(ISystemPathResolver applicationPathMappingService, ISettingsManager settingsManager)
    {
        _applicationPathMappingService = applicationPathMappingService;
        _settingsManager = settingsManager;
    }

    public MappedDriveSettingCollection MappedDriveSettings => ((SettingsManager)_settingsManager).MappedDriveSettings;
    public ISystemCoreSettings SystemCoreSettings => (ServerSettings)_settingsManager.CurrentSettings;
    public string MappedXmlConfigFilePath => _applicationPathMappingService.MapGlobalConfigPath("mapped.xml");

    public void UpdateSettings()
    {
        ((SettingsManager)_settingsManager).Store();
    }
}

/// <summary>
/// Same contract for an external run-as account: the mappings come from that account's settings
/// object, and the file name embeds its RunAsAccountId, so id 7 gives "mapped.7.xml".
/// SystemCoreSettings and UpdateSettings still use the main server settings.
/// </summary>
public class ExternalRunAsAccountDriveMappingSettingsResolver : IDriveMappingSettingsResolver
{

    private readonly ExternalRunAsAccountSettings _externalRunAsAccountSettings;
    private readonly ISystemPathResolver _applicationPathMappingService;
    private readonly ISettingsManager _settingsManager;

    public ExternalRunAsAccountDriveMappingSettingsResolver(
        ExternalRunAsAccountSettings externalRunAsAccountSettings, ISystemPathResolver applicationPathMappingService, ISettingsManager settingsManager)
    {
        _externalRunAsAccountSettings = externalRunAsAccountSettings;
        _applicationPathMappingService = applicationPathMappingService;
        _settingsManager = settingsManager;
    }

    public MappedDriveSettingCollection MappedDriveSettings => _externalRunAsAccountSettings.MappedDrives;
    public ISystemCoreSettings SystemCoreSettings => (ServerSettings)_settingsManager.CurrentSettings;
    public string MappedXmlConfigFilePath => _applicationPathMappingService.MapGlobalConfigPath($"mapped.{_externalRunAsAccountSettings.RunAsAccountId}.xml");

    public void UpdateSettings()
    {
        ((SettingsManager)_settingsManager).Store();
    }
}
