/*
 * Lets the user choose where a dataset goes: an existing table from the module, a new empty group,
 * or a new group with a typed name. The owner supplies the dataset and an optional analysis view
 * through the setters, and later calls TryCreateSandbox, which takes the new-group or
 * existing-table path from the radio buttons. Both paths switch the main window to the workflow
 * editor, hand the converted dataset to the work area and navigate to an action. Selection changes
 * raise Changed, and a double click on a table raises Accepted.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class TableSandboxPicker : UserControl
    {
        /// <summary>
        /// Set by the owner before TryCreateSandbox, which converts it for either path.
        /// </summary>
        IDataset _dataset;
        /// <summary>
        /// Optional; only the new-group path uses it, passing a clone or null.
        /// </summary>
        AnalysisView _analysisFilter;

        public TableSandboxPicker()
        {
            InitializeComponent();

            // The order matters: the selection step reads the list count filled here, and
            // RefreshControls reads the radio state that the selection step sets.
            RefreshTablesList();
            RefreshSelectionControls();
            RefreshControls();

        }

        public IDataset GetDataset()
        {
            return _dataset;
        }
        public void SetDataset(IDataset dataset)
        {
            _dataset = dataset;
        }
        public AnalysisView GetAnalysisView()
        {
            return _analysisFilter;
        }
        public void SetAnalysisView(AnalysisView analysisFilter)
        {
            _analysisFilter = analysisFilter;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Pre-fills the name box with the module's suggested name, so a custom name starts
            // from a usable default.
            NewGroupName.Text = Global.WorkArea.Module.GetNewGroupName();
        }
        private void TablesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RaiseChanged();
        }
        private void UsedGroupButton_Checked(object sender, RoutedEventArgs e)
        {
            RefreshControls();
        }
        private void EmptyGroupButton_Checked(object sender, RoutedEventArgs e)
        {
            RefreshControls();
        }
        private void NewGroupButton_Checked(object sender, RoutedEventArgs e)
        {
            RefreshControls();
        }
        private void NewGroupName_GotFocus(object sender, RoutedEventArgs e)
        {
            // Typing a name implies the custom-name choice, so focusing the box checks that radio
            // without an extra click.
            customNameRadio.IsChecked = true;
        }

        private void RefreshTablesList()
        {
            // Clears first so a repeated call rebuilds the list instead of appending duplicates.
            tableList.Items.Clear();
            var tables = TableActions.GetSortedTables(Global.WorkArea.Module);
            if (tables.Any())
            {
                foreach (var table in tables)
                {
                    tableList.Items.Add(table);
                }
            }
        }

        private void RefreshSelectionControls()
        {
            var hasTables = tableList.Items.Count > 0;
            statusText.Text = hasTables ? "" : "";
            WpfUtil.SetVisibility(hasTables, useTableRadio, tableList);
            // With no tables the list row collapses to zero height, and the star height lets the
            // list fill the remaining space otherwise.
            listRow.Height = hasTables ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            // Picks a default choice: an existing table when any exist, otherwise the empty new
            // group.
            if (hasTables)
            {
                useTableRadio.IsChecked = true;
                return;
            }
            emptyRadio.IsChecked = true;
        }

        private void RefreshControls()
        {
            // The table list is only usable for the existing-table choice, and the name box only
            // when a new group with a custom name is chosen.
            WpfUtil.EnableControls(!IsNewSandboxSelected(), tableList);
            WpfUtil.EnableControls(IsNewSandboxSelected() && IsCustomNameSelected(), NewGroupName);
            WpfUtil.EnableControls(tableList.Items.Count > 0, useTableRadio);
        }

        /// <summary>
        /// Returns false when nothing was done or an exception was handled. The owner can use this
        /// to keep the picker open.
        /// </summary>
        public bool TryCreateSandbox()
        {
            if (IsNewSandboxSelected())
            {
                return ApplyNewGroup();
            }
            return ApplyExistingGroup();
        }
        private bool ApplyNewGroup()
        {
            try
            {
                // The wait cursor is reset on both the success and the exception path so it is
                // never left on.
                Mouse.OverrideCursor = Cursors.Wait;
                // this allows sandbox action to be visible, but also reverts to workflow control view 
                if (Global.MainWindow.AppMode != AppMode.WorkflowEditor)
                {
                    Global.MainWindow.AppMode = AppMode.WorkflowEditor;
                    Global.WorkflowAppControl.HideHomeScreen(true);
                }

                var dataset = ContractsUtil.IDatasetToDataset(_dataset);

                // Passes an empty name unless the custom-name radio is checked. GetSandboxName
                // trims the text, so "  Q3 " becomes "Q3".
                var action = Global.WorkArea.AddSandbox(dataset, _analysisFilter?.Clone(), IsCustomNameSelected()
                    ? GetSandboxName()
                    : string.Empty);

                if (action != null)
                {
                    Global.WorkArea.NavigateToAction(action);
                }

                Mouse.OverrideCursor = null;

                return true;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;

                Global.HandleException(ex, "Unable to select group");
                return false;
            }
        }
        private bool ApplyExistingGroup()
        {
            try
            {
                var table = tableList.SelectedItem as Table;

                // Returns before the wait cursor is set, so this early exit has nothing to reset.
                if (table == null)
                {
                    MessageDialogs.ShowInformation("No group selected", Window.GetWindow(this));
                    return false;
                }

                Mouse.OverrideCursor = Cursors.Wait;

                // this allows sandbox action to be visible, but also reverts to workflow control view 
                if (Global.MainWindow.AppMode != AppMode.WorkflowEditor)
                {
                    Global.MainWindow.AppMode = AppMode.WorkflowEditor;
                    Global.WorkflowAppControl.HideHomeScreen(true);
                }

                var dataset = ContractsUtil.IDatasetToDataset(_dataset);

                var sandbox = Global.WorkArea.SendToSandbox(table.Name, dataset);

                if (sandbox != null)
                {
                    // Navigates to the table's SourceAction, not to the returned sandbox, and only
                    // when SendToSandbox returned a non-null sandbox.
                    Global.WorkArea.NavigateToAction(table.SourceAction);
                }

                Mouse.OverrideCursor = null;

                return true;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;

                Global.HandleException(ex, "Unable to select existing group");
                return false;
            }
        }

        public string GetSandboxName()
        {
            return NewGroupName.Text.Trim();
        }
        public void SetSandboxName(string name)
        {
            NewGroupName.Text = name;
        }
        public bool IsNewSandboxSelected()
        {
            // Both the empty and the custom-name radios mean a new group, and the custom-name
            // radio also means a name is taken from the box.
            return emptyRadio.IsChecked.Value || customNameRadio.IsChecked.Value;
        }
        public bool IsCustomNameSelected()
        {
            return customNameRadio.IsChecked.Value;
        }

        public event EventHandler Changed;

        /// <summary>
        /// Raised by a double click on a table: the owner sends the dataset to it.
        /// </summary>
        public event EventHandler Accepted;

        private void TablesList_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (tableList.SelectedItem is Table)
            {
                // Forces the existing-table choice so that a TryCreateSandbox called by the
                // Accepted handler takes ApplyExistingGroup.
                useTableRadio.IsChecked = true;
                Accepted?.Invoke(this, EventArgs.Empty);
            }
        }
        protected void RaiseChanged()
        {
            // Null when no handler is attached, so the check avoids raising on an empty event.
            if (Changed != null)
            {
                Changed(this, new EventArgs());
            }
        }
    }
}
