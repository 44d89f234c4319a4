/*
 * A tool window for filtering, profiling or inspecting one column of the active action's first
 * output. Update reads the table control's active action and column, and shows a message instead
 * of the tabs when the column, the action or its calculated output is missing; otherwise it fills
 * the column list. SetActiveControl picks the IFilterHost behind the selected tab (and, on the
 * values tab, the selected filter type), hooks its FilterApplied event and asks it to load data.
 * _isDataShown tracks which hosts already loaded data for the current column, so revisiting a tab
 * does not reload it; Update and a column change clear it. A filter applied in the active host
 * closes the window, and closing cancels that host's pending work and saves the window position.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.Suggestions;
using Morph.Workflow.Workspace;

namespace Morph.Workflow.FilterProfileColumn
{
    /// <summary>
    /// Interaction logic for FilterProfileColumnWindow.xaml
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    internal partial class FilterProfileColumnWindow : Window
    {
        /// <summary>
        /// Positions of the tabs in tabControl, which callers pass to open a given tab;
        /// TabIndexValues (0) also serves as the first entry of tsFilterType.
        /// </summary>
        public const int TabIndexValues = 0;
        public const int TabIndexProfile = 1;
        public const int TabIndexHistogram = 2;
        public const int TabIndexSuggestions = 3;
        public const int TabIndexMetadata = 4;

        /// <summary>
        /// Host of the visible tab; it receives ShowData and Cancel calls. It stays null until
        /// SetActiveControl runs.
        /// </summary>
        private IFilterHost _activeControl;
        /// <summary>
        /// Per-host flag meaning data was loaded for the current action and column; a missing key
        /// counts as not loaded.
        /// </summary>
        private readonly Dictionary<IFilterHost, bool> _isDataShown = new Dictionary<IFilterHost, bool>();

        public FilterProfileColumnWindow()
        {
            InitializeComponent();

            // The order of these entries matters: SetActiveControl maps indexes 0, 1 and 2 to
            // ctlSelection, ctlSearch and ctlCondition.
            tsFilterType.AddItems(new[]
                                     {
                                         /* Columns containing the selected value(s) */
                                         Localizer.Localize("Columns containing the selected value(s)"),
                                         /* Columns containing the search pattern(s) */
                                         Localizer.Localize("Columns containing the search pattern(s)"),
                                         /* Columns containing the filter condition(s) */
                                         Localizer.Localize("Columns containing the filter condition(s)")
                                     });
        }

        public FilterProfileColumnWindow(WorkspaceTableControl tableControl, int initialTabIndex = TabIndexValues)
            : this()
        {
            ReadSettings();

            // The filter type is set before the tab, and Update runs last, so the active host is
            // chosen before data is loaded for the current column.
            tsFilterType.SelectedIndex = TabIndexValues;
            tabControl.SelectedIndex = initialTabIndex;
            Update(tableControl);
        }

        public WorkspaceTableControl TableControl { get; private set; }
        public ActionBase Action { get; private set; }
        public string ColumnName { get; private set; } = string.Empty;

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Fixes the problem in Windows 10 for WPF apps when +5 mouse buttons exist, where a single click on the left
            // mouse button was interpreted as a double click. UseLayoutRounding => "Whether rendering of this object is
            // aligned to whole pixel boundaries or not.".
            UseLayoutRounding = false;
        }

        protected override void OnActivated(EventArgs e)
        {
            // On activation only the selection control gets keyboard focus; the other hosts keep
            // theirs.
            if (_activeControl is SelectionFilterControl selectionFilterControl)
                selectionFilterControl.Focus();

            base.OnActivated(e);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Stops any background load of the active host so it does not keep running after the
            // window goes away.
            _activeControl?.Cancel();

            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            SaveSettings();

            base.OnClosed(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Close the window on Escape key press
            if (e.Key == Key.Escape)
            {
                Close();
            }

            base.OnKeyDown(e);
        }

        public void Update(WorkspaceTableControl tableControl)
        {
            TableControl = tableControl;
            // With a null tableControl both Action and ColumnName become null, which leads to the
            // "no column" message below.
            Action = TableControl?.ActiveAction;
            ColumnName = TableControl?.ActiveColumnName;

            // Handle messages
            lblMessage.Text = string.Empty;
            _isDataShown.Clear();
            // The checks run in order and the first failing one sets the message; for example, a
            // selected column and action whose output has not been run shows only the third
            // message.
            if (string.IsNullOrEmpty(ColumnName))
                lblMessage.Text = Localizer.Localize("No column is selected. Select a column in the Table view.");
            else if (Action == null)
                lblMessage.Text = Localizer.Localize("No action selected. Select an action in the Lineage view.");
            else if (!MetaDataset.IsCalculated(Action.FirstOutput))
                lblMessage.Text = Localizer.Localize("Action output data is not available. Run the action first.");

            // Show or hide controls based on whether there is a message
            if (string.IsNullOrEmpty(lblMessage.Text))
            {
                // Update column names before showing it in a combobox control
                cboColumnName.SelectionChanged -= cboColumnName_SelectionChanged;
                // The handler is detached while the list is refilled, so that filling it does not
                // select a grid cell and reload data through cboColumnName_SelectionChanged.
                cboColumnName.UpdateItemSource(Action.FirstOutput.Dataset.FieldNames, ColumnName);
                cboColumnName.SelectionChanged += cboColumnName_SelectionChanged;

                WpfUtil.SetVisibility(false, lblMessage);
                WpfUtil.SetVisibility(true, tbColumnName, cboColumnName, tabControl);
            }
            else
            {
                cboColumnName.ClearItemSource();

                WpfUtil.SetVisibility(true, lblMessage);
                WpfUtil.SetVisibility(false, tbColumnName, cboColumnName, tabControl);
            }

            // Runs in both branches; ShowData only acts when an action and an active host exist.
            ShowData();
        }

        private void ShowData()
        {
            if (Action != null && _activeControl != null)
            {
                _activeControl.ShowData(Action, ColumnName);
                // Marks the host as loaded so that SetActiveControl skips it when its tab is
                // revisited for the same column.
                _isDataShown[_activeControl] = true;
            }
        }

        public void ShowAndUpdate(WorkspaceTableControl tableControl, int? selectedTabIndex)
        {
            // The window is shown before the tab is switched, and Update runs afterwards so the
            // host chosen by the tab change receives current data.
            Show();
            // Show the provided tab index first in case the filter type tab control is already open. Then, when trigger
            // the event handler of the tab index control, all data would be up to date.
            if (selectedTabIndex.HasValue)
            {
                tabControl.SelectedIndex = selectedTabIndex.Value;
                // Opening the values tab this way also resets the filter type to the first entry.
                if (selectedTabIndex.Value == TabIndexValues)
                    tsFilterType.SelectedIndex = TabIndexValues;
            }
            Update(tableControl);
        }

        public void UpdateMetaColumnWidth(MetaColumn metaColumn)
        {
            // Only refreshes the width when the metadata tab is showing the given column.
            if (ctlMetadata.MetaColumn == metaColumn)
                ctlMetadata.ShowWidth();
        }

        private void SetActiveControl()
        {
            if (_activeControl != null)
            {
                // The previous host is cancelled and unsubscribed so a late FilterApplied from it
                // cannot close the window, and only one host stays subscribed.
                _activeControl.Cancel();
                // ReSharper disable once DelegateSubtraction
                _activeControl.FilterApplied -= activeControl_FilterApplied;
            }

            if (tabControl.SelectedItem == tbiValues)
            {
                // Exactly one of the three value controls is visible; any index other than 0 or 1
                // falls through to ctlCondition.
                WpfUtil.SetVisibility(tsFilterType.SelectedIndex == 0, ctlSelection);
                WpfUtil.SetVisibility(tsFilterType.SelectedIndex == 1, ctlSearch);
                WpfUtil.SetVisibility(tsFilterType.SelectedIndex == 2, ctlCondition);

                if (tsFilterType.SelectedIndex == 0)
                    _activeControl = ctlSelection;
                else if (tsFilterType.SelectedIndex == 1)
                    _activeControl = ctlSearch;
                else _activeControl = ctlCondition;
            }
            else if (tabControl.SelectedItem == tbiProfile)
            {
                _activeControl = ctlProfile;
            }
            else if (tabControl.SelectedItem == tbiHistogram)
            {
                _activeControl = ctlHistogram;
            }
            else if (tabControl.SelectedItem == tbiSuggestions)
            {
                _activeControl = ctlSuggestions;
            }
            else if (tabControl.SelectedItem == tbiMetadata)
            {
                _activeControl = ctlMetadata;
            }

            // When no tab matches, _activeControl keeps its previous value and is subscribed again
            // here.
            if (_activeControl != null)
            {
                _activeControl.FilterApplied += activeControl_FilterApplied;

                // Loads only when the host has not shown data for the current column yet.
                if (!_isDataShown.ContainsKey(_activeControl) || !_isDataShown[_activeControl])
                    ShowData();
            }
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetActiveControl();
        }

        private void tsFilterType_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetActiveControl();
        }

        /// <summary>
        /// Shows the named column, as picking it in the column list does; a name the list has not changes nothing.
        /// </summary>
        public void SelectColumn(string columnName)
        {
            if (cboColumnName.ContainsItemText(columnName))
                cboColumnName.SelectedValue = columnName;
        }

        private void cboColumnName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ColumnName = cboColumnName.SelectedValue;
            // The grid cell is chosen by the list index, so this relies on the list following the
            // dataset's field order.
            TableControl.TableView.DataGrid.SelectCell(cboColumnName.SelectedIndex);
            // Clearing the flags makes every host reload for the new column, the active one now
            // and the others on their next visit.
            _isDataShown.Clear();
            ShowData();
        }

        private void activeControl_FilterApplied(object sender, EventArgs e)
        {
            // A filter applied by any host ends the window's job.
            Close();
        }

        private void btnRefreshLineage_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the active host even when its flag says it is already shown.
            ShowData();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ReadSettings()
        {
            // Restores the window position and size from the shared configuration entry that
            // SaveSettings writes on close.
            ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.FilterProfileColumnWindowLocationAndSize);
        }

        private void SaveSettings()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, Global.Configuration.FilterProfileColumnWindowLocationAndSize);
        }
    }
}
