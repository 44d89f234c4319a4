/*
 * Edits a report table object. ShowPropertiesOverride fills the table and analysis combo boxes,
 * the title and annotation toggles, and the table and chart panels from the report table, then
 * shows the panel matching the view type. The change handlers do nothing while IsUpdating is true,
 * that is while controls are being filled; otherwise they pass old and new values to SetProperty.
 * Table and analysis changes also raise Cancelled so the host shows the object anew. Title and
 * MiniHelp come from whichever panel is active.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.PdfReporting;
using Morph.Wpf.Common.Utils;

namespace Views
{
  internal sealed partial class ReportTableEditor : ReportObjectEditor
  {
    private readonly ReportTable table;

    public ReportTableEditor(ReportTable Table): base()
    {
      InitializeComponent();
      table = Table;
    }

    public override string Title => GetActiveView()?.Title;
    public override string MiniHelp => GetActiveView()?.MiniHelp;
    public override ImageSource Image => PageLayoutHelper.GetImageByName(table?.ObjectTypeName);
    public override ReportObject ReportObject => table;

    public override void ShowPropertiesOverride()
    {
      // When the table reference is missing, the stored table name is offered instead. The
      // analysis box then gets no items, only the stored analysis name or the resolved default
      // text as its value.
      if(table.IsTableMissing)
      {
        comboInputTable.LoadTables(GetModule().Tables, table.TableName, null, true, null);
        comboInputAnalysis.LoadItemsFromStrings(null, string.IsNullOrEmpty(table.AnalysisObjectName) ? ResourceStrings.ResolveString(548521420) : table.AnalysisObjectName, false);

      } else
      {
        comboInputTable.LoadTables(GetModule().Tables, table.Table, null, null);

        // The resolved default entry sits at index 0, ahead of the analysis object names; the
        // analysis handler reads index 0 as no analysis object.
        var analysisObjectNames = new List<string>() { ResourceStrings.ResolveString(548521420) };
        foreach(AnalysisObject analysisObject in table.Table.AnalysisView.AnalysisObjects)
          analysisObjectNames.Add(analysisObject.Name);
        comboInputAnalysis.LoadItemsFromStrings(analysisObjectNames, string.IsNullOrEmpty(table.AnalysisObjectName) ? ResourceStrings.ResolveString(548521420) : table.AnalysisObjectName, false);
      }

      SetIncludeTitle(table.ShowTitle);
      SetIncludeAnnotation(table.ShowAnnotation);

      tableReportViewTableView.SetPageContext(this);
      tableReportViewTableView.View = table.TableView;

      tableReportViewChartView.SetPageContext(this);
      tableReportViewChartView.View = table.ChartView;

      showSelectedTableViewGrid();
    }

    private void showSelectedTableViewGrid()
    {
      // A view of none of these three types hides all three panels, and GetActiveView then returns
      // null.
      WpfUtil.SetVisibility(table.View is ReportTableView, tableReportViewTableView);
      WpfUtil.SetVisibility(table.View is ReportChartView, tableReportViewChartView);
      WpfUtil.SetVisibility(table.View is ReportCrossTableView, tableReportViewCrosstableView);
      GetHost()?.HandlePropertyChanged();
    }


    private void comboInputTable_SelectionChanged( object sender, SelectionChangedEventArgs e )
    {
      if( !IsUpdating() && comboInputTable_SelectedTable() != table.Table)
      {
        // The new table is also handed to both panels so they show that table's properties before
        // the host refreshes.
        SetProperty<ReportTable, Table>(_ => _.Table, table.Table, comboInputTable_SelectedTable());
        tableReportViewTableView.ShowPropertiesImpl(comboInputTable_SelectedTable());
        tableReportViewChartView.ShowPropertiesImpl(comboInputTable_SelectedTable());
        OnCancelled(EventArgs.Empty);
      }
    }

    public ReportPanelBase GetActiveView()
    {
      if(table.View is ReportTableView)
        return tableReportViewTableView;
      if(table.View is ReportChartView)
        return tableReportViewChartView;
      if(table.View is ReportCrossTableView)
        return tableReportViewCrosstableView;

      return null;
    }

    /// <summary>
    /// Whether the editor is filling its controls from the report object (IsUpdating), when the table view panel
    /// skips its recalculation of the totals.
    /// </summary>
    public bool ArePropertiesBeingSet() => IsUpdating();

    /// <summary>
    /// The table view panel's notice after a real change of the totals: the host is told, as after the editor's
    /// own property changes (Cancelled), and shows the report object anew.
    /// </summary>
    public void ResumeErrorProvidersUponRealModifications() => OnCancelled(EventArgs.Empty);

    private void comboInputAnalysis_SelectionChanged( object sender, SelectionChangedEventArgs e )
    {
      if(!IsUpdating())
      {
        // Example: with entries [default, "A", "B"], index 0 gives null, and selecting "B" looks
        // up the object keyed by the selected value.
        AnalysisObject analysisObject = comboInputAnalysis.SelectedIndex == 0 ? null : table.Table.AnalysisView.AnalysisObjects.FindByKey(comboInputAnalysis.SelectedValue);
        // When the analysis object is missing, SetProperty still runs even if the two references
        // compare equal.
        if(analysisObject != table.ActiveAnalysisObject || table.IsAnalysisObjectMissing)
          SetProperty<ReportTable, AnalysisObject>(_ => _.ActiveAnalysisObject, table.ActiveAnalysisObject, analysisObject);

        // This runs even when nothing was set, so every user selection refreshes the visible panel
        // and notifies the host.
        showSelectedTableViewGrid();
        OnCancelled(EventArgs.Empty);
      }
    }

    private void toggleButtonIncludeName_Changed( object sender, RoutedEventArgs e )
    {
      // The toggles only record a change; unlike the combo handlers, they raise no Cancelled.
      if(!IsUpdating() && GetIncludeTitle() != table.ShowTitle)
        SetProperty<ReportTable, bool>(_ => _.ShowTitle, table.ShowTitle, GetIncludeTitle());
    }

    private void toggleButtonIncludeExplanatoryText_Changed( object sender, RoutedEventArgs e )
    {
      if(!IsUpdating() && GetIncludeAnnotation() != table.ShowAnnotation)
        SetProperty<ReportTable, bool>(_ => _.ShowAnnotation, table.ShowAnnotation, GetIncludeAnnotation());
    }

    private Table comboInputTable_SelectedTable() => comboInputTable.GetSelectedTable();

    private bool GetIncludeTitle() => toggleIncludeName_Title.IsChecked.Value;
    private void SetIncludeTitle( bool b ) => toggleIncludeName_Title.IsChecked = b;

    private bool GetIncludeAnnotation() => toggleIncludeExplanatoryText_Annotation.IsChecked.Value;
    private void SetIncludeAnnotation( bool b ) => toggleIncludeExplanatoryText_Annotation.IsChecked = b;


  }
}
