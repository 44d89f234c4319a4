/*
 * Exposes the outgoing SSL section of the settings manager's current settings, read afresh on
 * every access.
 */
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.Services.OutgoingSsl;

public class OutgoingSslConfigurationManager(
    ISettingsManager settingsManager) : IOutgoingSslConfigurationManager
{
    private readonly ISettingsManager _settingsManager = settingsManager;


    public OutgoingSslSettings CurrentSslSettings => _settingsManager.CurrentSettings.OutgoingSsl;
}
