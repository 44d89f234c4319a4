/*
 * Cross-table properties dialog that works by clone, then apply. ShowPropertiesOverride clones the
 * AnalysisCrossTable's core and gives the clone to the properties control, and ValidateOverride
 * asks that control. ApplyOverride applies the control's edits and only then assigns the clone
 * back as the cross table's Core.
 */
using Morph.Analysis;
using Morph.CrossTables;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.CrossTables;
using System.ComponentModel;
using System.Windows;

internal class TableWindowBase : AnalysisObjectDialogBase
{
	private CrossTableCore crossTableCore;

	protected readonly CrossTableCorePropertiesControl CrossTablePropertiesControl = new CrossTableCorePropertiesControl();

	protected override FrameworkElement PropertiesControl => CrossTablePropertiesControl;

	public TableWindowBase(LocationAndSize locationAndSize)
		: base(locationAndSize)
	{
		base.Title = "AnalysisObjectCrossTableCont";
	}

	public AnalysisCrossTable GetCrossTable()
	{
		return AnalysisObject as AnalysisCrossTable;
	}

	public CrossTableCore GetCrossTableCore()
	{
		return crossTableCore;
	}

	private void SetCrossTableCore(CrossTableCore crossTableCore)
	{
		this.crossTableCore = crossTableCore;
	}

	protected override void OnClosing(CancelEventArgs e)
	{
		// The properties control is disposed when the window closes, before the base class handles
		// closing.
		CrossTablePropertiesControl.Dispose();
		base.OnClosing(e);
	}

	protected override void ShowPropertiesOverride()
	{
		SetCrossTableCore(GetCrossTable().Core.Clone());
		CrossTablePropertiesControl.Initialize(GetCrossTableCore(), MetaDataset);
		CrossTablePropertiesControl.ShowProperties();
	}

	protected override bool ValidateOverride()
	{
		return CrossTablePropertiesControl.Validate();
	}

	protected override void ApplyOverride()
	{
		CrossTablePropertiesControl.Apply();
		GetCrossTable().Core = GetCrossTableCore();
	}

	/// <summary>
	/// Returns true only for DialogResult true; because the parameter is typed AnalysisCrossTable,
	/// the as cast in GetCrossTable yields the same object.
	/// </summary>
	public static bool ShowCrossTableDialog(AnalysisCrossTable analysisCrossTable, MetaDataset metaDataset, AnalysisView analysisView, LocationAndSize locationAndSize, Window window)
	{
		return new TableWindowBase(locationAndSize)
		{
			AnalysisObject = analysisCrossTable,
			MetaDataset = metaDataset,
			AnalysisView = analysisView,
			Owner = window
		}.ShowDialog().Value;
	}
}
