using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// This is the TabControl which holds the <see cref="AnalysisTab"/>s.
    /// </summary>
    internal sealed class DatasetSelector : ReorderableTabControl
    {
        /// <summary>
        /// Location saved by the owner and handed to every tab created after it is set; tabs that
        /// already exist keep what they were given.
        /// </summary>
        private LocationAndSize _savedLocation;
        /// <summary>
        /// Kept as a separate LocationAndSize from the location so that AddItem can apply the two
        /// independently.
        /// </summary>
        private LocationAndSize _savedSize;
        private FontSizeSetting _itemOptions;

        #region ctors

        /// <summary>
        /// Default ctor which invokes the base class ctor and applies the template.
        /// </summary>
        public DatasetSelector()
            : base(false)
        {
            // The template is resolved through the resource lookup when the control is built, so a
            // missing key fails here rather than later.
            this.Template = (ControlTemplate)this.FindResource(ResourceStrings.ResolveString(548498525));
            // The control may have no tabs at all, which is why the find methods and
            // GetSelectedItem can return null.
            this.SetAllowEmpty(true);
        }

        #endregion ctors

        /// <summary>
        /// Every tab handler casts the sender to AnalysisTab, so these handlers must only be
        /// attached to AnalysisTab instances, as AddItem does.
        /// </summary>
        private void ItemOnDatasetChanged(object sender, ObjectEventArgs<IDataset> e)
        {
            this.OnDatasetChanged((AnalysisTab)sender, e.Object);
        }

        private void ItemOnEdited(object sender, EventArgs e)
        {
            this.OnItemEdited((AnalysisTab)sender);
        }

        private void ItemOnSaved(object sender, EventArgs e)
        {
            this.OnItemSaved((AnalysisTab)sender);
        }

        private void ItemOnDeleted(object sender, EventArgs e)
        {
            this.OnItemDeleted((AnalysisTab)sender);
        }

        private void ItemOnExported(object sender, EventArgs e)
        {
            this.OnItemExported((AnalysisTab)sender);
        }

        private void ItemOnShared(object sender, EventArgs e)
        {
            this.OnItemShared((AnalysisTab)sender);
        }

        private void ItemOnClosed(object sender, EventArgs e)
        {
            this.OnItemClosed((AnalysisTab)sender);
        }

        private void ItemOnRefreshed(object sender, EventArgs e)
        {
            this.OnItemRefreshed((AnalysisTab)sender);
        }

        private void ItemOnPrinted(object sender, EventArgs e)
        {
            this.OnItemPrinted((AnalysisTab)sender);
        }


        /// <summary>
        /// Adds a new <see cref="AnalysisTab"/> to this TabControl and selects it.
        /// </summary>
        /// <param name="header">string which appears on the tab header.</param>
        /// <param name="contextMenu">the context menu that will be associated with the tab.</param>
        /// <returns>
        /// A <see cref="AnalysisTab"/> which is the new tab instance.
        /// </returns>
        public AnalysisTab AddItem(string header, ContextMenu contextMenu)
        {
            // Editing is switched off before any handlers or settings are attached.
            AnalysisTab tab = new AnalysisTab(header, contextMenu);
            tab.AllowEditing = false;

            AnalysisTab item = tab;
            // The tab's events are not mapped one to one by name: selection changes raise
            // CurrentCellChanged, an export request raises NotesChanged, a status change raises
            // ItemRefreshed and so on. Keep this mapping in step with the removals in CloseSelectedTab.
            item.AddDatasetChangedHandler(this.ItemOnDatasetChanged);
            item.AddSelectionChangedHandler(this.ItemOnEdited);
            item.AddExportRequestedHandler(this.ItemOnSaved);
            item.AddStatusChangedHandler(this.ItemOnDeleted);
            item.AddComputationRequestedHandler(this.ItemOnExported);
            item.AddResultChangedHandler(this.ItemOnShared);
            item.AddFilterChangedHandler(this.ItemOnRefreshed);
            item.AddColumnsChangedHandler(this.ItemOnClosed);
            item.AddParametersChangedHandler(this.ItemOnPrinted);

            // Pass the current settings on to the new tab.
            item.SetViewSettings(this.GetItemOptions());
            item.GetViewAdapter().SetChartDialogLocation(this.GetSavedLocation());
            item.GetViewAdapter().SetCrossTableDialogLocation(this.GetSavedSize());
            this.AddChild(item);

            // Selecting the tab only after it has been added makes it the current tab for the Save
            // and Print wrappers.
            this.SelectedItem = item;
            return item;
        }

        /// <summary>
        /// All handlers attached in AddItem are detached here, including the filter, columns
        /// and parameters handlers.
        /// </summary>
        public override void CloseSelectedTab()
        {
            // Handlers are detached before the base class closes the tab, while it is still
            // the selected item.
            this.DetachSelectedHandlers();
            if (this.SelectedItem is AnalysisTab item)
            {
                item.RemoveFilterChangedHandler(this.ItemOnRefreshed);
                item.RemoveColumnsChangedHandler(this.ItemOnClosed);
                item.RemoveParametersChangedHandler(this.ItemOnPrinted);
            }
            base.CloseSelectedTab();
        }

        /// <summary>
        /// Detaches the selected tab's handlers (the catalog browser's reload calls it too).
        /// </summary>
        public void DetachSelectedHandlers()
        {
            if (this.SelectedItem is AnalysisTab item)
            {
                item.RemoveDatasetChangedHandler(this.ItemOnDatasetChanged);
                item.RemoveSelectionChangedHandler(this.ItemOnEdited);
                item.RemoveExportRequestedHandler(this.ItemOnSaved);
                item.RemoveStatusChangedHandler(this.ItemOnDeleted);
                item.RemoveComputationRequestedHandler(this.ItemOnExported);
                item.RemoveResultChangedHandler(this.ItemOnShared);
            }
        }

        /// <summary>RemoveTab, CloseSelectedTab and CanRemove under the names the catalog browser calls.</summary>
        public void RemoveItem(AnalysisTab tab, bool suppressEvents) => this.RemoveTab(tab, suppressEvents);

        public void RemoveSelected() => this.CloseSelectedTab();

        public bool CanRemoveSelected() => this.CanRemove;

        #region Wrapper functions for calling selected AnalysisTab functions.

        /// <summary>
        /// Finds a tab by its source id.
        /// </summary>
        /// <param name="id">The source id.</param>
        /// <returns>
        /// The matching <see cref="AnalysisTab"/> or null if no tab matches.
        /// </returns>
        public AnalysisTab FindItemById(string id)
        {
            // SingleOrDefault throws if two tabs share the id. Tabs with a null or empty source id
            // never match, so passing an empty id returns null.
            return this.GetItems().SingleOrDefault(tab =>
                !string.IsNullOrEmpty(tab.GetSourceId()) && tab.GetSourceId() == id);
        }

        /// <summary>
        /// Finds a tab by its status text.
        /// </summary>
        /// <param name="title">The status text.</param>
        /// <returns>
        /// The matching <see cref="AnalysisTab"/> or null if no tab matches.
        /// </returns>
        public AnalysisTab FindItemByTitle(string title)
        {
            // Matches on the status text, not the header. It throws on duplicates, and tabs
            // without a status text are skipped.
            return this.GetItems().SingleOrDefault(tab =>
                !string.IsNullOrEmpty(tab.GetStatusText()) && tab.GetStatusText() == title);
        }

        /// <summary>
        /// Finds a tab by the ComputationId of its computation.
        /// </summary>
        /// <param name="computationId">The ComputationId.</param>
        /// <returns>
        /// The <see cref="AnalysisTab"/> whose computation matches the <paramref name="computationId"/> or null if none match.
        /// </returns>
        public AnalysisTab FindItemByComputationId(string computationId)
        {
            // Tabs with no computation are skipped. It throws if more than one computation has the
            // same id.
            return this.GetItems().SingleOrDefault(tab =>
                tab.GetComputation() != null && tab.GetComputation().ComputationId == computationId);
        }

        /// <summary>
        /// The name is compared with the tab's computation id. This throws if more than one tab has
        /// that id.
        /// </summary>
        public AnalysisTab FindItemByName(string name)
        {
            return this.GetItems().SingleOrDefault(tab => tab.GetComputationId() == name);
        }

        /// <summary>
        /// Like FindItemByName, but only tabs whose reload is pending can match.
        /// </summary>
        public AnalysisTab FindItemByNameAndFlag(string name)
        {
            return this.GetItems()
                       .SingleOrDefault(tab => tab.GetComputationId() == name && tab.GetReloadPending());
        }


        /// <summary>
        /// Returns the selected tab but casted as a <see cref="AnalysisTab"/>
        /// </summary>
        /// <returns>The <see cref="AnalysisTab"/> which is the selected tab.</returns>
        public AnalysisTab GetSelectedItem()
        {
            // Returns null when nothing is selected or the selected item is not an AnalysisTab.
            return this.SelectedItem as AnalysisTab;
        }

        public bool CanSaveSelected()
        {
            // With no AnalysisTab selected this yields false, so SaveSelected does nothing.
            return this.GetSelectedItem()?.IsViewDirty() ?? false;
        }

        public void SaveSelected()
        {
            // The guard also ensures the second GetSelectedItem call is non-null.
            if (this.CanSaveSelected())
            {
                this.GetSelectedItem().CommitView();
            }
        }

        public bool CanPrintSelected()
        {
            // Printing is allowed only when the selected tab reports its view ready.
            return this.GetSelectedItem()?.IsViewReady() ?? false;
        }

        public void PrintSelected()
        {
            if (this.CanPrintSelected())
            {
                // The async update is started but not awaited, so PrintSelected returns before it
                // finishes.
                this.GetSelectedItem().UpdateViewAsync();
            }
        }

        /// <summary>
        /// Return an enumerable of <see cref="AnalysisTab"/>s.
        /// </summary>
        public IEnumerable<AnalysisTab> GetItems()
        {
            // Items that are not AnalysisTab are silently skipped by every finder and by the bulk
            // operations.
            return this.Items.OfType<AnalysisTab>();
        }

        #endregion Wrapper functions to call selected AnalysisTab functions


        /// <summary>
        /// Gets the saved <see cref="LocationAndSize"/> passed on to new tabs.
        /// </summary>
        public LocationAndSize GetSavedLocation()
        {
            return this._savedLocation;
        }

        /// <summary>
        /// Sets the saved <see cref="LocationAndSize"/> passed on to new tabs.
        /// </summary>
        /// <param name="savedLocation"></param>
        public void SetSavedLocation(LocationAndSize savedLocation)
        {
            this._savedLocation = savedLocation;
        }

        /// <summary>
        /// Gets the saved size <see cref="LocationAndSize"/> passed on to new tabs.
        /// </summary>
        public LocationAndSize GetSavedSize()
        {
            return this._savedSize;
        }

        /// <summary>
        /// Sets the saved size <see cref="LocationAndSize"/> passed on to new tabs.
        /// </summary>
        /// <param name="savedSize"></param>
        public void SetSavedSize(LocationAndSize savedSize)
        {
            this._savedSize = savedSize;
        }


        /// <summary>
        /// Show all <see cref="AnalysisTab"/>s in this <see cref="TabControl"/>.
        /// </summary>
        public void ShowAllItems()
        {
            // The collection is walked twice in the worst case, once for the empty check and once
            // to apply the visibility.
            if (this.GetItems().IsEnumerableNullOrEmpty())
            {
                return;
            }

            foreach (var item in this.GetItems())
            {
                WpfUtil.SetVisibility(true, new UIElement[] { item });
            }
        }

        /// <summary>
        /// Hide all <see cref="AnalysisTab"/>s in this <see cref="TabControl"/>.
        /// </summary>
        public void HideAllItems()
        {
            if (this.GetItems().IsEnumerableNullOrEmpty())
            {
                return;
            }

            foreach (var item in this.GetItems())
            {
                WpfUtil.SetVisibility(false, new UIElement[] { item });
            }
        }

        /// <summary>
        /// Returns null until SetItemOptions has been called.
        /// </summary>
        public FontSizeSetting GetItemOptions()
        {
            return this._itemOptions;
        }

        /// <summary>
        /// Sets the <see cref="FontSizeSetting"/> of this control and of all its tabs.
        /// </summary>
        /// <param name="itemOptions">The new <see cref="FontSizeSetting"/></param>
        public void SetItemOptions(FontSizeSetting itemOptions)
        {
            // The value is stored even when there are no tabs, so tabs added later through AddItem
            // still pick it up.
            this._itemOptions = itemOptions;
            if (this.GetItems().IsEnumerableNullOrEmpty())
            {
                return;
            }

            foreach (var tab in this.GetItems())
            {
                tab.SetViewSettings(this._itemOptions);
            }
        }


        #region Tab control events.

        /// <summary>
        /// Event that is raised when the dataset of an <see cref="AnalysisTab"/> changed.
        /// </summary>
        public event ObjectEventHandler<Tuple<AnalysisTab, IDataset>> DatasetChanged;

        public event ObjectEventHandler<AnalysisTab> CurrentCellChanged;

        public event ObjectEventHandler<AnalysisTab> NotesChanged;

        public event ObjectEventHandler<AnalysisTab> ItemRefreshed;

        public event ObjectEventHandler<AnalysisTab> RefreshRequested;

        public event ObjectEventHandler<AnalysisTab> ResultChanged;

        public event ObjectEventHandler<AnalysisTab> UsageChanged;

        public event ObjectEventHandler<AnalysisTab> ColumnsChanged;

        public event ObjectEventHandler<AnalysisTab> ParametersChanged;


        #endregion Tab control events.


        #region Invoke tab control events.

        protected void OnDatasetChanged(AnalysisTab tab, IDataset e)
        {
            // Sender and dataset are packed into one tuple because ObjectEventArgs carries a
            // single object.
            DatasetChanged?.Invoke(this, new ObjectEventArgs<Tuple<AnalysisTab, IDataset>>(
                new Tuple<AnalysisTab, IDataset>(tab, e)));
        }


        protected void OnItemEdited(AnalysisTab tab)
        {
            this.CurrentCellChanged?.Invoke(this, new ObjectEventArgs<AnalysisTab>(tab));
        }

        protected void OnItemSaved(AnalysisTab tab)
        {
            this.NotesChanged?.Invoke(this, new ObjectEventArgs<AnalysisTab>(tab));
        }

        protected void OnItemDeleted(AnalysisTab tab)
        {
            this.ItemRefreshed?.Invoke(this, new ObjectEventArgs<AnalysisTab>(tab));
        }

        protected void OnItemExported(AnalysisTab tab)
        {
            this.RefreshRequested?.Invoke(this, new ObjectEventArgs<AnalysisTab>(tab));
        }

        protected void OnItemShared(AnalysisTab tab)
        {
            this.ResultChanged?.Invoke(this, new ObjectEventArgs<AnalysisTab>(tab));
        }

        protected void OnItemRefreshed(AnalysisTab tab)
        {
            this.UsageChanged?.Invoke(this, new ObjectEventArgs<AnalysisTab>(tab));
        }

        protected void OnItemClosed(AnalysisTab tab)
        {
            this.ColumnsChanged?.Invoke(this, new ObjectEventArgs<AnalysisTab>(tab));
        }

        protected void OnItemPrinted(AnalysisTab tab)
        {
            this.ParametersChanged?.Invoke(this, new ObjectEventArgs<AnalysisTab>(tab));
        }

        #endregion Invoke events.
    }
}
