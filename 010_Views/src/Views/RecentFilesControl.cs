/*
 * Shows the recent-items list as clickable file entries, each with a context menu to open,
 * explore, pin, unpin or remove it. ReloadFiles reads the global recent-items list and reuses a
 * cached FileItem per lowercased path while the file's last write time is unchanged; otherwise it
 * builds and lays out a new one. Opening a context menu stores its FileItem in selectedItem and
 * calls RebuildMenu, and the ShortcutManager callbacks use that selection to decide which commands
 * are enabled and visible. Open, pin and unpin are raised as events carrying the full path, while
 * remove edits the global list itself and reloads. Shortcuts are registered on Loaded and cleared
 * on Unloaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class RecentFilesControl : UserControl
    {
        /// <summary>
        /// Looked up once in the constructor and passed to every newly built FileItem for its text
        /// layout.
        /// </summary>
        private readonly Brush textBrush;

        /// <summary>
        /// Set to true at the end of each ReloadFiles and never reset here, so it records that at
        /// least one reload has run.
        /// </summary>
        private bool filesLoaded;

        /// <summary>
        /// Keyed by the lowercased path, so paths that differ only in letter case share one entry;
        /// each value pairs the last write time seen when the item was built with the built
        /// FileItem.
        /// </summary>
        private readonly Dictionary<string, Tuple<DateTime?, FileItem>> fileCache = new Dictionary<string, Tuple<DateTime?, FileItem>>();

        /// <summary>
        /// Set when a context menu opens; every menu command and every enabled or visible query
        /// works on this item.
        /// </summary>
        private FileItem selectedItem;

        private ContextMenu fileMenu;

        private MenuItem openMenuItem;

        private MenuItem exploreMenuItem;

        private MenuItem pinMenuItem;

        private MenuItem unpinMenuItem;

        private MenuItem removeMenuItem;

        public ShortcutManager Shortcuts = new ShortcutManager();

        public RecentFilesControl()
        {
            this.InitializeComponent();
            this.FindMenuItems();
            // The menu lookups and this resource lookup come after InitializeComponent, which
            // loads the control's resources.
            this.textBrush = (Brush)base.FindResource(ResourceStrings.ResolveString(548577505));
        }

        /// <summary>
        /// Hides the inherited WPF IsLoaded with `new`; it reports whether ReloadFiles has run, not
        /// whether the element is in the visual tree.
        /// </summary>
        public new bool IsLoaded()
        {
            return this.filesLoaded;
        }

        private void SetFilesLoaded(bool b)
        {
            this.filesLoaded = b;
        }

        private bool SelectedIsPrimary()
        {
            // A missing selection counts as not primary, so pin is then both hidden and disabled.
            return this.selectedItem?.IsPrimaryExtension() ?? false;
        }

        private bool SelectedIsSecondary()
        {
            return this.selectedItem?.IsSecondaryExtension() ?? false;
        }

        private void OnLoaded(object b, RoutedEventArgs d)
        {
            this.RegisterShortcuts();
        }

        private void OnUnloaded(object b, RoutedEventArgs d)
        {
            // Pairs with RegisterShortcuts in OnLoaded, so shortcuts are only registered while the
            // control is loaded.
            this.Shortcuts.Clear3();
        }

        private void RegisterShortcuts()
        {
            this.Shortcuts.Reset();
            // Each command name is tied to its menu item; the same names are compared again in the
            // triggered handler and in both query handlers, so a name changed here must change
            // there too.
            this.Shortcuts.Register(ResourceStrings.ResolveString(548664338), this.openMenuItem, null);
            this.Shortcuts.Register(ResourceStrings.ResolveString(548497043), this.exploreMenuItem, null);
            this.Shortcuts.Register(ResourceStrings.ResolveString(548497024), this.pinMenuItem, null);
            this.Shortcuts.Register(ResourceStrings.ResolveString(548496990), this.unpinMenuItem, null);
            this.Shortcuts.Register(ResourceStrings.ResolveString(548612714), this.removeMenuItem, null);
            this.Shortcuts.SetHostElement(this);
            this.Shortcuts.AddDiagramRequestedHandler(new CanExecuteHandler(this.OnCanExecuteRequested));
            this.Shortcuts.AddDependencyRequestedHandler(new CommandIsVisibleHandler(this.OnIsVisibleRequested));
            // Dispatches on the command name; a name that matches none of the five does nothing.
            this.Shortcuts.AddTriggeredHandler(new CommandExecutedHandler(delegate (object sender, NamedValueEventArgs e)
            {
                string x = e.GetName();
                if (x == ResourceStrings.ResolveString(548664338))
                {
                    this.OpenSelected();
                }
                else if (x == ResourceStrings.ResolveString(548497043))
                {
                    this.ExploreSelected();
                }
                else if (x == ResourceStrings.ResolveString(548497024))
                {
                    this.PinSelected();
                }
                else if (x == ResourceStrings.ResolveString(548496990))
                {
                    this.UnpinSelected();
                }
                else if (x == ResourceStrings.ResolveString(548612714))
                {
                    this.RemoveSelected();
                }
            }));
            // Queries command state once right after registration so the menu matches the current
            // selection.
            this.RebuildMenu();
        }

        private void OnIsVisibleRequested(object b, MessageEventArgs2 d)
        {
            // Pin is shown only for a primary-extension item and unpin only for a
            // secondary-extension one; every other command is always shown.
            string x = d.GetMessage();
            if (x == ResourceStrings.ResolveString(548497024))
            {
                d.SetProceed(this.SelectedIsPrimary());
                return;
            }
            if (x == ResourceStrings.ResolveString(548496990))
            {
                d.SetProceed(this.SelectedIsSecondary());
                return;
            }
            d.SetProceed(true);
        }

        public void RebuildMenu()
        {
            // Called again whenever the selection changes, so the state callbacks are re-run for
            // the new selectedItem.
            this.Shortcuts.RequestAll();
        }

        private void OnCanExecuteRequested(object b, StatusEventArgs d)
        {
            string x = d.GetMessage();
            if (x == ResourceStrings.ResolveString(548497024))
            {
                d.SetIsHandled(this.SelectedIsPrimary());
                return;
            }
            if (x == ResourceStrings.ResolveString(548496990))
            {
                d.SetIsHandled(this.SelectedIsSecondary());
                return;
            }
            // Commands other than pin and unpin are enabled whenever any item is selected.
            d.SetIsHandled(this.selectedItem != null);
        }

        private void FindMenuItems()
        {
            this.fileMenu = (ContextMenu)base.FindResource(ResourceStrings.ResolveString(548497018));
            // Items are found by name in the menu's logical tree; the cast throws if the found
            // node is not a MenuItem.
            this.openMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.fileMenu, ResourceStrings.ResolveString(548497003));
            this.exploreMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.fileMenu, ResourceStrings.ResolveString(548496925));
            this.pinMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.fileMenu, ResourceStrings.ResolveString(548496903));
            this.unpinMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.fileMenu, ResourceStrings.ResolveString(548496930));
            this.removeMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.fileMenu, ResourceStrings.ResolveString(548496891));
        }

        /// <summary>
        /// Entries whose paths are no longer valid are dropped (RemoveInvalid) before the list is read, so the view shows the current recent-items state.
        /// </summary>
        public void ReloadFiles()
        {
            GlobalAccessor.GetRecentItems().RemoveInvalid();
            if (!CollectionUtil.IsListNullOrEmpty(GlobalAccessor.GetRecentItems().GetItems()))
            {
                List<FileItem> list = new List<FileItem>();
                foreach (ExternalFileReference catalogDocument in GlobalAccessor.GetRecentItems().GetItems())
                {
                    // Stays null when reading the file time throws; a null time still matches a
                    // cached null time below, so such an entry keeps its cached item.
                    DateTime? dateTime = null;
                    try
                    {
                        dateTime = new DateTime?(new FileInfo(catalogDocument.GetPath()).LastWriteTime);
                    }
                    catch
                    {
                    }
                    // Lowercasing makes the cache lookup ignore letter case.
                    string text = catalogDocument.GetPath().ToLower();
                    if (this.fileCache.ContainsKey(text))
                    {
                        DateTime? item = this.fileCache[text].Item1;
                        DateTime? dateTime2 = dateTime;
                        // True when both times are null or both hold the same value; e.g. cached
                        // 10:00 against a current 10:05 fails, so the item is rebuilt and the
                        // cache entry replaced.
                        if ((item.HasValue == dateTime2.HasValue && (!item.HasValue || item.GetValueOrDefault() == dateTime2.GetValueOrDefault())))
                        {
                            list.Add(this.fileCache[text].Item2);
                            continue;
                        }
                    }
                    FileItem item2 = new FileItem(catalogDocument);
                    // Each new item is laid out for a width of 300 with the control's font and
                    // text brush; cached items skip this step.
                    item2.UpdateLocation(300.0, base.FontFamily, base.FontSize, this.textBrush);
                    list.Add(item2);
                    this.fileCache[text] = new Tuple<DateTime?, FileItem>(dateTime, item2);
                }
                // A new list is built on every reload, so ItemsSource always receives a fresh
                // reference.
                this.FileList.ItemsSource = list;
            }
            else
            {
                // With no items, UpdateVisibility sees zero entries and shows EmptyLabel instead
                // of the list.
                this.FileList.ItemsSource = null;
            }
            this.UpdateVisibility();
            this.SetFilesLoaded(true);
        }

        private void FileButton_Click(object b, RoutedEventArgs d)
        {
            // The button's Tag carries the FileItem it was created for.
            FileItem recentMenuItem = ((Button)b).Tag as FileItem;
            this.RaiseOpenRequested(recentMenuItem.FullPath);
        }

        private void FileMenu_Opened(object b, RoutedEventArgs d)
        {
            ContextMenu contextMenu = (ContextMenu)b;
            // The menu's DataContext is the FileItem it was opened on; RebuildMenu then refreshes
            // command state for that item.
            this.selectedItem = (FileItem)contextMenu.DataContext;
            this.RebuildMenu();
        }

        private void OpenSelected()
        {
            if (this.selectedItem != null)
            {
                this.RaiseOpenRequested(this.selectedItem.FullPath);
            }
        }

        private void PinSelected()
        {
            if (this.selectedItem != null)
            {
                this.RaisePinRequested(this.selectedItem.FullPath);
            }
        }

        private void UnpinSelected()
        {
            if (this.selectedItem != null)
            {
                this.RaiseUnpinRequested(this.selectedItem.FullPath);
            }
        }

        private void RemoveSelected()
        {
            if (this.selectedItem != null)
            {
                // Unlike pin and unpin, removal changes the global recent-items list here and
                // reloads to show the result.
                GlobalAccessor.GetRecentItems().RemoveItem(this.selectedItem.GetSource());
                this.ReloadFiles();
            }
        }

        private void ExploreSelected()
        {
            try
            {
                if (this.selectedItem != null)
                {
                    // Errors from exploring are passed to Global.HandleException instead of
                    // reaching the command handler.
                    FileSystemUtil.ExploreFile(this.selectedItem.FullPath);
                }
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, null, null);
            }
        }

        private void UpdateVisibility()
        {
            // The two calls use opposite conditions, so exactly one of FileList and EmptyLabel is
            // visible.
            WpfUtil.SetVisibility(this.FileList.Items.Count > 0, new UIElement[]
            {
                this.FileList
            });
            WpfUtil.SetVisibility(this.FileList.Items.Count == 0, new UIElement[]
            {
                this.EmptyLabel
            });
        }

        public event StringEventHandler OpenRequested;

        public event StringEventHandler PinRequested;

        public event StringEventHandler UnpinRequested;

        protected void RaiseOpenRequested(StringEventArgs b)
        {
            // Raised synchronously with this control as sender; with no subscribers nothing
            // happens.
            this.OpenRequested?.Invoke(this, b);
        }

        protected void RaiseOpenRequested(string b)
        {
            this.RaiseOpenRequested(new StringEventArgs(b));
        }

        protected void RaisePinRequested(StringEventArgs b)
        {
            this.PinRequested?.Invoke(this, b);
        }

        protected void RaisePinRequested(string b)
        {
            this.RaisePinRequested(new StringEventArgs(b));
        }

        protected void RaiseUnpinRequested(StringEventArgs b)
        {
            this.UnpinRequested?.Invoke(this, b);
        }

        protected void RaiseUnpinRequested(string b)
        {
            this.RaiseUnpinRequested(new StringEventArgs(b));
        }
    }
}
