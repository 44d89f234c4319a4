/*
 * Hosts a tab control whose pages each hold a filter or profile control implementing
 * IFilterControl, all fed from one action and column name. Update checks that a column name, an
 * action and a calculated first output are present, then either fills the column combo box and
 * shows the tabs or shows only a message. SetActiveControl follows the selected tab (and, on the
 * Values tab, the filter-type switch) to pick one control, and loads its data lazily, with
 * _isDataShown recording which controls are already loaded for the current action and column. When
 * the active control raises FilterApplied, the window closes, and its location and size are read
 * at construction and saved on close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.FilterProfileColumn {
    /// <summary>
    /// FilterProfileColumnWindow enables filtering and also profiling columns.
    /// </summary>
    internal partial class FilterProfileColumnWindow : Window {
        /// <summary>
        /// These values are assigned directly to tabControl.SelectedIndex, so each one selects a
        /// tab by its position.
        /// </summary>
        public const int TabIndexValues = 0;
        public const int TabIndexProfile = 1;
        public const int TabIndexHistogram = 2;
        public const int TabIndexSuggestions = 3;
        public const int TabIndexMetadata = 4;

        /// <summary>
        /// The control of the visible tab; it is the only control subscribed to FilterApplied, and
        /// it stays null until SetActiveControl first runs.
        /// </summary>
        private IFilterControl _activeControl;
        /// <summary>
        /// Per-control flag so that returning to a tab does not reload it; it is cleared whenever
        /// the action or column changes, so each control reloads on its next visit.
        /// </summary>
        private Dictionary<IFilterControl, bool> _isDataShown = new Dictionary<IFilterControl, bool>();

        #region Constructors

        public FilterProfileColumnWindow() {
            InitializeComponent();
            // The order of these choices gives the indexes 0, 1 and 2 that SetActiveControl maps
            // to the selection, search and condition controls.
            this.tsFilterType.AddChoices(new string[] { Localizer.Localize("Selection"), Localizer.Localize("Search"), Localizer.Localize("Condition") });
        }

        public FilterProfileColumnWindow(ActionBase action, string columnName, int initialTabIndex = TabIndexValues) : this() {
            this.ReadSettings();
            this.Action = action;
            this.ColumnName = columnName;
            this.tsFilterType.SelectedIndex = 0;
            this.tabControl.SelectedIndex = initialTabIndex;
            this.Update(this.Action, this.ColumnName);
        }

        #endregion

        #region Properties

        public ActionBase Action { get; set; }

        public string ColumnName { get; set; } = string.Empty;

        #endregion

        #region Protected methods

        /// <summary>
        /// Returns keyboard focus to the selection list whenever the window is activated again.
        /// </summary>
        protected  override void OnActivated(EventArgs e) {
            if (_activeControl is SelectionFilterControl selectionControl) {
                selectionControl.Focus();
            }
            base.OnActivated(e);
        }

        /// <summary>
        /// Stops any load still running in the active control before the window goes away.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e) {
            _activeControl?.CancelAsync();
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e) {
            this.SaveSettings();
            base.OnClosed(e);
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                this.Close();
            }
            base.OnKeyDown(e);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The checks run in order and the first failure sets the message, so a missing column name
        /// is reported even when the action is also null.
        /// </summary>
        public void Update(ActionBase action, string columnName) {
            this.Action = action;
            this.ColumnName = columnName;
            this.lblMessage.Text = string.Empty;
            _isDataShown.Clear();

            if (string.IsNullOrEmpty(this.ColumnName)) {
                this.lblMessage.Text = Localizer.Localize("Specify column name to filter or profile.");
            } else if (this.Action == null) {
                this.lblMessage.Text = Localizer.Localize("Specify an action to filter or profile.");
            } else if (!MetaDataset.IsCalculated(this.Action.FirstOutput)) {
                this.lblMessage.Text = Localizer.Localize("First output table should be calculated to filter or profile. Click on Go to calculate.");
            }

            if (string.IsNullOrEmpty(this.lblMessage.Text)) {
                // must clear out the event handler while setting the initial value
                this.cboColumnName.SelectionChanged -= cboColumnName_SelectionChanged;
                // FieldNames comes from the first output cast to MetaDataset, which the calculated
                // check above has just approved.
                this.cboColumnName.ResetItems(((MetaDataset)this.Action.FirstOutput).Dataset.FieldNames, columnName, false);
                this.cboColumnName.SelectionChanged += cboColumnName_SelectionChanged;

                WpfUtil.SetVisibility(false, this.lblMessage);
                WpfUtil.SetVisibility(true, this.tbColumnName, this.cboColumnName, this.tabControl);
            } else {
                this.cboColumnName.Clear();

                WpfUtil.SetVisibility(true, this.lblMessage);
                WpfUtil.SetVisibility(false, this.tbColumnName, this.cboColumnName, this.tabControl);
            }

            // Runs in both branches: ShowData checks only Action and _activeControl, so with an
            // empty column name the active control still receives that empty name.
            this.ShowData();
        }

        /// <summary>
        /// If no control is active yet, nothing loads and no flag is set, so SetActiveControl loads
        /// the control later.
        /// </summary>
        private void ShowData() {
            if (this.Action != null && _activeControl != null) {
                _activeControl.ShowData(this.Action, this.ColumnName);
                _isDataShown[_activeControl] = true;
            }
        }

        /// <summary>
        /// A null tab index keeps the current tab; choosing the Values tab also resets the filter
        /// type to Selection. Update then clears the flags, so the active control reloads.
        /// </summary>
        public void ShowAndUpdate(ActionBase action, string columnName, int? selectedTabIndex) {
            this.Show();
            this.Action = action;
            this.ColumnName = columnName;

            if (selectedTabIndex.HasValue) {
                this.tabControl.SelectedIndex = selectedTabIndex.Value;
                if (selectedTabIndex.Value == TabIndexValues) {
                    this.tsFilterType.SelectedIndex = 0;
                }
            }

            this.Update(this.Action,  this.ColumnName);
        }

        public void UpdateMetaColumnWidth(MetaColumn metaColumn) {
            // The width is refreshed only when the metadata control shows this same MetaColumn, as
            // compared with ==.
            if (this.ctlMetadata.MetaColumn == metaColumn) {
                ctlMetadata.ShowWidth();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The previous control is cancelled and unsubscribed first, so a late FilterApplied from a
        /// hidden control cannot close the window. If no tab matches, the previous control stays
        /// active and is subscribed again.
        /// </summary>
        private void SetActiveControl() {
            if (_activeControl != null) {
                _activeControl.CancelAsync();
                _activeControl.FilterApplied -= this.activeControl_FilterApplied;
            }

            if (this.tabControl.SelectedItem == this.tbiValues) {
                // Exactly one of the three Values-tab controls is visible, matching the switch
                // index.
                WpfUtil.SetVisibility(this.tsFilterType.SelectedIndex == 0, this.ctlSelection);
                WpfUtil.SetVisibility(this.tsFilterType.SelectedIndex == 1, this.ctlSearch);
                WpfUtil.SetVisibility(this.tsFilterType.SelectedIndex == 2, this.ctlCondition);

                if (this.tsFilterType.SelectedIndex == 0) {
                    _activeControl = this.ctlSelection;
                } else if (this.tsFilterType.SelectedIndex == 1) {
                    _activeControl = this.ctlSearch;
                } else {
                    _activeControl = this.ctlCondition;
                }
            } else if (this.tabControl.SelectedItem == this.tbiProfile) {
                _activeControl = this.ctlProfile;
            } else if (this.tabControl.SelectedItem == this.tbiHistogram) {
                _activeControl = this.ctlHistogram;
            } else if (this.tabControl.SelectedItem == this.tbiSuggestions) {
                _activeControl = this.ctlSuggestions;
            } else if (this.tabControl.SelectedItem == this.tbiMetadata) {
                _activeControl = this.ctlMetadata;
            }

            if (_activeControl != null) {
                _activeControl.FilterApplied += this.activeControl_FilterApplied;
                // A control missing from the dictionary counts as not yet loaded.
                if (!_isDataShown.ContainsKey(_activeControl) || !_isDataShown[_activeControl]) {
                    this.ShowData();
                }
            }
        }

        // control event handlers

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            this.SetActiveControl();
        }

        private void tsFilterType_SelectedIndexChanged(object sender, EventArgs e) {
            this.SetActiveControl();
        }

        private void cboColumnName_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Changing the column invalidates every control, but only the active one reloads now;
            // the others reload when their tab is next selected.
            this.ColumnName = this.cboColumnName.SelectedValue;

            // reset data flags when a new column name is specified
            _isDataShown.Clear();

            // reload data
            this.ShowData();
        }

        private void activeControl_FilterApplied(object sender, EventArgs e) {
            // A control that has applied its filter ends the window's job.
            this.Close();
        }

        private void btnRefreshLineage_Click(object sender, RoutedEventArgs e) {
            // Reloads the active control even if its flag says its data is already shown.
            this.ShowData();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void ReadSettings() {
            // Position and size are kept in one shared configuration entry, which SaveSettings
            // writes back on close.
            ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.FilterProfileColumnWindowLocationAndSize);
        }

        private void SaveSettings() {
            ConfigurationUtil.SaveWindowLocationAndSize(this, Global.Configuration.FilterProfileColumnWindowLocationAndSize);
        }

        #endregion
    }
}
