/*
 * Adapts the shared update checker to the desktop app by taking its settings, owner window,
 * download action and configuration saving from Global. It logs errors and the start of each
 * check. It holds back processing of a version response until RunController next reports a state
 * change if a run is in progress.
 */
using System;
using System.Windows;
using Morph;
using Morph.CSContracts.Logging;

internal sealed class DesktopUpdateChecker
	:
	UpdateCheckerBase
{
	[System.Runtime.CompilerServices.SpecialName]
	protected override string GetVersionUrlPrefix()
	{
		return "MorphCustomizationHub";
	}

	[System.Runtime.CompilerServices.SpecialName]
	protected override UpdateSettings GetSettings()
	{
		return Global.Configuration.CheckUpdatesConfiguration;
	}

	/// <summary>
	/// The settings returned by GetSettings belong to the global configuration, which is saved
	/// after each check.
	/// </summary>
	protected override void OnCheckFinished()
	{
		Global.SaveConfiguration();
	}

	[System.Runtime.CompilerServices.SpecialName]
	protected override Window? GetOwnerWindow()
	{
		return Global.MainWindow;
	}

	[System.Runtime.CompilerServices.SpecialName]
	protected override Action GetAutoUpdate()
	{
		return Global.OpenDownloadPage;
	}

	/// <summary>
	/// While a run is active, processing waits for the next state change; otherwise the base
	/// handling runs at once.
	/// </summary>
	protected override void ProcessVersionResponse(string response)
	{
		if (RunController.IsRunning())
		{
			// The handler removes itself, so the response is processed only once.
			EventHandler handler = null;
			// The variable is declared before the lambda is assigned so that the lambda can refer
			// to itself when unsubscribing.
			handler = (sender, e) =>
			{
				RunController.RemoveStateChangedHandler(handler);
				base.ProcessVersionResponse(response);
			};
			RunController.AddStateChangedHandler(handler);
			return;
		}
		base.ProcessVersionResponse(response);
	}

	protected override void OnError(Exception exception)
	{
		Loggers.App.Error(exception, "Morph.UiModules.TopMenu.Savers.Exchange.CheckUpdates.cs(69,5): [M0030] Error getting remote Morph version");
	}

	protected override void OnBeforeCheck()
	{
		Loggers.Ui.Debug("Starting check for updates...", "Morph.UiModules.TopMenu.Savers.Exchange.CheckUpdates.cs(76,17): [M0081] [Comment was ignored: Just saying hi!]");
	}
}
