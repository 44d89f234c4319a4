/*
 * An editor panel for a ReportTable. It fills the table and analysis-object selectors, the title
 * and annotation check boxes, and three view editors, and shows only the editor that matches the
 * table's View. User changes are ignored while IsSetting() is true. Other changes go to
 * HandleReportObjectPropertyChangeNotSetting as a named change with the old and new values. Title
 * and MiniHelp come from the active view editor.
 */
using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;

namespace App.Dialogs
{
    internal sealed partial class ReportTableEditor : ReportObjectEditor
    {
        private readonly ReportTable _reportTable;

        /// <summary>
        /// The table whose properties this editor shows and changes; it is not replaced after
        /// construction.
        /// </summary>
        public ReportTableEditor( ReportTable reportTable )
        {
            InitializeComponent();
            _reportTable = reportTable;
        }

        /// <summary>
        /// Null when the table's View matches none of the three view editors.
        /// </summary>
        public override string Title
        {
            get
            {
                return GetActiveView()?.Title;
            }
        }


        public override string MiniHelp
        {
            get
            {
                return GetActiveView()?.MiniHelp;
            }
        }


        public override ReportObject ReportObject
        {
            get
            {
                return _reportTable;
            }
        }

        public override void ShowPropertiesOverride()
        {
            // A missing table is selected by its stored name, and the analysis selector gets no
            // list, only the current name or the None entry.
            if ( _reportTable.IsTableMissing )
            {
                tableSelector.SetTableOnlyTableSelection( GetDataSet().Tables, _reportTable.TableName, null, true, null );
                analysisObjectSelector.SetAnalysisObjects( null, _reportTable.AnalysisObjectName.IsNullOrEmpty() ? Constants.NoneAnalysisObjectName : _reportTable.AnalysisObjectName, false );
            }
            else
            {
                tableSelector.SetTableOnlyTableSelection( GetDataSet().Tables, _reportTable.Table, null, null );

                // None is always first, so selector index 0 means no analysis object; for example,
                // objects A and B give [None, A, B].
                List<string> analysisObjects = new List<string>() { Constants.NoneAnalysisObjectName };
                foreach ( AnalysisObject analysisObject in _reportTable.Table.AnalysisView.AnalysisObjects )
                    analysisObjects.Add( analysisObject.Name );

                analysisObjectSelector.SetAnalysisObjects( analysisObjects, _reportTable.AnalysisObjectName.IsNullOrEmpty() ? Constants.NoneAnalysisObjectName : _reportTable.AnalysisObjectName, false );
            }

            SetShowTitle( _reportTable.ShowTitle );
            SetShowAnnotation( _reportTable.ShowAnnotation );

            // Each view editor is linked to this control and then given its own view of the table.
            tableViewEditor.SetReportObjectUserControl( this );
            tableViewEditor.View = _reportTable.TableView;

            chartViewEditor.SetReportObjectUserControl( this );
            chartViewEditor.View = _reportTable.ChartView;

            crossTableViewEditor.SetReportObjectUserControl( this );
            crossTableViewEditor.View = _reportTable.CrossTableView;

            // Runs last so visibility follows the View that is now set on the table.
            SetChartViewSettingsVisibility();
        }

        /// <summary>
        /// Shows each view editor only when the table's View is of that editor's type, then
        /// refreshes the exportable cross-table view if there is one.
        /// </summary>
        private void SetChartViewSettingsVisibility()
        {
            WpfUtil.SetVisibility( _reportTable.View is ReportTableView, tableViewEditor );
            WpfUtil.SetVisibility( _reportTable.View is ReportChartView, chartViewEditor );
            WpfUtil.SetVisibility( _reportTable.View is ReportCrossTableView, crossTableViewEditor );

            GetExportableCrossTableView()?.UpdateViewState();
            GetExportableCrossTableView()?.UpdateViewInternallyConsistent();
        }

        private void TableSelectionUserControl_SelectionChanged( object sender, System.Windows.Controls.SelectionChangedEventArgs e )
        {
            // Skips selection events raised while the editor is filling its own controls.
            if ( IsSetting() )
                return;

            // Only a change to a different table is recorded, with the old and new table; the
            // table and chart view editors are then told about the new selection.
            if ( SelectedTable != _reportTable.Table )
            {
                HandleReportObjectPropertyChangeNotSetting( Constants.ReplaceTableValueChangeName, _reportTable.Table, SelectedTable );

                tableViewEditor.OnTableSelectionChanged( SelectedTable );
                chartViewEditor.OnTableSelectionChanged( SelectedTable );
            }
        }

        private void AnalysisObjectSelectionUserControl_SelectionChanged( object sender, System.Windows.Controls.SelectionChangedEventArgs e )
        {
            if ( IsSetting() )
                return;

            // One or the other will not be null, can't rely on e.RemovedItems and e.AddedItems
            AnalysisObject currentObject = analysisObjectSelector.SelectedIndex == 0 ? null : _reportTable.Table.AnalysisView.AnalysisObjects.FindByKey( analysisObjectSelector.SelectedValue );

            // A change is also recorded when the stored object is missing, even if the selection
            // looks unchanged, so choosing it again replaces the missing reference.
            if ( currentObject != _reportTable.ActiveAnalysisObject || _reportTable.IsAnalysisObjectMissing )
                HandleReportObjectPropertyChangeNotSetting( Constants.ReplaceAnalysisObjectValueChangeName, _reportTable.ActiveAnalysisObject, currentObject );

            // Runs even when no change was recorded.
            SetChartViewSettingsVisibility();
        }

        private void ShowTitleCheckBox_Checked( object sender, RoutedEventArgs e )
        {
            if ( IsSetting() )
                return;

            // Records only a real change of the flag, passing the old and new values.
            if ( GetShowTitle() != _reportTable.ShowTitle )
                HandleReportObjectPropertyChangeNotSetting( Constants.ReplaceShowTitleValueChangeName, _reportTable.ShowTitle, GetShowTitle() );
        }


        private void ShowFootnotesCheckBox_Checked( object sender, RoutedEventArgs e )
        {
            if ( IsSetting() )
                return;

            // Same rule as the title flag, applied to the annotation flag.
            if ( GetShowAnnotation() != _reportTable.ShowAnnotation )
                HandleReportObjectPropertyChangeNotSetting( Constants.ReplaceShowAnnotationValueChangeName, _reportTable.ShowAnnotation, GetShowAnnotation() );
        }

        private Table SelectedTable
        {
            get
            {
                return tableSelector.GetSelectedTable();
            }
        }


        private bool GetShowTitle()
        {
            // Assumes a two-state check box; IsChecked.Value throws if IsChecked is null.
            return showTitleCheckBox.IsChecked.Value;
        }


        private void SetShowTitle( bool showVariableList )
        {
            showTitleCheckBox.IsChecked = showVariableList;
        }


        private bool GetShowAnnotation()
        {
            return showAnnotationCheckBox.IsChecked.Value;
        }


        private void SetShowAnnotation( bool showAnnotation )
        {
            showAnnotationCheckBox.IsChecked = showAnnotation;
        }

        /// <summary>
        /// Tests the View types in the order table, chart, cross-table, and returns null for any
        /// other view; Title and MiniHelp pass that null on.
        /// </summary>
        public IObjectEditor GetActiveView()
        {
            if ( _reportTable.View is ReportTableView )
                return tableViewEditor;
            if ( _reportTable.View is ReportChartView )
                return chartViewEditor;
            if ( _reportTable.View is ReportCrossTableView )
                return crossTableViewEditor;

            return null;
        }
    }
}
