/*
 * Shows a popup list of data connectors from one of two sources: the project's embedded connectors
 * or the shared repository collection. Initialize copies both sources into private lists once,
 * picks the starting source and shows the list. After that, changes to the location combo or the
 * filter text rebuild the visible rows from those copies. Pressing Enter passes the selected row
 * index to ItemClickCallback, and GetDataConnector turns that index back into a connector.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataConnectors;

namespace Morph.Capabilities.UseDataConnector
{
    internal partial class UseDataConnectorPopup
    {
        private Project _proj;
        private readonly List<DataConnectorBase> _embeddedDataConnectors = new();
        private readonly List<DataConnectorBase> _sharedDataConnectors = new();
        /// <summary>
        /// True only while Initialize runs, so that setting the combo and filter there does not
        /// make their change handlers rebuild the list; Initialize shows the list once itself.
        /// </summary>
        private bool _isInitializing;

        public UseDataConnectorPopup()
        {
            InitializeComponent();
        }

        public void Initialize(Project proj)
        {
            _isInitializing = true;

            _proj = proj;
            GetDataConnectors(_proj);

            // Index 0 means Shared and 1 means Local (see Location), so a popup with no shared
            // connectors opens on the project's own list.
            cboLocation.SelectedIndex = _sharedDataConnectors.Count > 0 ? 0 : 1;

            Filter = string.Empty;
            ShowDataConnectors(Location, Filter);

            lvwDataConnectors.FocusGrid();

            _isInitializing = false;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Add();
        }

        private void btnManage_Click(object sender, RoutedEventArgs e)
        {
            Manage();
        }

        private void cboLocation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isInitializing)
            {
                ShowDataConnectors(Location, Filter);
                lvwDataConnectors.FocusGrid();
            }
        }

        private void ctlFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_isInitializing)
            {
                ShowDataConnectors(Location, Filter);
            }
        }

        private void lvwDataConnectors_KeyUp(object sender, KeyEventArgs e)
        {
            // ReSharper disable once ConvertIfStatementToSwitchStatement
            if (e.Key == Key.Enter)
            {
                // The index refers to the rows currently shown, after filtering, not to a position
                // in either source list.
                ItemClickCallback?.Invoke(lvwDataConnectors.GetSelectedIndex());
            }
            else if (e.Key == Key.Escape)
            {
                ClosePopup();
            }
        }

        private void lvwDataConnectors_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking an empty list closes the popup, since there is nothing to pick.
            if (lvwDataConnectors.GetRowCount() == 0)
            {
                ClosePopup();
            }
        }

        #region Private Properties

        private string Location
        {
            // Any index other than 0, including -1 when nothing is selected, reads as Local.
            get => cboLocation.SelectedIndex == 0 ? ProgramText.Shared : ProgramText.Local;
            set => cboLocation.SelectedIndex = value == ProgramText.Shared ? 0 : 1;
        }

        private string Filter
        {
            // Trimmed, so text made only of whitespace counts as no filter.
            get => ctlFilter.Text.Trim();
            set => ctlFilter.Text = value;
        }

        #endregion Private Properties

        #region Private Methods

        private void ClosePopup()
        {
            IsOpen = false;
        }

        private void Add()
        {
            // Creation goes no further unless this check returns true.
            if (!DataConnectorRepositoryManager.CheckPassword(null))
            {
                return;
            }

            var items = DataConnectorRegistry.GetEditableConnectors();

            // With one editable connector type the create dialog opens directly; with several a
            // chooser opens first; a null or empty list opens nothing.
            if (items.Count == 1)
            {
                DataConnectorEditDialog.ShowCreateDialog(items[0], Window.GetWindow(this));
            }
            else
            {
                if (!CollectionUtil.IsListNullOrEmpty(items))
                {
                    AddDataConnectorDialog.ShowDialog(items, string.Empty, Window.GetWindow(this));
                }
            }
        }

        private void Manage()
        {
            DataConnectorsDialog.ShowDataConnectorsDialog(Window.GetWindow(this));
        }

        #endregion Private Methods

        #region Internal Members

        public Action<int> ItemClickCallback
        {
            get => lvwDataConnectors.GetRowActionHandler();
            set => lvwDataConnectors.SetRowActionHandler(value);
        }

        /// <summary>
        /// The index must fall within the currently displayed rows; nothing here checks the bounds.
        /// </summary>
        public DataConnectorBase GetDataConnector(int index)
        {
            var items = lvwDataConnectors.GetItems();
            return items[index].DataConnector;
        }

        /// <summary>
        /// Both lists are cleared before filling, so calling Initialize again does not duplicate
        /// entries; a null project leaves the embedded list empty.
        /// </summary>
        private void GetDataConnectors(Project proj)
        {
            _embeddedDataConnectors.Clear();
            _sharedDataConnectors.Clear();

            if (proj != null)
            {
                foreach (var dataConnector in proj.DataConnectors)
                {
                    _embeddedDataConnectors.Add(dataConnector);
                }
            }

            foreach (var dataConnector in DataConnectorRepositoryManager.SafeGetDataConnectorCollection())
            {
                _sharedDataConnectors.Add(dataConnector);
            }
        }

        public void ShowDataConnectors(string location, string filter)
        {
            var items = new List<UseDataConnectorListItem>();

            var listDataConnectors = location == ProgramText.Shared
                ? _sharedDataConnectors
                : _embeddedDataConnectors;

            foreach (var dataConnector in listDataConnectors)
            {
                // Matches case-insensitive substrings of Name or DisplayName; for example, filter
                // "sql" keeps a connector whose DisplayName is "MySQL Orders".
                if (string.IsNullOrEmpty(filter) ||
                    StringUtil.StringContainsCaseInsensitive(dataConnector.Name, filter) ||
                    StringUtil.StringContainsCaseInsensitive(dataConnector.DisplayName, filter))
                {
                    // The second argument records whether the row came from the shared list.
                    items.Add(new UseDataConnectorListItem(dataConnector, location == ProgramText.Shared));
                }
            }

            lvwDataConnectors.SetItems(items);
            lvwDataConnectors.ResetSelection();
        }

        #endregion Internal Members
    }
}
