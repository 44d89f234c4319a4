using System;
using System.Windows;
using Morph;
using Morph.CSContracts.Logging;

internal sealed class UpdateChecker2
	:
	UpdateChecker3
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
	/// While a run is in progress, the result is held back and handled when the run state next
	/// changes.
	/// </summary>
	protected override void ProcessVersionResponse(string response)
	{
		if (RunController.IsRunning())
		{
			// The handler stays registered, so a flag keeps the response from being processed more
			// than once.
			bool handled = false;
			RunController.AddStateChangedHandler((sender, e) =>
			{
				if (handled)
				{
					return;
				}
				handled = true;
				base.ProcessVersionResponse(response);
			});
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
