/*
 * Searches for actions that read or write a column name and lists them in a grouped grid, then
 * passes the chosen action to the main window. The search box text serves as the column name, and
 * the mode selector picks read or write actions. Saved window placement and grid column widths are
 * restored on construction and written back on close. An action is executed through the Execute
 * button, the Return key in the grid, or item activation, and all three use the grid's current
 * selection.
 */
#pragma warning disable 1591

namespace App.Views {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Configuration;
    using Morph.FindActions;
    
    
    /// <summary>
    /// FindActionsWindow
    /// </summary>
    internal sealed partial class FindActionsWindow : System.Windows.Window {
        
        /// <summary>
        /// FindActionsWindow
        /// </summary>
        public FindActionsWindow(string e) {
            // This must run first, because the grid, search box and buttons used below are created
            // by it.
            this.InitializeComponent();
            InitializeGrid();
            LoadSettings();
            this.SearchBox.Focus();
            // A null or empty argument leaves the box empty and skips the search. Text that is
            // only whitespace is set, but RunSearch then returns at once.
            if (!string.IsNullOrEmpty(e)) {
                this.ColumnName = e;
                RunSearch();
            }
        }
        
        /// <summary>
        /// The window is shown before the search runs. A blank name leaves the grid's previous
        /// results in place, because RunSearch returns without calling ShowActions.
        /// </summary>
        public void ShowWithColumnName(string e) {
            Show();
            ColumnName = e;
            RunSearch();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Placement and column widths are saved before the base close handling runs.
            SaveSettings();
            base.OnClosed(e);
        }

        private void RunButton_Click(object e, System.Windows.RoutedEventArgs s) {
            RunSearch();
        }
        
        private void ExecuteButton_Click(object e, System.Windows.RoutedEventArgs s) {
            ExecuteSelectedAction();
        }
        
        private void CloseButton_Click(object e, System.Windows.RoutedEventArgs s) {
            this.Close();
        }

        private void InitializeGrid()
        {
            this.ResultsGrid.SetItemType(typeof(FindActionsListItem));
            this.ResultsGrid.AddColumn(StringResources.Get(1620330495), StringResources.Get(1620330495), 240.0D);
            this.ResultsGrid.AddColumn(StringResources.Get(1620360165), StringResources.Get(1620347195), 100.0D);
            this.ResultsGrid.AddColumn(StringResources.Get(1620371916), StringResources.Get(1620421916), 150.0D);
            this.ResultsGrid.SetGroupColumns(new string[] { StringResources.Get(1620401638) });
            this.ResultsGrid.OnSelectionChanged(new Action(UpdateExecuteButton));
            // The activated index is ignored, so the current selection decides which action runs.
            this.ResultsGrid.OnItemActivated(new Action<int>((e) => { ExecuteSelectedAction(); }));
        }
        
        public void RunSearch() {
            // This is the same blank test that disables RunButton. The grid is left unchanged when
            // the name is blank.
            if (string.IsNullOrWhiteSpace(ColumnName)) {
                return;
            }

            // Index 0 gives read actions. Any other index, including -1 when nothing is selected,
            // gives write actions.
            var actions = this.SearchModeSelector.SelectedIndex == 0
                ? ModuleHelper.GetReadActions(AppContext2.GetSolutionManager(), ColumnName)
                : ModuleHelper.GetWriteActions(AppContext2.GetSolutionManager(), ColumnName);
            
            ShowActions(actions);
        }
        
        /// <summary>
        /// No separate field holds the name; it is the search box text. Setting it therefore raises
        /// TextChanged, which refreshes RunButton.
        /// </summary>
        public string ColumnName {
            get {
                return this.SearchBox.Text;
            }
            set {
                this.SearchBox.Text = value;
            }
        }
        
        private void ExecuteSelectedAction()
        {
            // The items the grid receives in this file are FindActionsListItem objects, so the
            // cast matches them. With no selection, nothing happens.
            var action = (FindActionsListItem) this.ResultsGrid.GetSelectedItem();
            if (action != null)
            {
                AppContext2.GetMainWindow().SelectAction(action.Action);
            }
        }

        private void ShowActions(List<ActionBase> actions)
        {
            var list = new List<FindActionsListItem>();
            foreach (var action in actions)
            {
                // The note has one substring replaced by another for display. The action itself is
                // kept in the item so that ExecuteSelectedAction can hand it back.
                var selectionAction = new FindActionsListItem(
                    ActionQuery.GetIcon(action), action.LongDisplayName, action.Table.Name, action.Note.Replace(StringResources.Get(1620360743), StringResources.Get(1620355980)), action);
                list.Add(selectionAction);
            }
            // The new list replaces the grid's items, so an empty result empties the grid.
            this.ResultsGrid.SetItems(list);
        }

        private void SearchBox_TextChanged(object e, TextChangedEventArgs s) {
            this.RunButton.IsEnabled = !string.IsNullOrWhiteSpace(ColumnName);
        }
        
        private void SearchBox_KeyDown(object e, KeyEventArgs s) {
            // Return runs the search even while RunButton is disabled; the blank check in
            // RunSearch covers that case.
            if (s.Key == Key.Return) {
                RunSearch();
            }
        }

        private void UpdateExecuteButton()
        {
            // This is registered as the grid's selection-changed callback in InitializeGrid.
            this.ExecuteButton.IsEnabled = this.ResultsGrid.GetSelectedItem() != null;
        }
        
        private void ResultsGrid_KeyDown(object e, KeyEventArgs s) {
            if (s.Key == Key.Return) {
                ExecuteSelectedAction();
            }
        }

        private void LoadSettings()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, AppContext2.GetConfigurationService().FindActionsWindowLocationAndSize, true);
            GridColumnWidths.Init(this.ResultsGrid, AppContext2.GetConfigurationService().FindActionsWindowColumnWidths);
        }

        private void SaveSettings()
        {
            // These are the same configuration entries that LoadSettings reads, so the next window
            // opens with this size, position and column widths.
            ConfigurationUtil.SaveWindowLocationAndSize(this, AppContext2.GetConfigurationService().FindActionsWindowLocationAndSize);
            GridColumnWidths.Exit(this.ResultsGrid, AppContext2.GetConfigurationService().FindActionsWindowColumnWidths);
        }
    }
}

#pragma warning restore 1591
