namespace Views {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Xml;
    using System.Xml.Linq;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Util;
    
    
    /// <summary>
    /// DataConnectorsPanel
    /// </summary>
    internal sealed class DataConnectorsPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        private bool useSharedConnectors;
        
        private System.Windows.Controls.MenuItem editContextMenuItem;
        
        private System.Windows.Controls.MenuItem deleteContextMenuItem;
        
        private System.Windows.Controls.MenuItem copyContextMenuItem;
        
        internal MenuBinder newConnectorMenu;
        
        internal ActionButton deleteButton;
        
        internal ActionButton editButton;
        
        internal ActionButton copyButton;
        
        internal ActionButton pasteButton;
        
        internal ActionButton sharedButton;
        
        internal FilterComboBox classFilter;
        
        internal ConnectorGridControl connectorGrid;
        
        internal System.Windows.Controls.MenuItem addMenuItem;
        
        internal System.Windows.Controls.MenuItem pasteMenuItem;
        
        internal System.Windows.Controls.MenuItem refreshMenuItem;
        
        private bool contentLoaded;
        
        public DataConnectorsPanel() {
            InitializeComponent();
            ContextMenu contextMenu = (ContextMenu)FindResource(StringTable.GetString(-891057363));
            editContextMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, StringTable.GetString(-891057348));
            deleteContextMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, StringTable.GetString(-891057393));
            copyContextMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, StringTable.GetString(-891057377));
            PopulateNewConnectorMenu(newConnectorMenu.GetMenu().Items);
            PopulateNewConnectorMenu(addMenuItem.Items);
            connectorGrid.SetItemType(typeof(DataConnectorBase));
            connectorGrid.SetContextMenu((ContextMenu)FindResource(StringTable.GetString(-891057363)));
            connectorGrid.AddColumn(StringTable.GetString(-891056162), StringTable.GetString(-891077147), 200);
            connectorGrid.AddColumn(StringTable.GetString(-891057171), StringTable.GetString(-891057171), 125);
            connectorGrid.AddColumn(StringTable.GetString(-891079159), StringTable.GetString(-891077174), 150);
            connectorGrid.AddColumn(StringTable.GetString(-891057183), StringTable.GetString(-891062472), 300);
            connectorGrid.SetActivateAction(index => EditSelected());
            connectorGrid.SetChangedAction(() => {
                UpdateControls();
                OnConnectorsChanged(EventArgs.Empty);
            });
            List<string> classes = new List<string>(ConnectorFactory.GetConnectorClasses());
            classes.Insert(0, StringTable.GetString(-891087151));
            classFilter.ItemsSource = classes;
            classFilter.SelectedIndex = 0;
            AppContext.GetMainWindow().GetClipboardMonitor().ClipboardChanged += OnClipboardChanged;
            Loaded += (s, e) => {
                AppContext.GetMainWindow().GetClipboardMonitor().ClipboardChanged -= OnClipboardChanged;
                AppContext.GetMainWindow().GetClipboardMonitor().ClipboardChanged += OnClipboardChanged;
                UpdateControls();
            };
            Unloaded += (s, e) => AppContext.GetMainWindow().GetClipboardMonitor().ClipboardChanged -= OnClipboardChanged;
        }
        
        public event System.EventHandler ConnectorsChanged;
        
        public bool UseSharedConnectors {
            get {
                return useSharedConnectors;
            }
            set {
                useSharedConnectors = value;
            }
        }
        
        private void PopulateNewConnectorMenu(ItemCollection items) {
            IEnumerable<IGrouping<string, ConnectorItem>> groups = ConnectorFactory.GetConnectorItems().GroupBy(item => item.GetGroupName());
            foreach (IGrouping<string, ConnectorItem> group in groups.Where(g => g.Count() > 1).OrderBy(g => g.Key)) {
                MenuItem groupMenuItem = new MenuItem { Header = WpfUtil.RemoveMnemonic(group.Key) };
                items.Add(groupMenuItem);
                IEnumerable<ConnectorItem> categorized = group.Where(item => item.IsCategorized());
                if (categorized.Any()) {
                    foreach (ConnectorItem item in categorized.OrderBy(item => item.DisplayName)) {
                        MenuItem menuItem = new MenuItem { Header = WpfUtil.RemoveMnemonic(item.DisplayName), Tag = item };
                        menuItem.Click += OnNewConnectorClick;
                        groupMenuItem.Items.Add(menuItem);
                    }
                    groupMenuItem.Items.Add(new Separator());
                }
                foreach (ConnectorItem item in group.Where(item => !item.IsCategorized()).OrderBy(item => item.DisplayName)) {
                    MenuItem menuItem = new MenuItem { Header = WpfUtil.RemoveMnemonic(item.DisplayName), Tag = item };
                    menuItem.Click += OnNewConnectorClick;
                    groupMenuItem.Items.Add(menuItem);
                }
            }
            foreach (IGrouping<string, ConnectorItem> group in groups.Where(g => g.Count() == 1).OrderBy(g => g.Key)) {
                ConnectorItem item = group.First();
                MenuItem menuItem = new MenuItem { Header = WpfUtil.RemoveMnemonic(item.DisplayName), Tag = item };
                menuItem.Click += OnNewConnectorClick;
                items.Add(menuItem);
            }
        }
        
        private void OnContextMenuOpened(object sender, RoutedEventArgs e) {
            UpdateControls();
        }
        
        private void OnNewConnectorClick(object sender, RoutedEventArgs e) {
            ConnectorItem item = (ConnectorItem)((MenuItem)sender).Tag;
            AddNewConnector(item);
        }
        
        private void OnGridKeyDown(object sender, KeyEventArgs e) {
            switch (e.Key) {
            case Key.Return:
                EditSelected();
                e.Handled = true;
                break;
            case Key.Delete:
                DeleteSelected();
                e.Handled = true;
                break;
            case Key.C:
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Control) {
                    CopySelected();
                    e.Handled = true;
                }
                break;
            case Key.V:
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Control) {
                    PasteConnectors();
                    e.Handled = true;
                }
                break;
            }
        }
        
        private void OnEditMenuClick(object sender, RoutedEventArgs e) {
            EditSelected();
        }
        
        private void OnDeleteMenuClick(object sender, RoutedEventArgs e) {
            DeleteSelected();
        }
        
        private void OnCopyMenuClick(object sender, RoutedEventArgs e) {
            CopySelected();
        }
        
        private void OnPasteMenuClick(object sender, RoutedEventArgs e) {
            PasteConnectors();
        }
        
        private void OnRefreshMenuClick(object sender, RoutedEventArgs e) {
            RefreshList();
        }
        
        private void OnClassFilterSelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (IsLoaded) {
                RefreshList();
            }
        }
        
        public void RefreshList() {
            DataConnectorCollection connectors = UseSharedConnectors ? LoadSharedConnectors() : AppContext.GetProject().DataConnectors;
            List<DataConnectorBase> visible = new List<DataConnectorBase>();
            if (connectors != null) {
                List<DataConnectorBase> sorted = connectors.OrderBy(connector => connector.Name).ToList();
                if (classFilter.SelectedIndex > 0) {
                    sorted = sorted.Where(MatchesSelectedClass).ToList();
                }
                foreach (DataConnectorBase connector in sorted) {
                    visible.Add(connector);
                }
                connectorGrid.SetItems(visible);
                if (visible.Count > 0) {
                    SelectConnector(visible[0]);
                } else {
                    SelectConnector(null);
                }
            }
            UpdateControls();
        }
        
        private bool CanDelete() {
            return connectorGrid.HasSelection();
        }
        
        private bool CanEdit() {
            return connectorGrid.HasSingleSelection(false);
        }
        
        private bool CanCopy() {
            if (connectorGrid.HasSelection()) {
                return !GetSelectedConnectors().Any(connector => connector is UnknownDataConnector);
            }
            return false;
        }
        
        private bool CanPaste() {
            return Clipboard.ContainsData(StringTable.GetString(-891057163));
        }
        
        private bool CanRefresh() {
            return UseSharedConnectors;
        }
        
        private void UpdateControls() {
            WpfUtil.EnableControls(CanDelete(), new UIElement[] { deleteButton, deleteContextMenuItem });
            WpfUtil.EnableControls(CanEdit(), new UIElement[] { editButton, editContextMenuItem });
            WpfUtil.EnableControls(CanCopy(), new UIElement[] { copyButton, copyContextMenuItem });
            WpfUtil.EnableControls(CanPaste(), new UIElement[] { pasteButton, pasteMenuItem });
            WpfUtil.EnableControls(CanRefresh(), new UIElement[] { sharedButton, refreshMenuItem });
        }
        
        private void AddNewConnector(ConnectorItem item) {
            if (UseSharedConnectors && !AppContext.CanEditSharedConnectors()) {
                return;
            }
            DataConnectorBase connector = ConnectorEditor.CreateConnector(item, UseSharedConnectors, WpfUtil.FindParentByType<Window>(this));
            if (connector != null) {
                if (classFilter.SelectedIndex > 0 && connector.Class != classFilter.SelectedItem.ToString()) {
                    classFilter.SelectedIndex = 0;
                    connectorGrid.SetSelectedItem(connectorGrid.GetItems().Cast<DataConnectorBase>().SingleOrDefault(existing => existing.Name == connector.Name));
                    connectorGrid.ScrollIntoView(connectorGrid.GetSelectedItem());
                    return;
                }
                connectorGrid.AddItem(connector, true, true, true, true);
            }
        }
        
        private void EditSelected() {
            if (GetSelectedConnector() == null) {
                return;
            }
            if (UseSharedConnectors && !AppContext.CanEditSharedConnectors()) {
                return;
            }
            if (ConnectorEditor.EditConnector(GetSelectedConnector(), UseSharedConnectors, null)) {
                connectorGrid.Refresh();
            }
        }
        
        private void DeleteSelected() {
            if (!CanDelete()) {
                return;
            }
            List<DataConnectorBase> selected = GetSelectedConnectors();
            string message = selected.Count == 1
                ? string.Format(StringTable.GetString(-891057275), GetSelectedConnector().Name)
                : string.Format(StringTable.GetString(-891057195), selected.Count);
            if (!DialogService.Confirm(message, null)) {
                return;
            }
            if (UseSharedConnectors && !AppContext.CanEditSharedConnectors()) {
                return;
            }
            try {
                foreach (DataConnectorBase connector in GetSelectedConnectors()) {
                    if (UseSharedConnectors) {
                        AppContext.GetSharedConnectorStore().Delete(connector);
                    } else {
                        ((System.Collections.ObjectModel.Collection<DataConnectorBase>)AppContext.GetProject().DataConnectors).Remove(connector);
                    }
                    connectorGrid.RemoveItem(connector, false);
                    ActionLogger.LogConnectorDeleted(connector.Name, UseSharedConnectors);
                }
            } catch (Exception ex) {
                DialogService.ShowError(ex.Message, null);
            } finally {
                if (UseSharedConnectors) {
                    AppContext.GetProject().SharedDataConnectors = AppContext.GetSharedConnectorStore().GetDataConnectorCollection();
                } else {
                    AppContext.GetProjectEditor().MarkModified();
                }
                connectorGrid.Refresh();
            }
        }
        
        public void CopySelected() {
            if (!CanCopy()) {
                return;
            }
            try {
                XDocument document = new XDocument();
                document.Add(new XElement(StringTable.GetString(-891057552)));
                foreach (DataConnectorBase connector in GetSelectedConnectors()) {
                    document.Root.Add(connector.Save(connector.GetType().Name));
                }
                string data = document.ToString();
                CellFormatter.SetClipboardData(StringTable.GetString(-891057163), data);
                UpdateControls();
            } catch (Exception ex) {
                ActionLogger.LogException(ex, null);
                DialogService.ShowError(StringTable.GetString(-891083977) + ex.Message, null);
            }
        }
        
        public void PasteConnectors() {
            try {
                if (!CanPaste()) {
                    return;
                }
                if (UseSharedConnectors && !AppContext.CanEditSharedConnectors()) {
                    return;
                }
                connectorGrid.ClearSelection(false);
                XDocument document;
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(new StringReader(Clipboard.GetData(StringTable.GetString(-891057163)).ToString()), settings)) {
                    document = XDocument.Load(reader);
                }
                foreach (XElement element in document.Root.Elements()) {
                    DataConnectorBase connector = DataConnectorBase.Create(element.Name.ToString());
                    if (connector != null) {
                        connector.Read(element);
                        IEnumerable<string> names = UseSharedConnectors ? (IEnumerable<string>)AppContext.GetSharedConnectorStore().Names : AppContext.GetProject().DataConnectors.Names;
                        connector.Name = NameUniquifier.MakeUnique(connector.Name, names);
                        if (UseSharedConnectors) {
                            AppContext.GetSharedConnectorStore().Insert(connector, true);
                        } else {
                            ((System.Collections.ObjectModel.Collection<DataConnectorBase>)AppContext.GetProject().DataConnectors).Add(connector);
                        }
                        connectorGrid.AddItem(connector, true, false, false, false);
                        ActionLogger.LogConnectorPasted(connector.Name);
                    }
                }
            } catch (Exception ex) {
                ActionLogger.LogException(ex, null);
                DialogService.ShowError(StringTable.GetString(-891057571) + ex.Message, null);
            } finally {
                if (UseSharedConnectors) {
                    AppContext.GetProject().SharedDataConnectors = AppContext.GetSharedConnectorStore().GetDataConnectorCollection();
                } else {
                    AppContext.GetProjectEditor().MarkModified();
                }
                connectorGrid.SetSelectedItem(connectorGrid.GetSelectedItems().Cast<object>().FirstOrDefault());
                if (connectorGrid.GetSelectedItem() != null) {
                    connectorGrid.ScrollIntoView(connectorGrid.GetSelectedItem());
                } else {
                    connectorGrid.Refresh();
                }
                OnConnectorsChanged(EventArgs.Empty);
            }
        }
        
        private DataConnectorCollection LoadSharedConnectors() {
            try {
                return AppContext.GetSharedConnectorStore().GetDataConnectorCollection();
            } catch (Exception ex) {
                DialogService.ShowError(StringTable.GetString(-891057603) + ex.Message, null);
                return null;
            }
        }
        
        public DataConnectorBase GetSelectedConnector() {
            if (connectorGrid.GetSelectedItem() == null || !connectorGrid.HasSingleSelection(false)) {
                return null;
            }
            return (DataConnectorBase)connectorGrid.GetSelectedItem();
        }
        
        public void SelectConnector(DataConnectorBase connector) {
            connectorGrid.SetSelectedItem(connector);
            UpdateControls();
        }
        
        public List<DataConnectorBase> GetSelectedConnectors() {
            return connectorGrid.GetSelectedItems().Cast<DataConnectorBase>().ToList();
        }
        
        public void AttachBindings(ConnectorBinding binding) {
            ConnectorBindingHelper.Attach(connectorGrid, binding);
        }
        
        public void DetachBindings(ConnectorBinding binding) {
            ConnectorBindingHelper.Detach(connectorGrid, binding);
        }
        
        protected void OnConnectorsChanged(EventArgs e) {
            System.EventHandler handler = ConnectorsChanged;
            if (handler != null) {
                handler(this, e);
            }
        }
        
        private void OnClipboardChanged(object sender, EventArgs e) {
            UpdateControls();
        }
        
        private bool MatchesSelectedClass(DataConnectorBase connector) {
            return connector.Class == classFilter.SelectedItem.ToString();
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringTable.GetString(-891057466), System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\DataConnectors_DataConnectorControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 22 "..\..\..\..\..\DataConnectors_DataConnectorControl.xaml"
            ((System.Windows.Controls.ContextMenu)(target)).Opened += new System.Windows.RoutedEventHandler(this.OnContextMenuOpened);
            
            #line default
            #line hidden
            return;
            case 2:
            
            #line 25 "..\..\..\..\..\DataConnectors_DataConnectorControl.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnEditMenuClick);
            
            #line default
            #line hidden
            return;
            case 3:
            
            #line 28 "..\..\..\..\..\DataConnectors_DataConnectorControl.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnDeleteMenuClick);
            
            #line default
            #line hidden
            return;
            case 4:
            
            #line 29 "..\..\..\..\..\DataConnectors_DataConnectorControl.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnCopyMenuClick);
            
            #line default
            #line hidden
            return;
            case 5:
            this.newConnectorMenu = ((MenuBinder)(target));
            return;
            case 6:
            this.deleteButton = ((ActionButton)(target));
            return;
            case 7:
            this.editButton = ((ActionButton)(target));
            return;
            case 8:
            this.copyButton = ((ActionButton)(target));
            return;
            case 9:
            this.pasteButton = ((ActionButton)(target));
            return;
            case 10:
            this.sharedButton = ((ActionButton)(target));
            return;
            case 11:
            this.classFilter = ((FilterComboBox)(target));
            
            #line 40 "..\..\..\..\..\DataConnectors_DataConnectorControl.xaml"
            this.classFilter.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.OnClassFilterSelectionChanged);
            
            #line default
            #line hidden
            return;
            case 12:
            this.connectorGrid = ((ConnectorGridControl)(target));
            return;
            case 13:
            this.addMenuItem = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 14:
            this.pasteMenuItem = ((System.Windows.Controls.MenuItem)(target));
            
            #line 94 "..\..\..\..\..\DataConnectors_DataConnectorControl.xaml"
            this.pasteMenuItem.Click += new System.Windows.RoutedEventHandler(this.OnPasteMenuClick);
            
            #line default
            #line hidden
            return;
            case 15:
            this.refreshMenuItem = ((System.Windows.Controls.MenuItem)(target));
            
            #line 97 "..\..\..\..\..\DataConnectors_DataConnectorControl.xaml"
            this.refreshMenuItem.Click += new System.Windows.RoutedEventHandler(this.OnRefreshMenuClick);
            
            #line default
            #line hidden
            return;
            }
            this.contentLoaded = true;
        }
    }
}
