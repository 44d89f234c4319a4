/*
 * Lets the user choose where a query starts: a recently used connector from a list, an existing
 * connector from a combo box, or a new connector. The constructor fills both controls and then
 * checks one radio button, preferring recent over existing over new. Selection changes in the list
 * or the combo box check the matching radio, and UpdateControls enables only the controls for the
 * checked source. Apply reads the checked radio and opens the query window. Recent names are
 * checked by FindConnector, which drops a stale name from both the recent manager and the list.
 */
namespace Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using Morph;
    using Morph.CSContracts;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Localization;
    using Morph.DataConnectors;
    using Morph.Queries;
    using Morph.Wpf.Common.Utils;

    internal sealed partial class ConnectorSourcePage : NotifyingUserControl
    {
        #region constructors

        public ConnectorSourcePage()
        {
            InitializeComponent();
            this.ConnectorComboBox.HideCommands();
            this.ConnectorComboBox.Initialize(ResourceStrings.ResolveString(548605450), null, null, false, false);
            // A first item is selected only when one exists, so an empty combo box gets no
            // selection.
            if (this.ConnectorComboBox.GetItems().Count > 0)
            {
                this.ConnectorComboBox.SetSelectedIndex(0);
            }

            // The list must be filled before the source is chosen, because the choice below
            // depends on its item count.
            this.LoadRecentConnectors();

            // This choice comes after the combo box selection above, so it wins over any source
            // that selection may have checked.
            if (this.RecentList.Items.Count > 0)
            {
                this.SetSelectedSource(ConnectorSource.Recent);
            }
            else if (this.ConnectorComboBox.GetItems().Count > 0)
            {
                this.SetSelectedSource(ConnectorSource.Existing);
            }
            else
            {
                this.SetSelectedSource(ConnectorSource.New);
            }

            // Called directly so the enabled state is correct even if checking a radio raised no
            // event.
            this.UpdateControls();
        }

        #endregion

        #region methods

        /// <summary>
        /// Only the recent path can report failure; existing and new return true once the window
        /// call returns. With nothing selected in the combo box, the ?. passes a null name to
        /// OpenQuery.
        /// </summary>
        public bool Apply()
        {
            bool result = false;
            switch (this.GetSelectedSource())
            {
                case ConnectorSource.Recent:
                    result = this.OpenRecent();
                    break;
                case ConnectorSource.Existing:
                    OpenQuery(this.ConnectorComboBox.GetSelectedItem()?.Name);
                    result = true;
                    break;
                case ConnectorSource.New:
                    OpenNewConnectorQuery();
                    result = true;
                    break;
            }
            return result;
        }

        public ConnectorSource GetSelectedSource()
        {
            // A null IsChecked counts as unchecked, so the method falls back to New when neither
            // of the first two radios is checked.
            if (this.RecentRadio.IsChecked.GetValueOrDefault())
            {
                return ConnectorSource.Recent;
            }
            if (this.ConnectorRadio.IsChecked.GetValueOrDefault())
            {
                return ConnectorSource.Existing;
            }
            return ConnectorSource.New;
        }

        public void SetSelectedSource(ConnectorSource source)
        {
            switch (source)
            {
                case ConnectorSource.Recent:
                    this.RecentRadio.IsChecked = true;
                    break;
                case ConnectorSource.Existing:
                    this.ConnectorRadio.IsChecked = true;
                    break;
                case ConnectorSource.New:
                    this.NewConnectorRadio.IsChecked = true;
                    break;
            }
        }

        public static void OpenQuery(string connectorName)
        {
            QueryWindow.ShowQueryWindow(connectorName, true, false, null);
        }

        public override string GetDescription()
        {
            return ResourceStrings.ResolveString(548666762);
        }

        private static void OpenNewConnectorQuery()
        {
            QueryWindow.ShowQueryWindowInAddConnectorMode(string.Empty, null);
        }

        private void OnSourceChecked(object sender, RoutedEventArgs e)
        {
            this.UpdateControls();
        }

        /// <summary>
        /// The radio is checked first so GetSelectedSource agrees with the list, and content change
        /// is raised only when the query window was actually opened.
        /// </summary>
        private void RecentList_ItemDoubleClicked(object sender, ObjectEventArgs e)
        {
            this.SetSelectedSource(ConnectorSource.Recent);
            if (this.OpenRecent())
            {
                this.OnContentChanged(EventArgs.Empty);
            }
        }

        private void RecentList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.SetSelectedSource(ConnectorSource.Recent);
        }

        private void ConnectorComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.SetSelectedSource(ConnectorSource.Existing);
        }

        private void LoadRecentConnectors()
        {
            // Clearing first keeps repeated loads from duplicating names.
            this.RecentList.Items.Clear();
            if (Global.RecentDataConnectorsManager.RecentItems.Count > 0)
            {
                foreach (string connectorName in Global.RecentDataConnectorsManager.RecentItems)
                {
                    this.RecentList.Items.Add(connectorName);
                }
            }
        }

        /// <summary>
        /// The recent radio is enabled only when the list has items, so removing the last stale
        /// name disables it; the list and combo box are enabled only while their own source is
        /// selected.
        /// </summary>
        private void UpdateControls()
        {
            WpfUtil.EnableControls(this.RecentList.HasItems, this.RecentRadio);
            WpfUtil.EnableControls(this.GetSelectedSource() == ConnectorSource.Recent, this.RecentList);
            WpfUtil.EnableControls(this.GetSelectedSource() == ConnectorSource.Existing, this.ConnectorComboBox);
        }

        private bool OpenRecent()
        {
            string connectorName = this.RecentList.SelectedItem as string;
            // A null selection or a non-string item yields null here, which gives an error and
            // false.
            if (string.IsNullOrEmpty(connectorName))
            {
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548666946), this);
                return false;
            }

            // When FindConnector returns null it has already shown its own error, or shown nothing
            // if no connector collection was available.
            if (this.FindConnector(connectorName) != null)
            {
                QueryWindow.ShowQueryWindow(connectorName, true, false, null);
                return true;
            }
            return false;
        }

        private DataConnectorBase FindConnector(string connectorName)
        {
            DataConnectorCollection connectors = DataConnectorRepositoryManager.SafeGetDataConnectorCollection();
            if (connectors == null)
            {
                return null;
            }

            DataConnectorBase connector = connectors.FindByKey(connectorName);
            // An empty message means the connector passed; any text marks it as missing or not a
            // DbDataConnectorBase.
            string message = string.Empty;
            if (connector == null)
            {
                message = string.Format(Localizer.Localize(ResourceStrings.ResolveString(548666906)), connectorName);
            }
            else if (!(connector is DbDataConnectorBase))
            {
                message = string.Format(Localizer.Localize(ResourceStrings.ResolveString(548666831)), connectorName);
            }

            if (!string.IsNullOrEmpty(message))
            {
                // A bad name is shown once and then removed from the shared recent manager and the
                // visible list, so it is not offered again.
                MessageDialogs.ShowError(message, Window.GetWindow(this));
                Global.RecentDataConnectorsManager.Remove(connectorName);
                this.RecentList.Items.Remove(connectorName);
                this.UpdateControls();
                return null;
            }
            return connector;
        }

        #endregion
    }
}
