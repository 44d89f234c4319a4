/*
 * Provides a WPF panel that lists data connectors and lets the user add, edit, delete, copy and
 * paste them, with a class filter over the list. The host supplies the data and makes every
 * decision through delegate properties: where the connectors come from, how a new one is created,
 * whether an edit, delete or import is accepted, and whether an operation may start at all. The
 * panel's flags and the current selection decide which buttons and menu items are enabled, and
 * UpdateControlStates recomputes this after selection changes, reloads and clipboard writes. Copy
 * and paste move connectors as XML under a custom clipboard format. Pasted connectors are rebuilt
 * from that XML, renamed so their names are unique, detached, and offered to the import callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
namespace Editors
{
	internal sealed partial class DataConnectorPanel : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Returns the host's full connector collection; ReloadConnectors and PasteConnectorsAsync
        /// do nothing while this is null.
        /// </summary>
        private Func<DataConnectorCollection> connectorsProvider;

        public Func<DataConnectorCollection> GetConnectorsProvider() => this.connectorsProvider;

        public void SetConnectorsProvider(Func<DataConnectorCollection> e) => this.connectorsProvider = e;

        /// <summary>
        /// Optional gate asked before add, delete, copy and paste; a false result cancels the
        /// operation silently. It is also passed to the edit callback.
        /// </summary>
        private Func<bool> confirmOperation;

        public Func<bool> GetConfirmOperation() => this.confirmOperation;

        public void SetConfirmOperation(Func<bool> e) => this.confirmOperation = e;

        /// <summary>
        /// Turns a chosen add-menu entry into a new connector; a null result cancels the add.
        /// </summary>
        private Func<ConnectorEntry, DataConnectorBase> connectorLookup;

        public Func<ConnectorEntry, DataConnectorBase> GetConnectorLookup() => this.connectorLookup;

        public void SetConnectorLookup(Func<ConnectorEntry, DataConnectorBase> e) => this.connectorLookup = e;

        /// <summary>
        /// Receives a clone of the selected connector plus the confirm gate, and returns true when
        /// the clone should replace the original in the list.
        /// </summary>
        private Func<DataConnectorBase, Func<bool>, bool> canEditConnector;

        public Func<DataConnectorBase, Func<bool>, bool> GetCanEditConnector() => this.canEditConnector;

        public void SetCanEditConnector(Func<DataConnectorBase, Func<bool>, bool> e) => this.canEditConnector = e;

        /// <summary>
        /// Asked once per connector during a delete; the first false stops the loop, and connectors
        /// already removed stay removed.
        /// </summary>
        private Func<DataConnectorBase, bool> canDeleteConnector;

        public Func<DataConnectorBase, bool> GetCanDeleteConnector() => this.canDeleteConnector;

        public void SetCanDeleteConnector(Func<DataConnectorBase, bool> e) => this.canDeleteConnector = e;

        /// <summary>
        /// Decides whether each pasted, renamed connector is added to the list.
        /// </summary>
        private Func<DataConnectorBase, bool> canImportConnector;

        public Func<DataConnectorBase, bool> GetCanImportConnector() => this.canImportConnector;

        public void SetCanImportConnector(Func<DataConnectorBase, bool> e) => this.canImportConnector = e;

        /// <summary>
        /// Invoked by the details button or menu item.
        /// </summary>
        private Action closeRequested;

        public Action GetCloseRequested() => this.closeRequested;

        public void SetCloseRequested(Action e) => this.closeRequested = e;

        /// <summary>
        /// Raised after a reload, after every selection change, and at the end of each paste
        /// attempt.
        /// </summary>
        private Action refreshCompleted;

        public Action GetRefreshCompleted() => this.refreshCompleted;

        public void SetRefreshCompleted(Action e) => this.refreshCompleted = e;

        /// <summary>
        /// Permission flags read by the Can* checks; setting them does not refresh the controls
        /// until UpdateControlStates runs.
        /// </summary>
        private bool isAddable;

        public bool IsAddable
        {
            get { return this.isAddable; }
            set { this.isAddable = value; }
        }

        private bool isItemEditable;

        public bool IsItemEditable
        {
            get { return this.isItemEditable; }
            set { this.isItemEditable = value; }
        }

        private bool isDeletable;

        public bool IsDeletable
        {
            get { return this.isDeletable; }
            set { this.isDeletable = value; }
        }

        private bool isCopyable;

        public bool IsCopyable
        {
            get { return this.isCopyable; }
            set { this.isCopyable = value; }
        }

        private bool isDetailsVisible;

        public bool IsDetailsVisible
        {
            get { return this.isDetailsVisible; }
            set { this.isDetailsVisible = value; }
        }

        /// <summary>
        /// Context-menu items found by name in the ContextMenu resource, so UpdateControlStates can
        /// enable them together with the toolbar buttons.
        /// </summary>
        private MenuItem editMenuItem;

        private MenuItem deleteMenuItem;

        private MenuItem copyMenuItem;

        public DataConnectorPanel()
        {
            // In the designer the constructor stops before InitializeComponent, so no resource
            // lookups or menu building happen there.
            if (global::Morph.CSContracts.Util.WpfUtil.IsDesignMode())
            {
                return;
            }
            InitializeComponent();

            var ctxMenu = (ContextMenu)FindResource("ContextMenu");
            editMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(ctxMenu, "CopyMenuItem");
            deleteMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(ctxMenu, "PasteMenuItem");
            copyMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(ctxMenu, "DeleteMenuItem");

            // The same add menu is built twice, once for the toolbar host's dropdown and once for
            // the add menu item, so both offer identical entries.
            this.BuildAddMenu(this.addMenuHost.Menu.Items);
            this.BuildAddMenu(this.addMenuItem.Items);
            this.InitializeList();
            // InitializeClassFilter sets SelectedIndex to 0 before the control is loaded, and
            // OnClassFilterSelectionChanged ignores that change, so no reload happens during
            // construction.
            this.InitializeClassFilter();
            this.UpdateControlStates();
        }

        /// <summary>
        /// Sets up three columns with fixed widths. A double-click or other activation routes to
        /// EditSelectedConnector, and every selection change refreshes the control states and
        /// notifies the host.
        /// </summary>
        private void InitializeList()
        {
            this.connectorList.SetItemType(typeof(DataConnectorBase));
            this.connectorList.ItemContextMenu = (System.Windows.Controls.ContextMenu)this.FindResource("ContextMenu");
            this.connectorList.AddColumn(this.Localize("#{dje_z795A2F91VZLMG4MQ6R9D2WYVDNC6U_ejd}"), "#{dje_zU7YW6NAK3Z3FF8VRQV5QQF6TL4KE}", 250);
            this.connectorList.AddColumn(this.Localize("#{dje_z4QA6UX7HKQ2E5K8EG2R2QLM335WX_ejd}"), "#{dje_zUMRKD6WQ87L7L4J6Y5METC484ZD3}", 150);
            this.connectorList.AddColumn(this.Localize("#{dje_zXTZ69LENUYHK33PMR95DMY9Q2YKC_ejd}"), "#{dje_zXTZ69LENUYHK33PMR95DMY9Q2YKC_ejd}", 370);
            this.connectorList.SetItemActivatedHandler(new Action<Int32>(this.OnItemActivated));
            this.connectorList.SetSelectionChangedHandler(() =>
            {
                this.UpdateControlStates();
                this.GetRefreshCompleted()?.Invoke();
            });
        }

        /// <summary>
        /// Fills the filter with the registered class names and puts a localized "all" entry at
        /// index 0. Because of that entry, SelectedIndex &gt; 0 means a real class is selected, and
        /// the rest of the code compares connector Class against SelectedItem.ToString().
        /// </summary>
        private void InitializeClassFilter()
        {
            var types = new List<string>(ConnectorFactory.GetClassNames());
            String typeAllLocalized = this.Localize("#{dje_z8J8LPS398TC6CBN69D4CAK8CWIWL_ejd}");
            types.Insert(0, typeAllLocalized);
            this.classFilter.ItemsSource = types;
            this.classFilter.SelectedIndex = 0;
        }

        /// <summary>
        /// Groups registered connectors by group name. Groups with two or more entries become
        /// submenus ordered by group name, each listing shared entries first (by display name),
        /// then a separator, then the others. A single-entry group becomes a top-level item
        /// labelled with that entry's display name, after all submenus. For example, groups A with
        /// three entries and B with one give an "A" submenu and then B's entry as a direct item.
        /// </summary>
        private void BuildAddMenu(ItemCollection menuParent)
        {
            var groupedConnectors = ConnectorFactory.GetRegisteredConnectors().GroupBy(klass => klass.GetGroupName());
            foreach (var group in groupedConnectors.Where(grp => grp.Count() > 1).OrderBy(grp => grp.Key))
            {
                var parentMenuItem = ControlFactory.CreateMenuItem(group.Key, null, null, null);
                menuParent.Add(parentMenuItem);

                // The separator is added only when at least one shared entry exists, so a group
                // with no shared entries has no leading separator.
                var shared = group.Where(registeredClass => registeredClass.IsShared());
                if (shared.Any())
                {
                    foreach (var sharedItem in shared.OrderBy(registeredClass => registeredClass.DisplayName))
                    {
                        var childMenuItem = ControlFactory.CreateMenuItem(sharedItem.DisplayName, this.OnAddMenuItemClick, sharedItem, null);
                        parentMenuItem.Items.Add(childMenuItem);
                    }

                    parentMenuItem.Items.Add(new System.Windows.Controls.Separator());
                }

                var notShared = from registeredClass in @group where !registeredClass.IsShared() orderby registeredClass.DisplayName select registeredClass;
                foreach (var item in notShared)
                {
                    var childMenuItem = ControlFactory.CreateMenuItem(item.DisplayName, this.OnAddMenuItemClick, item, null);
                    parentMenuItem.Items.Add(childMenuItem);
                }
            }

            var standalones = from grp in groupedConnectors where grp.Count() == 1 orderby grp.Key select grp;
            foreach (var standalone in standalones)
            {
                MenuItem standaloneMenuItem = ControlFactory.CreateMenuItem(standalone.First().DisplayName, this.OnAddMenuItemClick, standalone.First(), null);
                menuParent.Add(standaloneMenuItem);
            }
        }

        private void OnContextMenuOpened(Object sender, System.Windows.RoutedEventArgs args)
        {
            UpdateControlStates();
        }

        /// <summary>
        /// Each add-menu item carries its ConnectorEntry in Tag, set when BuildAddMenu created it.
        /// </summary>
        private void OnAddMenuItemClick(Object sender, System.Windows.RoutedEventArgs args)
        {
            var registeredClass = (ConnectorEntry)((MenuItem)sender).Tag;
            AddConnector(registeredClass);
        }

        private void OnItemActivated(Int32 index)
        {
            EditSelectedConnector();
        }

        /// <summary>
        /// Return edits and Delete deletes. Ctrl+C and Ctrl+V react only when Control is the sole
        /// modifier, so Ctrl+Shift+C is ignored. Handled keys are marked so they do not propagate
        /// further.
        /// </summary>
        private void OnListKeyDown(Object sender, System.Windows.Input.KeyEventArgs args)
        {
            switch (args.Key)
            {
                case global::System.Windows.Input.Key.Return:
                    EditSelectedConnector();
                    args.Handled = true;
                    break;
                case global::System.Windows.Input.Key.Delete:
                    DeleteSelectedConnectors();
                    args.Handled = true;
                    break;
                case global::System.Windows.Input.Key.C:
                    if (args.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.Control)
                    {
                        CopySelectedConnectors();
                        args.Handled = true;
                    }

                    break;
                case global::System.Windows.Input.Key.V:
                    if (args.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.Control)
                    {
                        // PasteConnectorsAsync is async void and is not awaited; it catches its
                        // own exceptions.
                        PasteConnectorsAsync();
                        args.Handled = true;
                    }

                    break;
                default:

                    break;
            }
        }

        private void OnEditClick(Object sender, System.Windows.RoutedEventArgs args)
        {
            EditSelectedConnector();
        }

        private void OnDeleteClick(Object sender, System.Windows.RoutedEventArgs args)
        {
            DeleteSelectedConnectors();
        }

        private void OnCopyClick(Object sender, System.Windows.RoutedEventArgs args)
        {
            CopySelectedConnectors();
        }

        private void OnPasteClick(Object sender, System.Windows.RoutedEventArgs args)
        {
            PasteConnectorsAsync();
        }

        private void OnDetailsClick(Object sender, System.Windows.RoutedEventArgs args)
        {
            GetCloseRequested()?.Invoke();
        }

        /// <summary>
        /// Skips the reload before the control is loaded, which covers the initial selection set in
        /// InitializeClassFilter.
        /// </summary>
        private void OnClassFilterSelectionChanged(Object sender, System.Windows.Controls.SelectionChangedEventArgs args)
        {
            if (this.IsLoaded)
            {
                ReloadConnectors();
            }
        }
        /// <summary>
        /// Clears the list by passing null items.
        /// </summary>
        public void ClearConnectors()
        {
            this.connectorList.SetItems(null);
        }

        /// <summary>
        /// Rebuilds the list from the provider, sorted by Name and narrowed by the class filter,
        /// then selects the first connector or clears the selection when none remain. When the
        /// provider returns null, the list is not touched, but refresh-completed is still raised.
        /// </summary>
        public void ReloadConnectors()
        {
            if (GetConnectorsProvider() == null)
            {
                return;
            }

            UpdateControlStates();
            List<DataConnectorBase> validStuff;
            DataConnectorCollection passed = GetConnectorsProvider()();
            if (passed is null)
            {
                validStuff = new List<DataConnectorBase>();
            }
            else
            {
                var sorted = passed.OrderBy(e => e.Name).ToList();
                // Index 0 is the "all" entry, so filtering applies only for a real class.
                if (this.classFilter.SelectedIndex > 0)
                {
                    sorted = sorted.Where(e => e.Class == this.classFilter.SelectedItem.ToString()).ToList();
                }

                validStuff = new List<DataConnectorBase>();
                foreach (var dataConnector in sorted)
                {
                    validStuff.Add(dataConnector);
                }

                // The view is reset before the new items are set, so the list starts fresh for the
                // filtered set.
                this.connectorList.ResetView();
                this.SetConnectorItems(validStuff);
                if (validStuff.Count > 0)
                {
                    this.SelectConnector(validStuff[0]);
                }
                else
                {
                    this.SelectConnector(null);
                }
            }

            GetRefreshCompleted()?.Invoke();
        }

        private bool CanAdd()
        {
            return this.IsAddable;
        }

        /// <summary>
        /// Editing requires exactly one selected item, not merely a selection.
        /// </summary>
        private bool CanEdit()
        {
            return this.IsItemEditable && this.connectorList.HasSingleSelection(false);
        }

        private bool CanDelete()
        {
            return this.IsDeletable && this.connectorList.HasSelection();
        }

        /// <summary>
        /// Copying is refused when any selected item is an UnknownDataConnector.
        /// </summary>
        private bool CanCopy()
        {
            if (this.IsCopyable && this.connectorList.HasSelection())
            {
                return !this.GetSelectedConnectors().Any(klass => klass is UnknownDataConnector);
            }

            return false;
        }

        /// <summary>
        /// Paste is possible only while the clipboard holds data in the custom connector format, so
        /// this changes after a copy without any selection change.
        /// </summary>
        private bool CanPaste()
        {
            return this.IsAddable && System.Windows.Clipboard.ContainsData("qej_DataConnector");
        }

        private bool ShowsDetails()
        {
            return this.IsDetailsVisible;
        }

        /// <summary>
        /// Recomputes enablement for each button and its matching context-menu item from the Can*
        /// checks. The details controls are shown or hidden rather than disabled. This runs when
        /// the context menu opens, so the menu reflects the current clipboard and selection.
        /// </summary>
        public void UpdateControlStates()
        {
            global::Morph.CSContracts.Util.WpfUtil.EnableControls(CanAdd(), addMenuHost, addMenuItem);
            global::Morph.CSContracts.Util.WpfUtil.EnableControls(CanDelete(), deleteButton, deleteMenuItem);
            global::Morph.CSContracts.Util.WpfUtil.EnableControls(CanEdit(), editButton, editMenuItem);
            global::Morph.CSContracts.Util.WpfUtil.EnableControls(CanCopy(), copyButton, copyMenuItem);
            global::Morph.CSContracts.Util.WpfUtil.EnableControls(CanPaste(), pasteButton, pasteMenuItem);
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(ShowsDetails(), detailsButton, detailsMenuItem, detailsSeparator);
        }

        /// <summary>
        /// Checks run in order: the panel flag, then the presence of the lookup, then the host's
        /// confirm gate, and only then is the connector created.
        /// </summary>
        private void AddConnector(ConnectorEntry entry)
        {
            if (!CanAdd())
            {
                return;
            }

            if (GetConnectorLookup() == null)
            {
                return;
            }

            if (GetConfirmOperation() != null && !GetConfirmOperation()())
            {
                return;
            }

            DataConnectorBase attached = GetConnectorLookup()(entry);
            if (attached is null)
            {
                return;
            }

            // If the new connector's class is hidden by the filter, the filter is reset to "all".
            // That selection change reloads the list from the provider when the control is loaded,
            // and the new connector is then found by name and scrolled to instead of being added
            // directly. SingleOrDefault throws if two listed connectors share that name.
            if (this.classFilter.SelectedIndex > 0 && attached.Class != this.classFilter.SelectedItem.ToString())
            {
                this.classFilter.SelectedIndex = 0;
                this.connectorList.SetSelectedItem(this.connectorList.GetItems().Cast<DataConnectorBase>().SingleOrDefault(v => v.Name == attached.Name));
                this.connectorList.ScrollIntoView(this.connectorList.GetSelectedItem(), false);
                return;
            }

            // Otherwise the new connector is inserted straight into the current view.
            this.connectorList.AddItem(attached, true, true, true, true);
        }

        /// <summary>
        /// Editing works on a clone, so a rejected or cancelled edit leaves the listed connector
        /// unchanged. Only when the callback returns true does the clone replace the original; a
        /// failure during the replacement is shown to the user.
        /// </summary>
        private void EditSelectedConnector()
        {
            if (!CanEdit())
            {
                return;
            }

            if (GetCanEditConnector() == null)
            {
                return;
            }

            if (this.GetSelectedConnector() == null)
            {
                return;
            }

            DataConnectorBase pasted = this.GetSelectedConnector().Clone();
            if (GetCanEditConnector()(pasted, GetConfirmOperation()))
            {
                try
                {
                    this.connectorList.ReplaceItem(this.GetSelectedConnector(), pasted, true);
                }
                catch (System.Exception ex)
                {
                    AppIcons.ShowException(ex, this.Localize("#{dje_zJE846VA29HBH4DP6_ejd}"));
                }
            }
        }

        /// <summary>
        /// After the gate checks, the user confirms with a message naming the connector when one is
        /// selected, or giving the count when several are. The wait cursor is cleared on both the
        /// success and the error path. The view is refreshed whether or not the user confirmed.
        /// </summary>
        private void DeleteSelectedConnectors()
        {
            if (!CanDelete())
            {
                return;
            }

            if (GetCanDeleteConnector() == null)
            {
                return;
            }

            if (GetConfirmOperation() != null && !GetConfirmOperation()())
            {
                return;
            }

            var toRemove = this.GetSelectedConnectors();
            if (MessageBoxService.Confirm(toRemove.Count == 1 ? string.Format(this.Localize("#{dje_zWC2GQ3NUMPTDUHZECKC_ejd}"), this.GetSelectedConnector().Name) : string.Format(this.Localize("#{dje_z9XEBMVFBSN8BDGCVVE_ejd}"), toRemove.Count), this))
            {
                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    foreach (var item in toRemove)
                    {
                        // The loop stops at the first connector the host refuses to delete; later
                        // selected connectors are left in place.
                        if (!GetCanDeleteConnector()(item))
                        {
                            break;
                        }

                        this.connectorList.RemoveItem(item, false);
                    }

                    Mouse.OverrideCursor = null;
                }
                catch (System.Exception e)
                {
                    Mouse.OverrideCursor = null;
                    ErrorLogger.Log(e, null);
                    MessageBoxService.ShowError(string.Format(this.Localize("#{dje_zNS5WFQAFPLEFN7UT_ejd}"), e.Message), this);
                }
            }

            this.connectorList.RefreshView();
        }

        /// <summary>
        /// Serialises every selected connector into one XML document with a DataConnectors root.
        /// Each child element is named after the connector's runtime type name, which
        /// PasteConnectorsAsync later uses to recreate the type. Errors are logged and shown
        /// instead of being thrown.
        /// </summary>
        public void CopySelectedConnectors()
        {
            if (!CanCopy())
            {
                return;
            }

            if (GetConfirmOperation() != null && !GetConfirmOperation()())
            {
                return;
            }

            try
            {
                var saved = new XDocument();
                saved.Add(new XElement("DataConnectors"));
                foreach (var item in this.GetSelectedConnectors())
                {
                    saved.Root.Add(item.Save(item.GetType().Name));
                }

                string xml = saved.ToString();
                ColumnValues.SetClipboardData("qej_DataConnector", xml, null);
                // Refreshing here enables paste right away, because the clipboard now holds the
                // connector format.
                this.UpdateControlStates();
            }
            catch (System.Exception e)
            {
                ErrorLogger.Log(e, null);
                MessageBoxService.ShowError(string.Format(this.Localize("#{dje_zNS5WFQAFPLEFN7UT_ejd}"), e.Message), this);
            }
        }

        /// <summary>
        /// Reads the connector XML from the clipboard and recreates each child element by its
        /// element name, skipping names that Create returns null for. Each connector reads its
        /// settings, gets a unique name, is detached and is offered to the import callback. Any
        /// failure is logged and reported, but the finally block still tidies the selection and
        /// raises refresh-completed.
        /// </summary>
        public async void PasteConnectorsAsync()
        {
            try
            {
                if (!CanPaste())
                {
                    return;
                }

                if (GetCanImportConnector() == null || GetConnectorsProvider() == null)
                {
                    return;
                }

                if (GetConfirmOperation() != null && !GetConfirmOperation()())
                {
                    return;
                }

                // The wait cursor is set only after all early-return checks, so returns before
                // this point never leave it set.
                Mouse.OverrideCursor = Cursors.Wait;
                // This name list is the uniqueness set for renaming, and it grows as connectors
                // are added. Two pasted connectors with the same name therefore get different
                // names from each other as well as from existing ones.
                var localNames = GetConnectorsProvider()().Names.ToList();
                // The selection is cleared first, so the selection tidied in the finally block
                // reflects only what the paste added.
                this.connectorList.ClearSelection();
                string xml = Clipboard.GetData("qej_DataConnector").ToString();
                var doc = XDocument.Parse(xml);
                foreach (var item in doc.Root.Elements())
                {
                    var created = DataConnectorBase.Create(item.Name.ToString(), System.Guid.Empty);
                    if (created is null)
                    {
                        continue;
                    }

                    created.Read(item);

                    created.Name = NameUniquifier.MakeUnique(created.Name, localNames, false);
                    // Each detach is awaited in turn, so connectors are processed one after
                    // another in clipboard order.
                    await created.DetachPermanently(CancellationToken.None);
                    if (GetCanImportConnector()(created))
                    {
                        // A rejected connector is not added, and its name is not reserved for
                        // later items.
                        this.connectorList.AddItem(created, true, false, false, false);
                        localNames.Add(created.Name);
                    }
                }

                Mouse.OverrideCursor = null;
            }
            catch (System.Exception e)
            {
                Mouse.OverrideCursor = null;
                ErrorLogger.Log(e, null);
                MessageBoxService.ShowError(string.Format(this.Localize("#{dje_zAPBB8W8V47WK78MR_ejd}"), e.Message), this);
            }
            finally
            {
                // If anything is selected after the paste, the first selected item becomes the
                // selected item and is scrolled into view.
                if (this.connectorList.GetSelectedItems().Any())
                {
                    this.connectorList.SetSelectedItem(this.connectorList.GetSelectedItems().First());
                    this.connectorList.ScrollIntoView(this.connectorList.GetSelectedItem(), false);
                }

                this.GetRefreshCompleted()?.Invoke();
            }
        }

        /// <summary>
        /// Returns null both when nothing is selected and when more than one item is selected.
        /// </summary>
        public DataConnectorBase GetSelectedConnector()
        {
            if (this.connectorList.GetSelectedItem() == null || !this.connectorList.HasSingleSelection(false))
            {
                return null;
            }

            return (DataConnectorBase)this.connectorList.GetSelectedItem();
        }

        /// <summary>
        /// Clears the selection before selecting, so passing null leaves nothing selected, and then
        /// recomputes the control states.
        /// </summary>
        public void SelectConnector(DataConnectorBase connector)
        {
            this.connectorList.ClearSelection();
            this.connectorList.SetSelectedItem(connector);
            this.UpdateControlStates();
        }

        /// <summary>
        /// The as cast gives null when the list's items are not a List&lt;DataConnectorBase&gt;.
        /// </summary>
        public List<DataConnectorBase> GetConnectorItems()
        {
            return this.connectorList.GetItems() as List<DataConnectorBase>;
        }

        public void SetConnectorItems(List<DataConnectorBase> items)
        {
            this.connectorList.SetItems(items);
        }

        public List<DataConnectorBase> GetSelectedConnectors()
        {
            return this.connectorList.GetSelectedItems().Cast<DataConnectorBase>().ToList();
        }

        /// <summary>
        /// Selecting a class here raises the filter's selection change, which reloads the list once
        /// the control is loaded.
        /// </summary>
        public void SelectClass(string className)
        {
            this.classFilter.SelectedItem = className;
        }

        /// <summary>
        /// Null or empty names are ignored. An unknown name selects nothing through
        /// SingleOrDefault, and duplicate names make it throw.
        /// </summary>
        public void SelectConnectorByName(string connectorName)
        {
            string name = connectorName;
            if (!string.IsNullOrEmpty(name))
            {
                this.SelectConnector(this.GetConnectorItems().SingleOrDefault(v => v.Name == name));
            }
        }

        private string Localize(string key)
        {
            return Localizer.Localize(this, key);
        }

        /// <summary>
        /// Command bindings are attached to the inner list, not to the panel itself.
        /// </summary>
        public void BindCommand(CommandSource source)
        {
            CommandBinder.Bind(this.connectorList, source);
        }

        public void UnbindCommand(CommandSource source)
        {
            CommandBinder.Unbind(this.connectorList, source);
        }
    }
}
