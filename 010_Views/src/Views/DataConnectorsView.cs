/*
 * A WPF user control that lists data connectors in a grid and lets the user create, edit, delete,
 * copy and paste them. IsShared decides whether it works on the project's own collection or on the
 * shared repository. The constructor builds the menus, grid columns and class filter, and
 * subscribes to clipboard changes; each button, menu item or key press goes to one of a few
 * operation methods. The checked rows of the grid are the working selection, and UpdateControls
 * re-enables buttons and menu items from the grid and clipboard state after each change. Copy and
 * paste move connectors through the clipboard as one XML document with a child element per
 * connector.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed partial class DataConnectorsView : UserControl
    {
        /// <summary>
        /// Backing field for IsShared; every operation branches on it to choose between the
        /// project's connector collection and the shared repository.
        /// </summary>
        private bool isShared;
        /// <summary>
        /// The context-menu items are looked up once from the resource menu so UpdateControls can
        /// enable or disable them together with their toolbar buttons.
        /// </summary>
        private MenuItem editContextItem;
        private MenuItem deleteContextItem;
        private MenuItem copyContextItem;

        /// <summary>
        /// Raised when the grid selection changes and at the end of every paste, so an enclosing
        /// view can react.
        /// </summary>
        public event EventHandler ContentChanged;

        public DataConnectorsView()
        {
            InitializeComponent();
            // The menu resource is fetched by key, its items are found by logical name, and the
            // same resource key is attached to the grid below.
            ContextMenu menu = (ContextMenu)FindResource(ResourceStrings.Lookup(1419679960));
            editContextItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, ResourceStrings.Lookup(1419679977));
            deleteContextItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, ResourceStrings.Lookup(1419679998));
            copyContextItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, ResourceStrings.Lookup(1419679886));
            // The descriptor menu is built twice, once for the new-connector button's dropdown and
            // once for the main connector menu, because each call creates its own MenuItem
            // instances and a WPF element can have only one parent.
            BuildNewConnectorMenu(newConnectorButton.GetContextMenu().Items);
            BuildNewConnectorMenu(connectorMenu.Items);
            connectorGrid.SetItemType(typeof(DataConnectorBase));
            connectorGrid.SetContextMenu((ContextMenu)FindResource(ResourceStrings.Lookup(1419679960)));
            // Each column takes two looked-up strings and a width in pixels.
            connectorGrid.AddItem(ResourceStrings.Lookup(1419682697), ResourceStrings.Lookup(1419670717), 200);
            connectorGrid.AddItem(ResourceStrings.Lookup(1419679896), ResourceStrings.Lookup(1419679896), 125);
            connectorGrid.AddItem(ResourceStrings.Lookup(1419672330), ResourceStrings.Lookup(1419670872), 150);
            connectorGrid.AddItem(ResourceStrings.Lookup(1419679908), ResourceStrings.Lookup(1419651516), 300);
            // Double-click ignores the row index and edits the current item, which EditConnector
            // accepts only when it is also checked.
            connectorGrid.SetItemDoubleClickHandler((int index) => EditConnector());
            // Control states are refreshed before ContentChanged listeners run, so they see
            // up-to-date buttons.
            connectorGrid.SetSelectionChangedHandler(() =>
            {
                UpdateControls();
                OnContentChanged(EventArgs.Empty);
            });
            // Index 0 is an extra entry meaning no filter; RefreshConnectors and CreateConnector
            // treat SelectedIndex 0 as all classes and any higher index as a class name.
            List<string> classes = new List<string>(ConnectorCatalog.GetClassNames());
            classes.Insert(0, ResourceStrings.Lookup(1419664147));
            classSelector.ItemsSource = classes;
            // This fires OnClassSelectionChanged, but that handler refreshes only once IsLoaded is
            // true, so no data is loaded during construction.
            classSelector.SelectedIndex = 0;
            // Subscribed here and again on every Loaded; removing before adding keeps exactly one
            // subscription whether the control loads for the first time or is reloaded after
            // Unloaded removed it.
            AppServices.GetMainController().GetClipboardMonitor().ClipboardChanged += OnClipboardChanged;
            Loaded += (s, e) =>
            {
                AppServices.GetMainController().GetClipboardMonitor().ClipboardChanged -= OnClipboardChanged;
                AppServices.GetMainController().GetClipboardMonitor().ClipboardChanged += OnClipboardChanged;
                UpdateControls();
            };
            // Unsubscribing on unload stops the clipboard monitor from calling into a detached
            // view.
            Unloaded += (s, e) => AppServices.GetMainController().GetClipboardMonitor().ClipboardChanged -= OnClipboardChanged;
        }

        /// <summary>
        /// The setter does not refresh the grid, so callers set it before calling
        /// RefreshConnectors.
        /// </summary>
        public bool IsShared
        {
            get { return isShared; }
            set { isShared = value; }
        }

        /// <summary>
        /// Descriptors are grouped by group name. Groups with more than one descriptor become
        /// submenus sorted by key, with featured entries first, a separator, then the rest, each
        /// part sorted by display name. Single-descriptor groups are added flat after all submenus.
        /// Example: group A with three descriptors (one featured) and group B with one give submenu
        /// A holding one item, a separator and two items, followed by a plain item for B's
        /// descriptor.
        /// </summary>
        private void BuildNewConnectorMenu(ItemCollection items)
        {
            // groups is a deferred query and is evaluated again by each of the two loops below.
            IEnumerable<IGrouping<string, ConnectorDescriptor>> groups = ConnectorCatalog.GetDescriptors().GroupBy(descriptor => descriptor.GetGroupName());

            foreach (IGrouping<string, ConnectorDescriptor> group in groups.Where(g => g.Count() > 1).OrderBy(g => g.Key))
            {
                MenuItem groupItem = new MenuItem { Header = WpfUtil.RemoveMnemonic(group.Key) };
                items.Add(groupItem);

                IEnumerable<ConnectorDescriptor> featured = group.Where(descriptor => descriptor.IsFeatured());
                if (featured.Any())
                {
                    foreach (ConnectorDescriptor descriptor in featured.OrderBy(d => d.DisplayName))
                    {
                        // The descriptor rides in Tag so a single click handler serves every
                        // generated item.
                        MenuItem item = new MenuItem { Header = WpfUtil.RemoveMnemonic(descriptor.DisplayName), Tag = descriptor };
                        item.Click += OnNewConnectorClick;
                        groupItem.Items.Add(item);
                    }
                    // The separator is added only when the group has featured entries, so a group
                    // without them does not start with a separator.
                    groupItem.Items.Add(new Separator());
                }

                foreach (ConnectorDescriptor descriptor in group.Where(d => !d.IsFeatured()).OrderBy(d => d.DisplayName))
                {
                    MenuItem item = new MenuItem { Header = WpfUtil.RemoveMnemonic(descriptor.DisplayName), Tag = descriptor };
                    item.Click += OnNewConnectorClick;
                    groupItem.Items.Add(item);
                }
            }

            // Singleton groups are not wrapped in a submenu; the lone descriptor's display name
            // becomes the item header.
            foreach (IGrouping<string, ConnectorDescriptor> group in groups.Where(g => g.Count() == 1).OrderBy(g => g.Key))
            {
                MenuItem item = new MenuItem { Header = WpfUtil.RemoveMnemonic(group.First().DisplayName), Tag = group.First() };
                item.Click += OnNewConnectorClick;
                items.Add(item);
            }
        }

        private void OnContextMenuOpened(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        /// <summary>
        /// Tag holds the descriptor set by BuildNewConnectorMenu.
        /// </summary>
        private void OnNewConnectorClick(object sender, RoutedEventArgs e)
        {
            ConnectorDescriptor descriptor = (ConnectorDescriptor)((MenuItem)sender).Tag;
            CreateConnector(descriptor);
        }

        /// <summary>
        /// Return edits and Delete removes; C and V act only when Control is the sole modifier, so
        /// Ctrl+Shift+C is left unhandled.
        /// </summary>
        private void OnGridKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    EditConnector();
                    e.Handled = true;
                    break;
                case Key.Delete:
                    DeleteConnectors();
                    e.Handled = true;
                    break;
                case Key.C:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                    {
                        CopyConnectors();
                        e.Handled = true;
                    }
                    break;
                case Key.V:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                    {
                        PasteConnectors();
                        e.Handled = true;
                    }
                    break;
            }
        }

        private void OnEditClick(object sender, RoutedEventArgs e)
        {
            EditConnector();
        }

        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            DeleteConnectors();
        }

        private void OnCopyClick(object sender, RoutedEventArgs e)
        {
            CopyConnectors();
        }

        private void OnPasteClick(object sender, RoutedEventArgs e)
        {
            PasteConnectors();
        }

        private void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            RefreshConnectors();
        }

        /// <summary>
        /// The guard skips the event raised by the constructor's initial SelectedIndex assignment.
        /// </summary>
        private void OnClassSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded)
            {
                RefreshConnectors();
            }
        }

        /// <summary>
        /// Loads the shared repository (showing an error on failure) or the project's collection,
        /// sorts by name, applies the class filter and selects the first row. If the shared load
        /// fails, connectors is null and the grid keeps its previous items; only the control states
        /// are updated.
        /// </summary>
        public void RefreshConnectors()
        {
            DataConnectorCollection connectors = IsShared ? LoadSharedConnectors(true) : AppServices.GetDefault().DataConnectors;
            List<DataConnectorBase> items = new List<DataConnectorBase>();
            if (connectors != null)
            {
                List<DataConnectorBase> sorted = connectors.OrderBy(connector => connector.Name).ToList();
                if (classSelector.SelectedIndex > 0)
                {
                    // The connector's Class is compared with the selected combo text; index 0 is
                    // the no-filter entry inserted in the constructor.
                    sorted = sorted.Where(connector => connector.Class == classSelector.SelectedItem.ToString()).ToList();
                }
                foreach (DataConnectorBase connector in sorted)
                {
                    items.Add(connector);
                }
                connectorGrid.SetItemsSource(items);
                if (items.Count > 0)
                {
                    // Making the first row current after a reload gives Edit a target at once; an
                    // empty result clears the current item.
                    SetSelectedConnector(items[0]);
                }
                else
                {
                    SetSelectedConnector(null);
                }
            }
            UpdateControls();
        }

        private bool HasCheckedConnectors()
        {
            return connectorGrid.HasCheckedItems();
        }

        /// <summary>
        /// Edit needs the current row to be checked as well as current, the same rule
        /// GetSelectedConnector applies.
        /// </summary>
        private bool IsCurrentConnectorChecked()
        {
            return connectorGrid.IsCurrentItemChecked(false);
        }

        /// <summary>
        /// Copy is allowed only when something is checked and none of the checked connectors is an
        /// UnknownDataConnector.
        /// </summary>
        private bool CanCopy()
        {
            if (connectorGrid.HasCheckedItems())
            {
                return !GetSelectedConnectors().Any(connector => connector is UnknownDataConnector);
            }
            return false;
        }

        private bool CanPaste()
        {
            // Paste depends only on the clipboard holding the format written by CopyConnectors,
            // not on whether its contents will parse.
            return Clipboard.ContainsData(ResourceStrings.Lookup(1419679920));
        }

        private bool CanRefresh()
        {
            // Refresh is offered only in shared mode.
            return IsShared;
        }

        /// <summary>
        /// Called after changes to the selection, clipboard or content; each call pairs a toolbar
        /// button with its menu item so both keep the same enabled state.
        /// </summary>
        private void UpdateControls()
        {
            WpfUtil.EnableControls(HasCheckedConnectors(), new UIElement[] { deleteButton, deleteContextItem });
            WpfUtil.EnableControls(IsCurrentConnectorChecked(), new UIElement[] { editButton, editContextItem });
            WpfUtil.EnableControls(CanCopy(), new UIElement[] { copyButton, copyContextItem });
            WpfUtil.EnableControls(CanPaste(), new UIElement[] { pasteButton, pasteMenuItem });
            WpfUtil.EnableControls(CanRefresh(), new UIElement[] { refreshButton, refreshMenuItem });
        }

        /// <summary>
        /// Returns early if shared access cannot be ensured. A dialog creates the connector. If the
        /// current filter would hide its class, the filter is reset to all, which reloads the grid
        /// through OnClassSelectionChanged, and the new connector is found by name and scrolled
        /// into view. Otherwise the grid is updated with the returned object.
        /// </summary>
        private void CreateConnector(ConnectorDescriptor descriptor)
        {
            if (IsShared && !AppServices.EnsureSharedAccess())
            {
                return;
            }
            DataConnectorBase connector = ConnectorDialogs.CreateConnector(descriptor, IsShared, WpfUtil.FindParentByType<Window>(this));
            if (connector != null)
            {
                if (classSelector.SelectedIndex > 0 && connector.Class != classSelector.SelectedItem.ToString())
                {
                    classSelector.SelectedIndex = 0;
                    // The lookup is by Name in the list rebuilt by the filter reset;
                    // SingleOrDefault yields null when no item has that name and throws when more
                    // than one does.
                    connectorGrid.SetCurrentItem(connectorGrid.GetItemsSource().Cast<DataConnectorBase>().SingleOrDefault(item => item.Name == connector.Name));
                    connectorGrid.ScrollItemIntoView(connectorGrid.GetCurrentItem());
                }
                else
                {
                    connectorGrid.UpdateItemState(connector, true, true, true, true);
                }
                // Shared connectors of one particular class are also reloaded in the workspace, as
                // EditConnector does after a successful edit.
                if (IsShared && connector.Class == ResourceStrings.Lookup(1419644558))
                {
                    AppServices.GetWorkspace().ReloadSharedConnector(connector.Name);
                }
            }
        }

        /// <summary>
        /// The name is captured before the dialog so that, when the dialog returns false but
        /// reports reloadRequired, the stored shared version can be found by that name and swapped
        /// into the grid in place of the in-memory object.
        /// </summary>
        private void EditConnector()
        {
            if (GetSelectedConnector() == null)
            {
                return;
            }
            if (IsShared && !AppServices.EnsureSharedAccess())
            {
                return;
            }
            string name = GetSelectedConnector().Name;
            bool reloadRequired;
            if (ConnectorDialogs.EditConnector(GetSelectedConnector(), IsShared, out reloadRequired, null))
            {
                // RefreshSelection redraws the edited row.
                connectorGrid.RefreshSelection();
                if (IsShared && GetSelectedConnector().Class == ResourceStrings.Lookup(1419644558))
                {
                    AppServices.GetWorkspace().ReloadSharedConnector(GetSelectedConnector().Name);
                }
            }
            else if (IsShared & reloadRequired)
            {
                try
                {
                    // Repository failures here are reported and not rethrown, so the grid keeps
                    // the old object.
                    DataConnectorBase reloaded = AppServices.GetSharedConnectorRepository().GetDataConnectorCollection().FindByKey(name);
                    connectorGrid.ReplaceItem(GetSelectedConnector(), reloaded, true);
                }
                catch (Exception ex)
                {
                    AppServices.ReportError(ex, ResourceStrings.Lookup(1419680080));
                }
            }
        }

        /// <summary>
        /// Requires at least one checked connector and a confirmation, which is asked before shared
        /// access is checked. Each connector is removed from its store, unchecked in the grid and
        /// logged. Errors end the loop early, but the finally block still reloads shared data or
        /// marks the project modified, so deletions made before the failure show up.
        /// </summary>
        private void DeleteConnectors()
        {
            if (!HasCheckedConnectors())
            {
                return;
            }
            List<DataConnectorBase> selected = GetSelectedConnectors();
            // One connector gives a question built around its name; several give a template
            // formatted with the count, for example 3 for three checked rows.
            string question = selected.Count == 1
                ? ResourceStrings.Lookup(1419680043) + selected[0].Name + ResourceStrings.Lookup(1419680048)
                : string.Format(ResourceStrings.Lookup(1419680123), selected.Count);
            if (!MessageService.Confirm(question, null))
            {
                return;
            }
            if (IsShared && !AppServices.EnsureSharedAccess())
            {
                return;
            }
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // GetSelectedConnectors returns a new list, so unchecking rows inside the loop
                // does not change what is iterated.
                foreach (DataConnectorBase connector in GetSelectedConnectors())
                {
                    // Shared connectors are deleted through the repository; project connectors are
                    // removed from the collection after casting it to
                    // Collection<DataConnectorBase>.
                    if (IsShared)
                    {
                        AppServices.GetSharedConnectorRepository().Delete(connector);
                    }
                    else
                    {
                        ((Collection<DataConnectorBase>)AppServices.GetDefault().DataConnectors).Remove(connector);
                    }
                    connectorGrid.SetItemChecked(connector, false);
                    ActivityLog.LogDeleted(connector.Name, IsShared);
                }
                // The cursor is reset on the success and error paths because the finally block
                // does not touch it.
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                string message = ResourceStrings.Lookup(1419680220);
                Mouse.OverrideCursor = null;
                ActivityLog.LogError(ex, null);
                // A failed write to a read-only store gets a fixed suffix instead of the exception
                // text.
                if (DataConnectorRepository.IsAttemptWriteReadOnlyException(ex))
                {
                    MessageService.ShowError(message + ResourceStrings.Lookup(1419683805), null);
                }
                else
                {
                    MessageService.ShowError(message + ex.Message, null);
                }
            }
            finally
            {
                // LoadSharedConnectors(false) fails silently and yields null.
                if (IsShared)
                {
                    AppServices.GetDefault().SharedDataConnectors = LoadSharedConnectors(false);
                }
                else
                {
                    AppServices.GetProject().MarkModified();
                }
                connectorGrid.RefreshSelection();
            }
        }

        /// <summary>
        /// Each checked connector is saved under the root element with its runtime type name as the
        /// element name; PasteConnectors passes that name to DataConnectorBase.Create to rebuild
        /// the same type.
        /// </summary>
        public void CopyConnectors()
        {
            if (!CanCopy())
            {
                return;
            }
            try
            {
                XDocument document = new XDocument();
                document.Add(new XElement(ResourceStrings.Lookup(1419680252)));
                foreach (DataConnectorBase connector in GetSelectedConnectors())
                {
                    document.Root.Add(connector.Save(connector.GetType().Name));
                }
                string text = document.ToString();
                // The text goes under the same custom format that CanPaste checks, and
                // UpdateControls then enables Paste.
                ClipboardHelper.SetData(ResourceStrings.Lookup(1419679920), text, null);
                UpdateControls();
            }
            catch (Exception ex)
            {
                ActivityLog.LogError(ex, null);
                MessageService.ShowError(ResourceStrings.Lookup(1419669236) + ex.Message, null);
            }
        }

        /// <summary>
        /// Parses the clipboard XML and creates a connector for each child element from the element
        /// name, skipping elements for which Create returns null. Each connector reads its
        /// settings, is renamed to be unique in the target store, inserted and logged. The finally
        /// block reloads or marks the project, picks a current row and always raises
        /// ContentChanged, even after an error.
        /// </summary>
        public void PasteConnectors()
        {
            try
            {
                if (!CanPaste())
                {
                    return;
                }
                if (IsShared && !AppServices.EnsureSharedAccess())
                {
                    return;
                }
                Mouse.OverrideCursor = Cursors.Wait;
                connectorGrid.Recalculate(false);
                XDocument document = XDocument.Parse(Clipboard.GetData(ResourceStrings.Lookup(1419679920)).ToString());
                foreach (XElement element in document.Root.Elements())
                {
                    DataConnectorBase connector = DataConnectorBase.Create(element.Name.ToString());
                    if (connector != null)
                    {
                        connector.Read(element);
                        // Existing names are fetched again for each element, so connectors pasted
                        // earlier in the same loop count as taken; two pasted copies of X into a
                        // store that already holds X each get a different name from MakeUnique.
                        IEnumerable<string> existingNames = IsShared ? AppServices.GetSharedConnectorRepository().Names : AppServices.GetDefault().DataConnectors.Names;
                        connector.Name = UniqueNameGenerator.MakeUnique(connector.Name, existingNames);
                        if (IsShared)
                        {
                            AppServices.GetSharedConnectorRepository().Insert(connector, true);
                        }
                        else
                        {
                            ((Collection<DataConnectorBase>)AppServices.GetDefault().DataConnectors).Add(connector);
                        }
                        connectorGrid.UpdateItemState(connector, true, false, false, false);
                        ActivityLog.LogPasted(connector.Name);
                    }
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                string message = ResourceStrings.Lookup(1419680151);
                Mouse.OverrideCursor = null;
                ActivityLog.LogError(ex, null);
                if (DataConnectorRepository.IsAttemptWriteReadOnlyException(ex))
                {
                    MessageService.ShowError(message + ResourceStrings.Lookup(1419683805), null);
                }
                else
                {
                    MessageService.ShowError(message + ex.Message, null);
                }
            }
            finally
            {
                if (IsShared)
                {
                    AppServices.GetDefault().SharedDataConnectors = LoadSharedConnectors(false);
                }
                else
                {
                    AppServices.GetProject().MarkModified();
                }
                // The first checked row becomes current and is scrolled into view; with nothing
                // checked, the selection is only redrawn.
                connectorGrid.SetCurrentItem(connectorGrid.GetCheckedItems().Cast<object>().FirstOrDefault());
                if (connectorGrid.GetCurrentItem() != null)
                {
                    connectorGrid.ScrollItemIntoView(connectorGrid.GetCurrentItem());
                }
                else
                {
                    connectorGrid.RefreshSelection();
                }
                OnContentChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// showError decides whether the failure message is shown; a null return tells
        /// RefreshConnectors and the post-change reloads that loading failed.
        /// </summary>
        private DataConnectorCollection LoadSharedConnectors(bool showError)
        {
            try
            {
                return AppServices.GetSharedConnectorRepository().GetDataConnectorCollection();
            }
            catch (Exception ex)
            {
                if (showError)
                {
                    MessageService.ShowError(ResourceStrings.Lookup(1419680176) + ex.Message, null);
                }
                return null;
            }
        }

        /// <summary>
        /// A row that is current but unchecked counts as no selection, which is also why Edit is
        /// disabled for it.
        /// </summary>
        public DataConnectorBase GetSelectedConnector()
        {
            if (connectorGrid.GetCurrentItem() == null || !connectorGrid.IsCurrentItemChecked(false))
            {
                return null;
            }
            return (DataConnectorBase)connectorGrid.GetCurrentItem();
        }

        public void SetSelectedConnector(DataConnectorBase connector)
        {
            connectorGrid.SetCurrentItem(connector);
            UpdateControls();
        }

        /// <summary>
        /// The checked rows, not the current row, are the selection for delete and copy; each call
        /// builds a new list.
        /// </summary>
        public List<DataConnectorBase> GetSelectedConnectors()
        {
            return connectorGrid.GetCheckedItems().Cast<DataConnectorBase>().ToList();
        }

        /// <summary>
        /// Binding is delegated to CommandBinder with the grid as target; DetachCommand reverses
        /// it.
        /// </summary>
        public void AttachCommand(ConnectorCommand command)
        {
            CommandBinder.Attach(connectorGrid, command);
        }

        public void DetachCommand(ConnectorCommand command)
        {
            CommandBinder.Detach(connectorGrid, command);
        }

        private void OnContentChanged(EventArgs e)
        {
            ContentChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Clipboard changes made anywhere re-evaluate whether Paste is available.
        /// </summary>
        private void OnClipboardChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }
    }
}
