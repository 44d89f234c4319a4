/*
 * Gives access to the webhook gateway section of the shared settings. Update hands the request to
 * SettingsManager, which replaces the gateway URI, tenant id and key hash and stores the file;
 * UpdateSettings then stores it again.
 */
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic;

namespace Morph.Server.BusinessLogic.Services;

public class WebHookGatewaySettingResolver : IWebHookGatewaySettingResolver
{
    private readonly SettingsManager _settingsManager;
    public ISystemCoreSettings SystemCoreSettings => (ServerSettings)_settingsManager.CurrentSettings;

    public void UpdateSettings()
    {
        _settingsManager.Store();
    }


    public WebHookGatewayConfiguration WebHookGatewaySettings => ((ServerSettings)_settingsManager.CurrentSettings).WebHookGatewayConfiguration;

    public void Update(SaveWebHookGatewaySettingsRequest request)
    {
        _settingsManager.Update(request);
        UpdateSettings();
    }

    public WebHookGatewaySettingResolver(ISettingsManager settingsManager)
    {
        // Throws InvalidCastException unless the injected manager is a SettingsManager.
        _settingsManager = (SettingsManager)settingsManager;
    }
}
