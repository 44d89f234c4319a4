/*
 * Exposes the action journal section of the shared server settings and saves changes by handing
 * requests to SettingsManager, whose live settings object is read again on every property access.
 */
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic;

namespace Morph.Server.BusinessLogic.Services;

public class ActionJournalSettingsResolver : IActionJournalSettingsResolver
{
	private readonly SettingsManager _settingsManager;
	public ISystemCoreSettings SystemCoreSettings => (ServerSettings)_settingsManager.CurrentSettings;

	public void UpdateSettings()
	{
		_settingsManager.Store();
	}


	public ActionJournalConfiguration ActionJournalSettings => ((ServerSettings)_settingsManager.CurrentSettings).ActionJournalConfiguration;

	/// <summary>
	/// SettingsManager.Update replaces the journal configuration and stores the file, and then
	/// UpdateSettings calls Store once more.
	/// </summary>
	public void Update(SaveActionJournalSettingsRequest request)
	{
		_settingsManager.Update(request);
		UpdateSettings();
	}

	public ActionJournalSettingsResolver(ISettingsManager settingsManager)
	{
		// Throws InvalidCastException unless the injected manager is a SettingsManager.
		_settingsManager = (SettingsManager)settingsManager;
	}
}
