/*
 * Exposes the SFTP server section of the shared settings. It switches the server on or off by
 * building a new configuration from the current one and saving it through SettingsManager.
 */
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic;

namespace Morph.Server.BusinessLogic.Services;

public class SftpServerConfigurationResolver : ISftpServerConfigurationResolver
{
    private readonly SettingsManager _settingsManager;
    public ISystemCoreSettings SystemCoreSettings => (ServerSettings)_settingsManager.CurrentSettings;

    public void UpdateSettings()
    {
        _settingsManager.Store();
    }


    public SftpServerConfiguration SftpServerConfiguration => ((ServerSettings)_settingsManager.CurrentSettings).SftpServerConfiguration;

    /// <summary>
    /// Reads the current configuration, asks it for an enabled copy, and passes that through
    /// Update, which replaces the section and writes the file.
    /// </summary>
    public void EnableServer()
    {
        Update(new Morph.Server.FSLogic.SaveSftpServerConfigurationRequest(SftpServerConfiguration.EnableServer()));
    }

    public void DisableServer()
    {
        Update(new Morph.Server.FSLogic.SaveSftpServerConfigurationRequest(SftpServerConfiguration.DisableServer()));
    }

    /// <summary>
    /// SettingsManager.Update already stores the file, and UpdateSettings then stores it again.
    /// </summary>
    public void Update(SaveSftpServerConfigurationRequest request)
    {
        _settingsManager.Update(request);
        UpdateSettings();
    }

    public SftpServerConfigurationResolver(ISettingsManager settingsManager)
    {
        _settingsManager = (SettingsManager)settingsManager;
    }
}
