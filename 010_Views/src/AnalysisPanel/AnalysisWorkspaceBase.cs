/*
 * A WPF base control that hosts a tab control of analysis charts and cross tables and routes its
 * buttons and menu items to add, remove, copy, paste, refresh and open a settings dialog for them.
 * ConnectAnalysisTabs must run first: it gives the tabs their view and callbacks and subscribes to
 * clipboard changes, which CloseAnalysisTabs removes again. Edits to the model all end in the
 * overridable HandleModelChanged hook. Button enabling is recomputed by RefreshControlStates after
 * selection, clipboard, busy-state and object-set changes. Calculations use the datasets that
 * derived classes supply through the virtual properties.
 */
using Morph.Analysis;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace AnalysisPanel;

internal abstract partial class AnalysisWorkspaceBase : UserControl
{
	private readonly AnalysisView analysisView;

	private readonly MetaDataset metaDataset;

	private readonly IDataset filteredDataset;

	/// <summary>
	/// Handed to the chart dialog launcher in OpenSelectedDialogAsync.
	/// </summary>
	private LocationAndSize chartDialogBounds;

	private LocationAndSize crossTableDialogBounds;

	/// <summary>
	/// Passed to both the chart and the cross-table dialog launchers.
	/// </summary>
	private ColorPalette customColors;

	/// <summary>
	/// Change this only through SetBusy, so the enabled state of the buttons is refreshed with it.
	/// </summary>
	private bool isBusy;

	/// <summary>
	/// Virtual so a derived workspace can supply the view; every handler here reads the view
	/// through this property, not through the field.
	/// </summary>
	protected virtual AnalysisView AnalysisView => analysisView;

	protected virtual MetaDataset MetaDataset => metaDataset;

	protected virtual IDataset FilteredDataset => filteredDataset;

	public virtual LocationAndSize AnalysisChartDialogLocationAndSize => chartDialogBounds;

	public virtual void SetAnalysisChartDialogBounds(LocationAndSize value)
	{
		chartDialogBounds = value;
	}

	public virtual LocationAndSize AnalysisCrossTableDialogLocationAndSize => crossTableDialogBounds;

	public virtual void SetAnalysisCrossTableDialogBounds(LocationAndSize value)
	{
		crossTableDialogBounds = value;
	}

	public virtual ColorPalette CustomColors => customColors;

	public virtual void SetCustomColors(ColorPalette value)
	{
		customColors = value;
	}

	public AnalysisWorkspaceBase()
	{
		InitializeComponent();
	}

	/// <summary>
	/// No-op by default; it is called after adds, successful pastes, accepted dialogs and object,
	/// settings and layout events.
	/// </summary>
	protected virtual void HandleModelChanged()
	{
	}

	protected void ConnectAnalysisTabs()
	{
		analysisTabs.AnalysisObjectsPanel = this;
		// Detaching before attaching leaves a single subscription when this runs more than once,
		// and SetAnalysisView runs while selection events are unhooked.
		analysisTabs.SelectionChanged -= AnalysisTabs_SelectionChanged;
		analysisTabs.UpdateCallback = UpdateObjectAsync;
		analysisTabs.ModelChangedCallback = HandleModelChanged;
		analysisTabs.SetAnalysisView(AnalysisView);
		analysisTabs.SelectionChanged += AnalysisTabs_SelectionChanged;
		RefreshControlStates();
		ClipboardMonitor.Instance.ClipboardChanged -= OnClipboardChanged;
		ClipboardMonitor.Instance.ClipboardChanged += OnClipboardChanged;
	}

	public void CloseAnalysisTabs()
	{
		// Leaves the ClipboardMonitor singleton with no callback into this control.
		ClipboardMonitor.Instance.ClipboardChanged -= OnClipboardChanged;
		analysisTabs.Close();
	}

	private void OnClipboardChanged(object sender, EventArgs e)
	{
		RefreshControlStates();
	}

	private void AddChartMenuItem_Click(object sender, RoutedEventArgs e)
	{
		// GetNewObjectName derives the name from a localized base text; the refresh afterwards
		// updates the buttons for the new tab.
		analysisTabs.AddAnalysisChart(new AnalysisChart
		{
			Name = AnalysisView.AnalysisObjects.GetNewObjectName(Localizer.Localize(".NET::cdcd4ec60fda0801194697fc/da960ffb1e6e7e1a"))
		});
		RefreshControlStates();
		HandleModelChanged();
	}

	private void AddCrossTableMenuItem_Click(object sender, RoutedEventArgs e)
	{
		analysisTabs.AddAnalysisCrossTable(new AnalysisCrossTable
		{
			Name = AnalysisView.AnalysisObjects.GetNewObjectName(Localizer.Localize(".NET::cdcd4ec60fda0801194697fc/c89cdf0bff91c883"))
		});
		RefreshControlStates();
		HandleModelChanged();
	}

	private void OpenDialogButton_Click(object sender, RoutedEventArgs e)
	{
		// Clicking with nothing selected does nothing.
		if (GetSelectedObjectControl() != null)
		{
			OpenSelectedDialogAsync();
		}
	}

	private void RemoveButton_Click(object sender, RoutedEventArgs e)
	{
		analysisTabs.RemoveSelectedObject();
	}

	private void CopyMenuItem_Click(object sender, RoutedEventArgs e)
	{
		analysisTabs.Copy();
	}

	private void CopyDataMenuItem_Click(object sender, RoutedEventArgs e)
	{
		GetSelectedObjectControl()?.CopyData();
	}

	private void CopyImageMenuItem_Click(object sender, RoutedEventArgs e)
	{
		GetSelectedObjectControl()?.CopyImage();
	}

	private void PasteButton_Click(object sender, RoutedEventArgs e)
	{
		if (analysisTabs.Paste())
		{
			HandleModelChanged();
		}
	}

	private void AnalysisTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		// A null selected control stores null as the view's selected object.
		AnalysisView.SelectedAnalysisObject = GetSelectedObjectControl()?.AnalysisObject;
		RefreshControlStates();
	}

	private void OnObjectChanged(object sender, ObjectEventArgs e)
	{
		HandleModelChanged();
	}

	/// <summary>
	/// A change in the set of objects also changes which buttons apply, so the states are refreshed
	/// as well.
	/// </summary>
	private void OnObjectSetChanged(object sender, ObjectEventArgs e)
	{
		HandleModelChanged();
		RefreshControlStates();
	}

	private void OnObjectPropertyChanged(object sender, ObjectEventArgs e)
	{
		HandleModelChanged();
	}

	private void OnSettingsChanged(object sender, EventArgs e)
	{
		HandleModelChanged();
	}

	private void OnLayoutChanged(object sender, EventArgs e)
	{
		HandleModelChanged();
	}

	public async void OpenSelectedDialogAsync()
	{
		// The chart is checked first. The object is recalculated, the tab title synced to its name
		// and the change reported only when the launcher returns true; a false return changes
		// nothing.
		if (GetSelectedChart() != null)
		{
			if (ChartDialogLauncher.oeh(GetSelectedChart().nsz(), GetSelectedChart().MetaDataset, AnalysisView, AnalysisChartDialogLocationAndSize, CustomColors, Window.GetWindow(this)))
			{
				await GetSelectedChart().Update();
				analysisTabs.min().Title = GetSelectedChart().nsz().Name;
				HandleModelChanged();
			}
		}
		else if (GetSelectedCrossTable() != null && CrossTableDialogLauncher.cbm(GetSelectedCrossTable().mmf(), GetSelectedCrossTable().MetaDataset, AnalysisView, AnalysisCrossTableDialogLocationAndSize, CustomColors, Window.GetWindow(this)))
		{
			await GetSelectedCrossTable().Update();
			analysisTabs.min().Title = GetSelectedCrossTable().mmf().Name;
			HandleModelChanged();
		}
	}

	protected void RefreshControlStates()
	{
		// While busy, add, remove and paste are off, and the refresh buttons stay on only if the
		// selected control reports IsUpdated.
		if (IsBusy())
		{
			WpfUtil.EnableControls(enable: false, addChartButton, removeChartButton, pasteButton);
			WpfUtil.EnableControls(GetSelectedObjectControl()?.IsUpdated ?? false, refreshChartButton, refreshCrossTableButton);
			return;
		}
		WpfUtil.EnableControls(enable: true, addChartButton);
		WpfUtil.EnableControls(GetSelectedObjectControl() != null, refreshChartButton, removeChartButton, refreshCrossTableButton);
		WpfUtil.EnableControls(analysisTabs.CanPaste, pasteButton);
		// When nothing can be copied the header uses a fixed localized text; otherwise the
		// selected object's TypeName is formatted into it.
		copyMenuItem.Header = ((!analysisTabs.CanCopy) ? Localizer.Localize(".NET::cdcd4ec60fda0801194697fc/d04f4b7b1f906622") : string.Format(Localizer.Localize(".NET::cdcd4ec60fda0801194697fc/a04533f8a81fd040"), analysisTabs.SelectedObject.TypeName));
		WpfUtil.EnableControls(GetSelectedObjectControl()?.CanCopyImage ?? false, copyImageMenuItem);
	}

	protected AnalysisObjectControlBase GetSelectedObjectControl()
	{
		return analysisTabs.SelectedObjectControl;
	}

	protected CrossTableControl GetSelectedCrossTable()
	{
		// The `as` cast gives null for any other control type, so callers can test chart and cross
		// table one after the other.
		return GetSelectedObjectControl() as CrossTableControl;
	}

	protected ChartControl GetSelectedChart()
	{
		return GetSelectedObjectControl() as ChartControl;
	}

	public List<AnalysisObjectControlBase> GetAnalysisObjectControls()
	{
		return analysisTabs.AnalysisObjectControls;
	}

	/// <summary>
	/// Marks the panel busy for the whole pass so add, remove and paste stay disabled while objects
	/// recalculate; busy is cleared when the pass ends, also when an update fails.
	/// </summary>
	public async Task UpdateAllObjectsAsync()
	{
		SetBusy(true);
		try
		{
		// A snapshot of the tab items, so the awaits below iterate a fixed list.
		List<ObjectControlItem> items = new List<ObjectControlItem>(analysisTabs.mio().Cast<ObjectControlItem>());
		foreach (ObjectControlItem item in items)
		{
			// Every object is reset and marked uncalculated before any recalculation starts, so
			// stale results never show while the others are running.
			item.evr().Cancel();
			item.evr().Clear();
			item.evr().IsUpdated = false;
			item.evr().ShowUncalculatedIndicator();
		}
		ObjectControlItem selectedItem = analysisTabs.SelectedItem as ObjectControlItem;
		// The selected tab is recalculated first. The second loop passes over it if that update
		// left IsUpdated true.
		if (selectedItem != null && !selectedItem.evr().IsUpdated)
		{
			await selectedItem.evr().Update(MetaDataset, FilteredDataset);
			RefreshControlStates();
		}
		foreach (ObjectControlItem item in items)
		{
			if (!item.evr().IsUpdated)
			{
				await item.evr().Update(MetaDataset, FilteredDataset);
				RefreshControlStates();
			}
		}
		}
		finally
		{
			SetBusy(false);
		}
	}

	public async void UpdateObjectAsync(AnalysisObjectControlBase control)
	{
		// Registered as the tabs' UpdateCallback; the caller does not wait for completion.
		await control.Update(MetaDataset, FilteredDataset);
	}

	public void UpdateControlsUsingColumns(IEnumerable<MetaColumn> columns)
	{
		// A set, so a control that uses several of the given columns is updated once. For example,
		// a chart using columns A and B with columns {A, B} gets one Update call. With an empty
		// column list nothing is updated.
		HashSet<AnalysisObjectControlBase> hashSet = new HashSet<AnalysisObjectControlBase>();
		foreach (AnalysisObjectControlBase item in GetAnalysisObjectControls())
		{
			foreach (MetaColumn item2 in columns)
			{
				if (item.UsesMetaColumn(item2) && !hashSet.Contains(item))
				{
					hashSet.Add(item);
				}
			}
		}
		foreach (AnalysisObjectControlBase item3 in hashSet)
		{
			item3.Update();
		}
	}

	public bool IsBusy()
	{
		return isBusy;
	}

	private void SetBusy(bool value)
	{
		// The states are refreshed right away, so entering or leaving busy takes effect on the
		// buttons at once.
		isBusy = value;
		RefreshControlStates();
	}
}
