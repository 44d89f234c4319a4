/*
 * A properties page for a model chart, where the user picks a source table and edits the chart's
 * core settings in an embedded core-properties control. ShowProperties loads the chart into the
 * controls and keeps a snapshot of its core in _prevChartCore. GetPropertyChanges compares the
 * controls against the chart and that snapshot; its result enables the Apply and Revert buttons,
 * decides whether leaving the page prompts to apply or revert, and drives Apply.
 * _isShowingProperties mutes the change handlers while the controls are being filled. Apply
 * validates, writes back to the chart, hands the change set to ChartControl, adds the chart to the
 * report tabs and returns to the overview.
 */
using AnalysisPanel;
using Morph.Charting;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.CSContracts.Util.WPF.CueBanner;
using Morph.CSContracts.Util.WPF.Validation;
using Morph.CSContracts;
using Morph.FSContracts;
using Morph.Server.Sdk;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Morph.Charting
{
    internal partial class ModelChartPropertiesControl : ChartPropertiesPageBase
    {
        /// <summary>
        /// Baseline copy of the chart core taken in ShowProperties. It is used both to detect core
        /// edits and to judge whether those edits are only visual.
        /// </summary>
        private ChartCore _prevChartCore = null;
        /// <summary>
        /// True while ShowProperties fills the controls, so the selection and property handlers
        /// skip recomputing commands and reloading the core partway through the fill.
        /// </summary>
        private bool _isShowingProperties = false;
        /// <summary>
        /// Calls HandleCorePropertyChanged when the core control changes. It is disabled around
        /// ShowProperties and enabled again afterwards.
        /// </summary>
        private PropertyChangeNotifier _propertyChangedHandler;

        public ModelChartPropertiesControl(ChartWorkspaceControl chartControl)
        {
            InitializeComponent();
            SizeChanged += new SizeChangedEventHandler(control_SizeChanged);
            ChartControl = chartControl;
            ctlCoreProperties.CustomColors = Global.Configuration.CustomColors;
            _propertyChangedHandler = new PropertyChangeNotifier(new Charting.ChartCorePropertiesControl[] { ctlCoreProperties }, HandleCorePropertyChanged);
            InitializeHeader();
        }

        public ChartWorkspaceControl ChartControl { get; private set; }

        private void control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Resize();
        }

        #region Title

        private void InitializeHeader()
        {
            imgImage.Source = ActionImages.GetImageSource(ModelChart.Action);
            tbMiniHelp.Text = ActionImages.GetMiniHelp(ModelChart.Action);
            UpdateTitle();
        }

        public void UpdateTitle()
        {
            tbTitle.Text = "Properties of chart \"" + ModelChart.Name + "\"";
        }

        #endregion

        private void Resize()
        {
            try
            {
                // Nothing is sized before the control has a height, because the available space
                // would be zero.
                if (this.ActualHeight > 0)
                {
                    // http://stackoverflow.com/a/11047716
                    System.Windows.FrameworkElement fw = scrollViewer.Content as System.Windows.FrameworkElement;
                    if (fw == null) { return; }
                    // Layout is forced first so that DesiredSize reflects the current content
                    // before it is measured.
                    fw.UpdateLayout();
                    double avail = this.ActualHeight
                                - gridTitle.ActualHeightWithMargins()
                                - ctlNote.ActualHeightWithMargins()
                                - btnBack.ActualHeightWithMargins()
                                - pnlCommands.ActualHeightWithMargins();
                    // The viewer is sized to its content plus 2, capped at the available space.
                    // For example, 300 available and 350 desired gives 300 with scrolling, while
                    // 120 desired gives 122; a negative available height is treated as 0.
                    double desired = fw.DesiredSize.Height + 2;
                    if (avail < 0) { avail = 0; }
                    if (desired > avail) { desired = avail; }
                    scrollViewer.Height = desired;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged rather than rethrown, because this runs from the SizeChanged
                // handler.
                Loggers.Ui.Error(ex, "Error during ModelChart properties resize.");
            }
        }

        public override void Refresh()
        {
            ShowProperties();
            if (ModelChart != null)
            {
                // The note is loaded here because ShowProperties does not touch ctlNote.
                ctlNote.Note = ModelChart.Note;
            }
        }

        public void ShowProperties()
        {
            _isShowingProperties = true;
            // Notifications are disabled so that filling the core control does not trigger command
            // updates.
            if (_propertyChangedHandler != null) { _propertyChangedHandler.Disable(); }

            lblPrevalidation.Text = "To use this chart type, at least one table must\r\nhave a column of type " + ModelAnalysis().TypeName + ".";

            // The hint is visible only when the analysis has no tables at all.
            WpfUtil.SetVisibility(ModelAnalysis().Tables.Count == 0, lblPrevalidation);

            // When the chart names a source table but holds no table object, the combo is asked to
            // select by that name; otherwise it selects the chart's table object.
            if (!string.IsNullOrEmpty(ModelChart.SourceTableName) && ModelChart.SourceTable == null)
            {
                cboSourceTable.SelectItem(ModelAnalysis().Tables, ModelChart.SourceTableName, null, true, null);
            }
            else
            {
                cboSourceTable.SelectItem(ModelAnalysis().Tables, ModelChart.SourceTable, null, null);
            }

            // Two separate clones are taken. One is the untouched baseline, and the control edits
            // the other, so the chart's own core changes only in Apply.
            _prevChartCore = ModelChart.Core.Clone();
            ctlCoreProperties.Initialize(ModelChart.Core.Clone(), ChartControl.Action.FirstInput);
            ctlCoreProperties.ShowProperties();

            if (_propertyChangedHandler != null) { _propertyChangedHandler.Enable(); }

            _isShowingProperties = false;
            // Run after the flag is cleared, so the buttons reflect the freshly loaded state.
            SetAvailabilityOfCommands();
        }

        private PropertyChangeList GetPropertyChanges()
        {
            PropertyChangeList changes = new PropertyChangeList(ModelChart);

            // Tables are compared by reference, so only a different table object counts as a
            // change.
            if( SourceTable != ModelChart.SourceTable )
            {
                changes.Add(nameof(ModelChart.SourceTable), ModelChart.SourceTable, SourceTable);
            }

            if (ctlCoreProperties.HasPropertyChanges(_prevChartCore))
            {
                changes.Add(ModelChart, nameof(ModelChart.Core), _prevChartCore, ctlCoreProperties.ChartCore);
            }

            return changes;
        }

        private void HandleCorePropertyChanged(EventArgs e)
        {
            if (!_isShowingProperties)
            {
                SetAvailabilityOfCommands();
            }
        }

        public override bool Apply()
        {
            PropertyChangeList changes = GetPropertyChanges();

            // With no changes, nothing is validated or written, and the call reports success.
            if (!changes.AnyChanges()) { return true; }

            // A failed validation returns false and leaves the chart unchanged, so the page stays
            // open.
            if (!cboSourceTable.ValidateSelectedItem("Choose the source table.")) { return false; }
            if (!ctlCoreProperties.Validate()) { return false; }

            ModelChart.SourceTable = SourceTable;

            // The control applies its edits before ChartCore is read, so the chart receives the
            // control's final core.
            ctlCoreProperties.Apply();
            ModelChart.Core = ctlCoreProperties.ChartCore;

            // The change set is marked as edited only when the source table is unchanged and the
            // core differences are only visual; any table switch gives false.
            changes.SetIsEdited(!changes.Any(x => x.PropertyName == nameof(ModelChart.SourceTable)) &&
                                _prevChartCore.HasOnlyVisualChanges(ctlCoreProperties.ChartCore));

            ChartControl.HandleChangeSet(changes, false, false);
            GetMainWindow().ReportTabControl.Add(ChartControl.GetChart());
            GoBack();
            return true;
        }

        public override void Revert(bool showProperties = true)
        {
            ShowProperties();
            // The controls are reloaded from the chart, which discards their edits, and then the
            // chart's action is flagged as edited.
            ChartControl.GetChart().Action.IsEdited = true;
            SetAvailabilityOfCommands();
        }

        /// <summary>
        /// Returns null when nothing changed. Otherwise it returns the dialog's answer, where false
        /// is treated by btnBack_Click as a cancel.
        /// </summary>
        public override bool? AllowSelectionChange(bool showPropertiesOnRevert)
        {
            PropertyChangeList changes = GetPropertyChanges();
            if (changes.AnyChanges())
            {
                return ApplyRevertDialog.ShowApplyRevertDialog(this, showPropertiesOnRevert);
            }
            else
            {
                return null;
            }
        }

        private void GoBack()
        {
            // In analysis mode nothing happens here, and the back button is hidden as well.
            if (!DisableOverview)
            {
                GetAnalysisTree().SelectModelObject(null);
                GetAnalysisTree().ShowOverview();
            }
        }

        private void SetAvailabilityOfCommands()
        {
            PropertyChangeList changes = GetPropertyChanges();
            // Both buttons are enabled exactly when there are pending changes.
            btnApply.IsEnabled = changes.AnyChanges();
            btnRevert.IsEnabled = changes.AnyChanges();
        }

        public override void SwitchToAnalysisMode()
        {
            SetVisibilityOfBackButton();
        }

        public override void SwitchFromAnalysisMode()
        {
            SetVisibilityOfBackButton();
        }

        public void SelectTabByObject(object obj)
        {
            ctlCoreProperties.SelectTabByObject(obj);
        }

        public Morph.CSContracts.Chart ModelChart
        {
            get
            {
                if (ChartControl == null)
                {
                    return null;
                }
                // Returns null when no chart control is set; otherwise the workspace's model
                // object is cast to a chart.
                return (Morph.CSContracts.Chart)ChartControl.ModelObject;
            }
        }

        private void SetVisibilityOfBackButton()
        {
            WpfUtil.SetVisibility(!DisableOverview, btnBack);
        }

        private bool DisableOverview
        {
            // The overview is disabled whenever the main window is in analysis mode.
            get { return GetMainWindow().AnalysisMode; }
        }

        private Table SourceTable
        {
            get { return cboSourceTable.SelectedObject(); }
        }

        #region Events

        private void cboSourceTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isShowingProperties)
            {
                SetAvailabilityOfCommands();

                // Update the core (to pull in new column names).
                if (SourceTable != null && SourceTable.LastAction != null)
                {
                    // Pointing the core at the new table's last output lets its column lists
                    // follow that table. With no table or no last action, the previous dataset is
                    // kept.
                    ctlCoreProperties.MetaDataset = SourceTable.LastAction.FirstOutput;
                }
                ctlCoreProperties.ShowProperties();
            }
        }

        private void ctlCoreProperties_PropertyChanged(object sender, EventArgs e)
        {
            if (!_isShowingProperties)
            {
                SetAvailabilityOfCommands();
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Ask about edits.
            bool? allowSelectionChange = AllowSelectionChange(showPropertiesOnRevert: false);
            // Both null (no changes) and true continue on to GoBack.
            if( allowSelectionChange == false )
            {
                // They canceled.
                return;
            }

            GoBack();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            Apply();
        }

        private void btnRevert_Click(object sender, RoutedEventArgs e)
        {
            Revert(true);
        }

        private void ctlNote_NoteChanged(object sender, ValueChangingEventArgs e)
        {
            // Save undo.
            ActionHistory2.AddUndoAction(new NoteChangeAction(ModelChart, ModelChart.Note, ctlNote.Note));

            // Save note.
            ModelChart.Note = ctlNote.Note;
        }

        #endregion
    }
}
