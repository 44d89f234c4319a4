/*
 * Provides an editor for a ServiceNow table name whose picker button lists the tables of the
 * current driver. TableNamesRetriever opens the picker, which loads its items through
 * ListTableNames; that method returns a tuple holding either the sorted labels or an error. All
 * loads share the cts field: a new load, a driver change and unloading the control each cancel the
 * running load.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.ServiceNow;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;



namespace Views;



internal sealed class TableNameSelector : ParameterEditor2
{
	private CancellationTokenSource? cts;
	private ServiceNowDriver? driver;

	public TableNameSelector()
	{
		HideListOption();
		SetParameterKind(HelperKind.Custom);
		ShowInputPicker(ResourceLoader.GetImage(ResourceStrings.ResolveString(548606018)), $"Table", TableNamesRetriever);
		SetInputDateMode(false);
		SetTitle($"Table");
		SetPattern(ResourceStrings.ResolveString(548641029));
		ParameterName = ResourceStrings.ResolveString(548647704);
		ValidationEnabled = true;

		Unloaded += OnUnloaded;
	}



	private string TableNamesRetriever(string label)
	{
		// Without a driver, no picker opens and the label comes back unchanged.
		if (driver == null) return label;

		object toSelect = label;

		if (Utils.ShowPicker(ListTableNames,
			CancelLoad, ref toSelect, null,
			GetTitle(), GetPattern(), Window.GetWindow(this)))
		{
			return (string)toSelect;
		}

		return label;
	}



	async Task<Tuple<IEnumerable?, Exception?>> ListTableNames()
	{
		if (driver == null) return new Tuple<IEnumerable?, Exception?>(null, null);

		CancelLoad();

		// The driver and token are copied to locals so that, after the await, a newer load or a
		// driver swap can be detected.
		var localDriver = driver;
		var localCts = new CancellationTokenSource();
		cts = localCts;

		try
		{
			var tables = await localDriver.ListTableMetadata(localCts.Token);

			// Stale results are dropped and returned as (null, null).
			if (localCts.IsCancellationRequested || localDriver != driver) return new Tuple<IEnumerable?, Exception?>(null, null);

			// An empty table list is thrown on purpose so that the catch below turns it into a
			// manual-entry error.
			if (CollectionUtil.IsListNullOrEmpty(tables)) throw new Exception(Strings.TableNameRetrieveError);

			// For labels "incident", "Incident" and "Alert", the result is "Alert" and "incident":
			// the first spelling is kept.
			return new Tuple<IEnumerable?, Exception?>(
				tables!.Select(t => t.Label).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(t => t, StringComparer.OrdinalIgnoreCase).ToList(), null);
		}
		catch (OperationCanceledException)
		{ }
		catch (Exception ex2)
		{
			Loggers.Ui.Error(ex2, ResourceStrings.ResolveString(548641187));
			return new Tuple<IEnumerable?, Exception?>(null, new Exception(Strings.TableNameMustBeManual + ex2.Message));
		}

		// Cancellation ends here as well, with neither items nor an error.
		return new Tuple<IEnumerable?, Exception?>(null, null);
	}



	public void CancelLoad()
	{
		cts?.Cancel();
	}

	public ServiceNowDriver? GetServiceNowDriver()
	{
		return driver;
	}

	public void SetServiceNowDriver(ServiceNowDriver? driver)
	{
		CancelLoad();

		this.driver = driver;
		SetInputDateMode(this.driver != null);
	}



	private void OnUnloaded(object sender, RoutedEventArgs e)
	{
		CancelLoad();
	}
}
