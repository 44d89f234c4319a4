/*
 * Lists data connectors, either the application's own set or the shared set chosen by
 * IsSharedMode, in a list sorted by name and optionally filtered by connector class, and offers
 * add, edit, delete, copy and paste on them. Add menus are built from ConnectorRegistry entries.
 * Delete and paste update the store for the current mode (AppActions.iim() when shared,
 * AppActions.iij().DataConnectors otherwise) before the list rows change. Copy writes the
 * connector's XML to the clipboard under a custom data format, and paste rebuilds a connector from
 * the XML root element's name. UpdateControls keeps button and menu enabled states in step with
 * the selection, the clipboard contents and the mode, and runs after most state changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Xml.Linq;

using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

using System.ComponentModel;

using MC = Morph.CSContracts;


namespace Editors
{
    /// <summary>
    /// Interaction logic for FixedDataConnectorsGrouping.xaml
    /// </summary>
    internal sealed partial class ConnectorsPanel : UserControl
    {
        /// <summary>
        /// Backing field for IsSharedMode. Refresh, add, edit, delete, paste and UpdateControls
        /// read it to pick the connector source and to decide whether the AppActions.iiu() gate
        /// applies.
        /// </summary>
        private bool isSharedMode;

        /// <summary>
        /// The Edit item inside the connector context menu resource. It is looked up once here so
        /// that UpdateControls can enable it together with editButton.
        /// </summary>
        private MenuItem contextEditMenuItem;

        public event EventHandler SelectedConnectorChanged;

        public ConnectorsPanel()
        {
            InitializeComponent();

            // The context menu lives in resources, so its Edit item is not a generated field and
            // has to be found by key in the menu's logical tree.
            ContextMenu connectorContextMenu = (ContextMenu) FindResource(ResourceStrings.ade(-272392864));
            contextEditMenuItem = (MenuItem) LogicalTreeHelper.FindLogicalNode(connectorContextMenu, ResourceStrings.ade(-272392937));

            // FillAddMenu runs twice, once for the host's new ContextMenu and once for addMenu. A
            // WPF MenuItem can have only one logical parent, so each menu needs its own item
            // instances, all wired to OnAddMenuItemClick.
            contextMenuHost.hpe(new ContextMenu());
            FillAddMenu(contextMenuHost.kgo().Items);

            FillAddMenu(addMenu.Items);

            connectorList.frg(false, false, false, false, false, false, ResourceStrings.ade(-272417074), null, 16.0d, VerticalAlignment.Center, (ContextMenu) FindResource(ResourceStrings.ade(-272392864)));
            connectorList.frg(ResourceStrings.ade(-272393762), 200, ResourceStrings.ade(-272417074), null, null, HorizontalAlignment.Left, true);
            connectorList.frg(ResourceStrings.ade(-272392955), 125, ResourceStrings.ade(-272392955), null, null, HorizontalAlignment.Left, true);
            connectorList.frg(ResourceStrings.ade(-272420303), 150, ResourceStrings.ade(-272417044), null, null, HorizontalAlignment.Left, true);
            connectorList.frg(ResourceStrings.ade(-272392951), 300, ResourceStrings.ade(-272404023), null, null, HorizontalAlignment.Left, true);

            // The filter list is the registry's class names with one extra entry inserted at index
            // 0. RefreshConnectors filters only when SelectedIndex > 0, so that first entry means
            // no filter. For example, classes A and B give [entry, A, B], and choosing index 2
            // keeps only connectors whose Class equals B.
            List<string> classes = Enumerable.ToList(ConnectorRegistry.ifn());
            classes.Insert(0, ResourceStrings.ade(-272388519));
            classFilterBox.ItemsSource = classes;
            classFilterBox.SelectedIndex = 0;

            // Filling the list waits for Loaded, so an IsSharedMode value set between construction
            // and loading decides which collection is shown.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Gets or sets whether this usercontrol shows the connectors from Server or the connectors from the
        /// application
        /// </summary>
        public bool IsSharedMode
        {
            get { return isSharedMode; }
            set { isSharedMode = value; }
        }

        /// <summary>
        /// The clipboard subscription is made on Loaded and removed on Unloaded. If
        /// the control is loaded again, it subscribes again.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            RefreshConnectors();
            UpdateControls();
            AppActions.iif().fjr().ClipboardChanged += new EventHandler(OnClipboardChanged);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate for the same instance method still removes the earlier subscription,
            // because delegate equality compares both target and method.
            AppActions.iif().fjr().ClipboardChanged -= new EventHandler(OnClipboardChanged);
        }

        /// <summary>
        /// Builds one submenu per non-null DisplayType, ordered by group name. Inside each submenu,
        /// validatable connectors come first (sorted by DisplayName), then a Separator, then the
        /// rest (also sorted by DisplayName). Connectors with no DisplayType are appended directly
        /// to menuItems after all the submenus. Each leaf item carries its ConnectorInfo in Tag for
        /// OnAddMenuItemClick.
        /// </summary>
        private void FillAddMenu(ItemCollection menuItems)
        {
            // GroupBy is deferred, so each of the two loops below enumerates the registry result
            // again and regroups it.
            var connectorGroups = ConnectorRegistry.ye().GroupBy(info => info.DisplayType);

            foreach (IGrouping<string, ConnectorInfo> group in connectorGroups.Where(g => g.Key != null).OrderBy(g => g.Key))
            {
                MenuItem groupMenuItem = new MenuItem{Header = Morph.CSContracts.Util.WpfUtil.RemoveMnemonic(group.Key)};
                menuItems.Add(groupMenuItem);

                // The separator is added only when the group has at least one validatable
                // connector, so a group without any shows a single flat sorted list.
                var validatableConnectors = group.Where(info => info.IsValidatable);
                if (validatableConnectors.Any())
                {
                    foreach (ConnectorInfo connectorInfo in validatableConnectors.OrderBy(info => info.DisplayName))
                    {
                        MenuItem connectorMenuItem = new MenuItem{Header = Morph.CSContracts.Util.WpfUtil.RemoveMnemonic(connectorInfo.DisplayName), Tag = connectorInfo};
                        connectorMenuItem.Click += new RoutedEventHandler(OnAddMenuItemClick);
                        groupMenuItem.Items.Add(connectorMenuItem);
                    }

                    groupMenuItem.Items.Add(new Separator());
                }

                foreach (ConnectorInfo connectorInfo in group.Where(info => !info.IsValidatable).OrderBy(info => info.DisplayName))
                {
                    MenuItem connectorMenuItem = new MenuItem{Header = Morph.CSContracts.Util.WpfUtil.RemoveMnemonic(connectorInfo.DisplayName), Tag = connectorInfo};
                    connectorMenuItem.Click += new RoutedEventHandler(OnAddMenuItemClick);
                    groupMenuItem.Items.Add(connectorMenuItem);
                }
            }

            // For ungrouped connectors, all entries with a null DisplayType fall into a single
            // group. Each of them gets a menu item.
            foreach (IGrouping<string, ConnectorInfo> group in connectorGroups.Where(g => g.Key == null).OrderBy(g => g.Key))
            {
                foreach (ConnectorInfo connectorInfo in group)
                {
                    MenuItem connectorMenuItem = new MenuItem{Header = Morph.CSContracts.Util.WpfUtil.RemoveMnemonic(connectorInfo.DisplayName), Tag = connectorInfo};
                    connectorMenuItem.Click += new RoutedEventHandler(OnAddMenuItemClick);

                    menuItems.Add(connectorMenuItem);
                }
            }
        }

        private void OnContextMenuOpened(object o, RoutedEventArgs RoutedEventArgs)
        {
            UpdateControls();
        }

        private void OnAddMenuItemClick(object o, RoutedEventArgs RoutedEventArgs)
        {
            // Tag holds the ConnectorInfo that FillAddMenu attached when it built the item.
            ConnectorInfo connectorInfo = (ConnectorInfo)((MenuItem)o).Tag;
            AddConnector(connectorInfo);
        }

        #region Event handling

        private void OnConnectorSelectionChanged(object o, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            UpdateControls();
            // UpdateControls runs first, so the enabled states already match the new selection
            // when SelectedConnectorChanged listeners run.
            SelectedConnectorChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnConnectorDoubleClick(object o, ItemEventArgs itemEventArgs)
        {
            EditSelected();
        }

        private void OnConnectorListKeyDown(object o, KeyEventArgs keyEventArgs)
        {
            switch (keyEventArgs.Key)
            {
                case Key.Return:
                    EditSelected();
                    break;
                case Key.Delete:
                    DeleteSelected();
                    break;
                case Key.C:
                    // Modifiers must equal Control exactly, so Ctrl+Shift+C or Ctrl+Alt+V do
                    // nothing here.
                    if (keyEventArgs.KeyboardDevice.Modifiers == ModifierKeys.Control)
                    {
                        CopySelected();
                    }

                    break;
                case Key.V:
                    if (keyEventArgs.KeyboardDevice.Modifiers == ModifierKeys.Control)
                    {
                        PasteConnector();
                    }

                    break;
            }
        }

        private void OnEditClick(object sender, RoutedEventArgs e)
        {
            EditSelected();
        }

        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
             DeleteSelected();
        }

        private void OnCopyClick(object sender, RoutedEventArgs e)
        {
            CopySelected();
        }

        private void OnPasteClick(object sender, RoutedEventArgs e)
        {
            PasteConnector();
        }

        private void OnRefreshClick(object o, RoutedEventArgs RoutedEventArgs)
        {
            RefreshConnectors();
        }

        private void OnClassFilterChanged(object o, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            // Ignoring startup event
            if (!IsLoaded)
            {
                return;
            }

            // The constructor sets classFilterBox.SelectedIndex before the control is loaded, and
            // OnLoaded refreshes on its own, so only later filter changes reach this call.
            RefreshConnectors();
        }
        #endregion

        /// <summary>
        /// Rebuilds the list from scratch: it clears every row, loads the collection for the
        /// current mode, sorts by Name, applies the class filter when one is chosen, and selects
        /// the first row. If the shared load fails, LoadSharedConnectors has already shown the
        /// error and returns null. The list then stays empty, and UpdateControls disables the
        /// buttons that need a selection.
        /// </summary>
        public void RefreshConnectors()
        {
            DataConnectorCollection connectorCollection = IsSharedMode ? LoadSharedConnectors() : AppActions.iij().DataConnectors;
            connectorList.Items.Clear();
            
            if (connectorCollection != null)
            {
                List<DataConnectorBase> connectors = Enumerable.ToList(connectorCollection.OrderBy(connector => connector.Name));
                if (classFilterBox.SelectedIndex > 0)
                {
                    connectors = Enumerable.ToList(Enumerable.Where(connectors, MatchesClassFilter));
                }

                foreach (DataConnectorBase item in connectors)
                {
                    connectorList.Items.Add(item);
                }

                // Selecting row 0 means a connector is selected whenever any is shown, so delete
                // and copy start out enabled.
                if (connectorList.Items.Count > 0)
                {
                    SelectConnector((DataConnectorBase)connectorList.Items[0]);
                }
            }

            UpdateControls();
        }

        private void UpdateControls()
        {
            // Edit also needs IsEditable, so a connector with IsEditable false can still be
            // deleted or copied. SelectedConnector() only reads connectorList.SelectedItem, so
            // calling it several times here is harmless.
            Morph.CSContracts.Util.WpfUtil.EnableControls(SelectedConnector() != null, new UIElement[] { deleteButton, copyButton });
            Morph.CSContracts.Util.WpfUtil.EnableControls(SelectedConnector() != null && SelectedConnector().IsEditable, new UIElement[] { editButton, contextEditMenuItem });

            // Paste is enabled purely on the clipboard holding the same data format key that
            // CopySelected writes. The state is refreshed by OnClipboardChanged and by explicit
            // UpdateControls calls.
            Morph.CSContracts.Util.WpfUtil.EnableControls(Clipboard.ContainsData(ResourceStrings.ade(-272392899)), new UIElement[] { pasteButton, pasteMenuItem });

            // sharedModeButton and refreshMenuItem are enabled only in shared mode.
            Morph.CSContracts.Util.WpfUtil.EnableControls(IsSharedMode, new UIElement[] { sharedModeButton, refreshMenuItem });
        }

        /// <summary>
        /// Creates a connector through DataConnectorEditor.CreateConnector. A null result ends the
        /// add with no change to the list.
        /// </summary>
        private void AddConnector(ConnectorInfo connectorInfo)
        {
            // In shared mode the add goes ahead only when AppActions.iiu() returns true. The same
            // gate guards edit, delete and paste.
            if (IsSharedMode && !AppActions.iiu())
            {
                return;
            }

            DataConnectorBase dataConnector = DataConnectorEditor.CreateConnector(connectorInfo, IsSharedMode);
            if (dataConnector != null)
            {
                // When a class filter is active and the new connector's Class differs from it, the
                // filter is reset to index 0 instead of adding the row directly. The new connector
                // is then looked up by reference among the list items, and SingleOrDefault leaves
                // no selection if it is not found.
                if (classFilterBox.SelectedIndex > 0 && dataConnector.Class != classFilterBox.SelectedItem.ToString())
                {
                    classFilterBox.SelectedIndex = 0;
                    connectorList.SelectedItem = Enumerable.SingleOrDefault(Enumerable.Cast<DataConnectorBase>(connectorList.Items), connector => connector == dataConnector);
                }
                else
                {
                    connectorList.Items.Add(dataConnector);
                    SelectConnector(dataConnector);
                }

                connectorList.jsm();
            }
        }

        private void EditSelected()
        {
            if (SelectedConnector() == null)
            {
                return;
            }

            if (IsSharedMode && !AppActions.iiu())
            {
                return;
            }

            // Only a true result from EditConnector leads to connectorList.frg being called with
            // the selected row.
            if (DataConnectorEditor.EditConnector(SelectedConnector(), IsSharedMode))
            {
                connectorList.frg(connectorList.SelectedItem);
            }
        }

        private void DeleteSelected()
        {
            if (SelectedConnector() == null)
            {
                return;
            }

            // Confirmation is asked before the shared-mode AppActions.iiu() check, so declining
            // the prompt ends the delete without that check running.
            if (!MessageBoxUtil.YesNoMessageBox(string.Format(ResourceStrings.ade(-272392740), SelectedConnector().Name)))
            {
                return;
            }

            if (IsSharedMode && !AppActions.iiu())
            {
                return;
            }

            try
            {
                var connector = SelectedConnector();

                // A shared delete goes through AppActions.iim() and then replaces
                // AppActions.iij().SharedDataConnectors with a fresh collection from it. A local
                // delete removes the connector from AppActions.iij().DataConnectors and calls
                // AppActions.iih().gxl().
                if (IsSharedMode)
                {
                    AppActions.iim().Delete(connector);
                    AppActions.iij().SharedDataConnectors = AppActions.iim().GetDataConnectorCollection();
                }
                else
                {
                    AppActions.iij().DataConnectors.Remove(connector);
                    AppActions.iih().gxl();
                }

                // The row is removed only after the store update succeeds. If that update throws,
                // the catch block shows the message and the row stays in the list.
                connectorList.Items.Remove(connectorList.SelectedItem);

                ErrorLogger.brp(connector.Name, IsSharedMode);
            }
            catch (Exception lEx)
            {
                MessageBoxUtil.ErrorMessageBox(lEx.Message);
            }
        }

        /// <summary>
        /// Serializes the selected connector into an XDocument whose root element is named after
        /// the connector's runtime type name. PasteConnector relies on that name to pick the type
        /// through DataConnectorBase.Create. Failures are logged through ErrorLogger.brn and shown
        /// in a message box with a prefix.
        /// </summary>
        public void CopySelected()
        {
            if (SelectedConnector() == null)
            {
                return;
            }

            try
            {
                XDocument xd = new XDocument();

                xd.Add(SelectedConnector().Save(SelectedConnector().GetType().Name));

                string x = xd.ToString();
                ConversionHelper.cil(ResourceStrings.ade(-272392899), x);

                // UpdateControls runs straight away, so paste becomes enabled without waiting for
                // a ClipboardChanged notification.
                UpdateControls();
            }
            catch (Exception lEx)
            {
                ErrorLogger.brn(lEx);
                MessageBoxUtil.ErrorMessageBox(ResourceStrings.ade(-272423494) + lEx.Message);
                return;
            }
        }

        /// <summary>
        /// Rebuilds a connector from the clipboard XML. The root element's name selects the type,
        /// Read fills the connector from that element, and the name is passed through GetUniqueName
        /// with the target store's names before insertion. Any exception, such as missing clipboard
        /// data or malformed XML, is logged and shown in a message box with a prefix.
        /// </summary>
        public void PasteConnector()
        {
            try
            {
                if (IsSharedMode && !AppActions.iiu())
                {
                    return;
                }

                XDocument lXDocument = XDocument.Parse(Clipboard.GetData(ResourceStrings.ade(-272392899)).ToString());
                XElement lXElement = lXDocument.Root;
                DataConnectorBase lDataConnector = DataConnectorBase.Create(lXElement.Name.ToString());
                lDataConnector.Read(lXElement);

                if (lDataConnector != null)
                {
                    var names = IsSharedMode ? AppActions.iim().Names : AppActions.iij().DataConnectors.Names;
                    // The names checked come from the store for the current mode:
                    // AppActions.iim().Names when shared, the local DataConnectors.Names
                    // otherwise.
                    lDataConnector.Name = lDataConnector.Name.GetUniqueName(names);

                    if (IsSharedMode)
                    {
                        // As with delete, a shared insert is followed by reloading
                        // SharedDataConnectors from AppActions.iim(). Both modes then call
                        // AppActions.iih().gxl() further down.
                        AppActions.iim().Insert(lDataConnector, true);
                        AppActions.iij().SharedDataConnectors = AppActions.iim().GetDataConnectorCollection();
                    }
                    else
                    {
                        AppActions.iij().DataConnectors.Add(lDataConnector);
                    }

                    connectorList.Items.Add(lDataConnector);
                    SelectConnector(lDataConnector);
                    connectorList.jsm();

                    ErrorLogger.brs(lDataConnector.Name);
                    AppActions.iih().gxl();
                }
            }
            catch (Exception lEx)
            {
                ErrorLogger.brn(lEx);
                MessageBoxUtil.ErrorMessageBox(ResourceStrings.ade(-272392721) + lEx.Message);
            }
        }

        /// <summary>
        /// Wraps the shared collection load so that a failure becomes an error box plus a null
        /// result, which RefreshConnectors treats as an empty list.
        /// </summary>
        private DataConnectorCollection LoadSharedConnectors()
        {
            try
            {
                return AppActions.iim().GetDataConnectorCollection();
            }
            catch (Exception lEx)
            {
                MessageBoxUtil.ErrorMessageBox(ResourceStrings.ade(-272392780) + lEx.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the selected row as a DataConnectorBase, or null when nothing is selected.
        /// Callers check for null before acting.
        /// </summary>
        public Morph.CSContracts.DataConnectors.DataConnectorBase SelectedConnector()
        {
            if (connectorList.SelectedItem == null)
            {
                return null;
            }

            return (Morph.CSContracts.DataConnectors.DataConnectorBase)connectorList.SelectedItem;
        }

        public void SelectConnector(DataConnectorBase lDataConnector)
        {
            connectorList.SelectedItem = lDataConnector;
        }

        private void OnClipboardChanged(object o, EventArgs eventArgs)
        {
            UpdateControls();
        }

        /// <summary>
        /// Compares by exact string equality with the chosen filter entry. RefreshConnectors calls
        /// it only when SelectedIndex &gt; 0, so the no-filter entry at index 0 is never compared.
        /// </summary>
        private bool MatchesClassFilter(DataConnectorBase lDataConnector)
        {
            return lDataConnector.Class == classFilterBox.SelectedItem.ToString();
        }
    }
}
