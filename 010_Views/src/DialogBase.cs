/*
 * Chart properties dialog that edits a clone of an AnalysisChart's core. ShowPropertiesOverride
 * clones the core and hands the clone to the properties control, and ValidateOverride defers to
 * that control. ApplyOverride applies the control's edits and only then replaces the chart's Core
 * with the clone, so the chart itself changes only on apply.
 */
using Morph.Analysis;
using Morph.Charting;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Configuration;
using System.Windows;

internal class DialogBase : AnalysisObjectDialogBase
{
	private ChartCore chartCore;

	protected readonly ChartCorePropertiesControl ChartPropertiesControl = new ChartCorePropertiesControl();

	protected override FrameworkElement PropertiesControl => ChartPropertiesControl;

	public DialogBase(LocationAndSize locationAndSize)
		: base(locationAndSize)
	{
		base.Title = "AnalysisObjectChartControlTitle";
	}

	public AnalysisChart GetChart()
	{
		return AnalysisObject as AnalysisChart;
	}

	public ChartCore GetChartCore()
	{
		return chartCore;
	}

	private void SetChartCore(ChartCore chartCore)
	{
		this.chartCore = chartCore;
	}

	protected override void ShowPropertiesOverride()
	{
		SetChartCore(GetChart().Core.Clone());
		ChartPropertiesControl.Initialize(GetChartCore(), MetaDataset);
		ChartPropertiesControl.ShowProperties();
	}

	protected override bool ValidateOverride()
	{
		return ChartPropertiesControl.Validate();
	}

	protected override void ApplyOverride()
	{
		ChartPropertiesControl.Apply();
		GetChart().Core = GetChartCore();
	}

	/// <summary>
	/// Returns true only when the dialog closes with DialogResult true; analysisObject must be an
	/// AnalysisChart, because GetChart casts with as and ShowPropertiesOverride dereferences the
	/// result.
	/// </summary>
	public static bool ShowChartDialog(AnalysisObject analysisObject, MetaDataset metaDataset, AnalysisView analysisView, LocationAndSize locationAndSize, Window window)
	{
		return new DialogBase(locationAndSize)
		{
			AnalysisObject = analysisObject,
			MetaDataset = metaDataset,
			AnalysisView = analysisView,
			Owner = window
		}.ShowDialog().Value;
	}
}
