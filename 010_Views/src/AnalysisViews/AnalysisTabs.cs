/*
 * Shows one tab per cross table or chart in an AnalysisView and keeps the view's AnalysisObjects
 * collection in step with the tabs. LoadView builds tabs from the collection. AddCrossTable,
 * AddChart and PasteFromClipboard first add an object to the collection, then build its editor
 * control and tab through MakeGridControl or MakeChartControl and MakeTab, call the content-added
 * callback and select the last tab. Renames, moves and reorders change the collection's keys or
 * order together with the tabs, and ReorderTabs and EditNote raise ObjectsReordered and
 * NoteChanged. One context menu is built in the constructor and shared by every tab. Selection
 * changes can be cancelled when the session's object has unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using Morph.Controls.TabControlEx;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Util;
using Morph.CSContracts.Localization;

namespace AnalysisViews
{
    /// <summary>
    /// A tab control for containing <see cref="AnalysisObject">analysis objects</see>.
    /// </summary>
    sealed class AnalysisTabs : ObjectTabsBase
    {
        /// <summary>
        /// Raised only by ReorderTabs after the collection has been replaced; single-step moves and
        /// drag moves do not raise it.
        /// </summary>
        public event EventHandler ObjectsReordered;
        /// <summary>
        /// Raised only by EditNote, and only when the trimmed note differs from the stored one.
        /// </summary>
        public event EventHandler NoteChanged;

        /// <summary>
        /// Called with the new editor control after AddCrossTable, AddChart or a paste that built a
        /// tab; LoadView does not call it.
        /// </summary>
        Action<AnalysisContent> _onAddGridControl;
        /// <summary>
        /// The view whose AnalysisObjects the tabs mirror; it stays null until LoadView, so
        /// GetAnalysisObjects returns null before then.
        /// </summary>
        AnalysisView _view;
        /// <summary>
        /// A single menu instance that MakeTab hands to every tab, so its enabled states are
        /// recomputed in its Opened handler rather than per tab.
        /// </summary>
        ContextMenu _menuForTab;
        /// <summary>
        /// The items are kept as fields so the Opened handler can set IsEnabled on them; rename,
        /// note and copy have no enable check there.
        /// </summary>
        MenuItem _menuItemNote;
        MenuItem _menuItemCopy;
        MenuItem _menuItemMoveLeft;
        MenuItem _menuItemMoveRight;
        MenuItem _menuItemReorder;
        MenuItem _menuItemDuplicate;
        MenuItem _menuItemPaste;
        MenuItem _menuItemDelete;
        MenuItem _menuItemRename;


        public AnalysisTabs() : base(false)
        {
            // FindResource throws if no resource with this key is reachable from the control.
            Template = (ControlTemplate)FindResource("_tabControlEX");

            SetTabContentVisibility(true);
            // Synchronising selection with the items' current item makes a tab click move
            // CurrentItem, which raises the CurrentChanging handler below.
            IsSynchronizedWithCurrentItem = true;
            // Here e is the sender (the items' collection view) and s the
            // CurrentChangingEventArgs. The user is only asked when the change can be cancelled
            // and the session holds an object that is visible and writeable.
            Items.CurrentChanging += (e, s) =>
            {
                // Is change cancelable
                if (!s.IsCancelable)
                    return;

                // Has object in GUI
                if (!Session.HasObject())
                    return;

                // Is GUI visible and r/w
                if (!Session.GetObject().IsVisibleAndWriteable())
                    return;

                // ConfirmChanges returns false when the user keeps the pending edits, which blocks
                // the tab switch.
                bool test = ItemValidator.ConfirmChanges((ItemContext)Session.GetObject(), true);

                // Ask if changes are not saved
                ICollectionView v = (ICollectionView)e;
                if (!test)
                {
                    // After cancelling, CurrentItem still holds the old tab, so assigning it back
                    // restores the visible selection.
                    s.Cancel = true;
                    SelectedItem = v.CurrentItem;
                }
                // Refresh and refocus run whether or not the change was cancelled.
                v.Refresh();
                WpfUtil.FocusSelectedItem(this);
            };

            // Must run in the constructor, before any tab exists, because MakeTab passes
            // _menuForTab to each new tab.
            MakeContextMenuForTab();
        }
        public Action<AnalysisContent> GetOnContentAdded() { return (_onAddGridControl); }
        public void SetOnContentAdded(Action<AnalysisContent> onContentAdded) { _onAddGridControl = onContentAdded; }
        /// <summary>
        /// Searches the control's ancestors on every access; it yields null when the tabs are not
        /// hosted inside an AnalysisDocument.
        /// </summary>
        AnalysisDocument ParentDialog { get { return (WpfUtil.FindParentByType<AnalysisDocument>(this)); } }

        /// <summary>
        /// Gets the <see cref="AnalysisView"/> that is being edited.
        /// </summary>
        public AnalysisView GetAnalysisView() { return (_view); }
        void SetView(AnalysisView view) { _view = view; }

        /// <summary>Gets the <c>AnalysisObjects</c> for the current view.</summary>
        public AnalysisObjectCollection GetAnalysisObjects()
        {
            return (GetAnalysisView()?.AnalysisObjects);
        }

        /// <summary>
        /// Resolved through the global AppHost instance on each use rather than cached.
        /// </summary>
        ProjectSession Session { get { return (AppHost.GetInstance().Session); } }

        /// <summary>
        /// The same format name is used by CopySelected, CanPaste and PasteFromClipboard, so
        /// clipboard data written by copy is what paste looks for.
        /// </summary>
        static string AnalysisTabXMLClipboardString { get { return (Resources.GetString(-1667752613)); } }

        #region API

        /// <summary>
        /// Sets the <see cref="AnalysisView"/> that will be edited.
        /// </summary>
        public void LoadView(AnalysisView view)
        {
            // Old tabs are dropped before the new view is stored, so tabs from the previous view
            // never remain.
            ClearTabs();

            // Save so that analysis objects can be added
            SetView(view);

            // Add Each Tab
            foreach (AnalysisObject analysisObject in view.AnalysisObjects)
            {
                // Only cross tables and charts get tabs; any other object type stays in the
                // collection without a tab.
                if (analysisObject is AnalysisCrossTable)
                {
                    MakeGridControl((AnalysisCrossTable)analysisObject);
                    continue;
                }

                if (analysisObject is AnalysisChart)
                {
                    MakeChartControl((AnalysisChart)analysisObject);
                    continue;
                }
            }
            // FindItem returns null when the stored selection has no tab, and the next line then
            // falls back to the first tab.
            if (view.SelectedAnalysisObject != null) { SelectedItem = FindItem(view.SelectedAnalysisObject); }
            if (SelectedItem == null && Items.Count > 0) { SelectedItem = Items[0]; }
            WpfUtil.Refresh(this);
        }

        /// <summary>
        /// Adds new <see cref="AnalysisCrossTable"/> to the <see cref="AnalysisView"/>
        /// and add a tab to the user interface.
        /// </summary>
        public CrossTableItem AddCrossTable()
        {
            // The name is made unique against the objects already in the view. The object is added
            // to the collection before its tab is made, so both end up at the end of their lists.
            var obj = new AnalysisCrossTable { Name = NameGenerator.GetUniqueName(GetAnalysisView().AnalysisObjects, Localize("MorphUI:label.DefaultName cross")) };
            var analysisObject = obj;
            GetAnalysisView().AnalysisObjects.Add(analysisObject);
            var tab = MakeGridControl(analysisObject);
            WpfUtil.Refresh(this);
            GetOnContentAdded()?.Invoke(tab);
            // The new tab is taken to be the last item, matching MakeTab's AddTab call with index
            // -1.
            SelectedItem = Items[Items.Count - 1];
            return tab;
        }

        /// <summary>
        /// Shared by LoadView, AddCrossTable and paste; the 5-unit bottom margin separates the
        /// editor from the tab strip edge.
        /// </summary>
        CrossTableItem MakeGridControl(AnalysisCrossTable AnalysisObject)
        {
            var editControl = new CrossTableItem(AnalysisObject)
            {
                Margin = new Thickness(0, 0, 0, 5)
            };

            MakeTab(AnalysisObject, editControl);

            return (editControl);
        }

        /// <summary>
        /// Adds new <see cref="AnalysisChart"/> to the <see cref="AnalysisView"/>
        /// and add a tab to the user interface.</summary>
        public ChartItem AddChart()
        {
            var obj = new AnalysisChart { Name = NameGenerator.GetUniqueName(GetAnalysisView().AnalysisObjects, Localize("MorphUI:label.DefaultName chart")) };
            var analysisObject = obj;
            GetAnalysisView().AnalysisObjects.Add(analysisObject);
            var tab = MakeChartControl(analysisObject);
            WpfUtil.Refresh(this);
            GetOnContentAdded()?.Invoke(tab);
            SelectedItem = Items[Items.Count - 1];
            return tab;
        }

        /// <summary>
        /// Chart counterpart of MakeGridControl, with the same margin and tab wiring.
        /// </summary>
        ChartItem MakeChartControl(AnalysisChart AnalysisObject)
        {
            var editControl = new ChartItem(AnalysisObject)
            {
                Margin = new Thickness(0, 0, 0, 5)
            };

            MakeTab(AnalysisObject, editControl);

            return (editControl);
        }

        AnalysisTabItem MakeTab(AnalysisObject analysisObject, AnalysisContent editControl)
        {
            // Every tab receives the shared context menu built in MakeContextMenuForTab.
            var tiex = new AnalysisTabItem(analysisObject, editControl, _menuForTab);
            AddTab(tiex, -1, true);
            return (tiex);
        }

        /// <summary>
        /// Deletes the <see cref="AnalysisObject"/> corresponding to the current tab.
        /// </summary>
        public void DeleteSelected()
        {
            // Test for permission
            if (!CanCloseCurrentTab())
                return;

            // The confirmation message is built by inserting the selected object's TypeName into
            // the localized prompt.
            if (!Dialogs.YesNo(string.Format(Localize("MorphUI:msg.query.delete tab"), GetSelectedObject().TypeName), null))
                return;

            // Only the collection entry is removed here; the base CurrentTabChanged is called
            // afterwards.
            GetAnalysisView().AnalysisObjects.Remove(GetSelectedObject());
            CurrentTabChanged();
        }

        /// <summary>Gets the <c>AnalysisObject</c> for the currently selected tab or null if there is no corresponding tab.</summary>
        public AnalysisObject GetSelectedObject() { return (GetSelectedItem()?.GetAnalysisObject()); }

        public void SelectObject(AnalysisObject analysisObject)
        {
            // If the object has no tab, null is passed and any current selection is cleared.
            SetSelectedItem(FindItem(analysisObject));
        }

        public AnalysisContent GetSelectedContent() { return (GetSelectedItem()?.GetEditControl()); }
        public AnalysisTabItem GetSelectedItem() { return (GetSelectedTab() as AnalysisTabItem); }

        public void SetSelectedItem(AnalysisTabItem tiex)
        {
            // Assigning only on a real change avoids a redundant SelectedItem write.
            if (SelectedItem != tiex)
                SelectedItem = tiex;
        }

        public List<AnalysisTabItem> GetAllItems()
        {
            // Cast throws InvalidCastException if any tab is not an AnalysisTabItem.
            return(GetTabs().Cast<AnalysisTabItem>().ToList());
        }

        public AnalysisTabItem FindItem(AnalysisObject analysisObject)
        {
            AnalysisObject obj = analysisObject;
            // Matches by reference; SingleOrDefault returns null when no tab holds the object and
            // throws if two tabs hold it.
            return (GetAllItems().SingleOrDefault(t => t.GetAnalysisObject() == obj));
        }

        public void EditNote()
        {
            if (GetSelectedObject() == null)
                return;

            string note = GetSelectedObject().Note;
            // The note is edited in place through ref and only used when the dialog returns true.
            if (TextInputDialog.Run(ref note, Localize("MorphUI:label.Note"), 1000, false, true, null, null, Window.GetWindow(this)))
            {
                // Trimming before comparing means an edit that only adds spaces, such as "abc" to
                // "abc  ", leaves the note unchanged and raises no event.
                note = note.Trim();
                if (GetSelectedObject().Note != note)
                {
                    GetSelectedObject().Note = note;
                    RaiseNoteChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The new name must be non-blank and must not belong to another object. Any exception,
        /// including one from ChangeKey, cancels the rename and shows its message.
        /// </summary>
        protected override void OnItemRenaming(RenameArgs e)
        {
            base.OnItemRenaming(e);
            try
            {
                var asp = (AnalysisTabItem)e.Object;
                var analysisObject = asp.GetAnalysisObject();
                if (string.IsNullOrWhiteSpace(e.GetNewName()))
                    throw new Exception(Localize("MorphUI:msg.error.name must be nonempty"));
                AnalysisObject obj = GetAnalysisView().AnalysisObjects.FindByKey(e.GetNewName());
                // The same object is allowed, so renaming a tab to its own name passes.
                if (obj != null && obj != analysisObject)
                    throw new Exception(Localize("MorphUI:msg.error.name must be unique"));
                // The collection key is changed first, then the object's Name, then the tab title,
                // so lookups by key and the visible title agree.
                GetAnalysisView().AnalysisObjects.ChangeKey(analysisObject, e.GetNewName());
                analysisObject.Name = e.GetNewName();
                asp.Title = e.GetNewName();

            }
            catch (Exception err)
            {
                e.Cancel = true;
                Dialogs.Error(err.Message, this);
            }
        }

        /// <summary>
        /// Re-localizes each tab's editor, for example after the UI language changes; tabs whose
        /// content is not an AnalysisContent are skipped.
        /// </summary>
        public void RefreshContents()
        {
            foreach (var tab in GetAllItems())
            {
                var ec = tab.Content as AnalysisContent;
                if (ec == null)
                    continue;

                ec.Localize();
            }
        }
        #endregion

        #region Private

        void MakeContextMenuForTab()
        {
            _menuForTab = new ContextMenu();
            // Enabled states are recomputed on every opening because the selection, tab position
            // and clipboard can change between openings.
            _menuForTab.Opened += (e, s) =>
            {
                _menuItemMoveLeft.IsEnabled = IsNotFirstTab();
                _menuItemMoveRight.IsEnabled = IsNotLastTab();
                _menuItemReorder.IsEnabled = CanReorderTabs();
                _menuItemPaste.IsEnabled = CanPaste();
                _menuItemDelete.IsEnabled = CanCloseCurrentTab();
                _menuItemDuplicate.IsEnabled = CanDuplicateCurrentTab();
            };
            _menuForTab.Closed += MenuForTab_Closed;

            _menuItemRename = MenuItemFactory.CreateMenuItem(Localize("MorphUI:task.menu.rename"), RenameTab, null, null);
            _menuForTab.Items.Add(_menuItemRename);

            _menuItemNote = MenuItemFactory.CreateMenuItem(Localize("MorphUI:general.edit note"), EditNoteHandler, null, null);
            _menuForTab.Items.Add(_menuItemNote);


            // Add Select up, down arrows
            _menuForTab.Items.Add(new Separator());
            // The left and right items call MoveSelectedUp and MoveSelectedDown, so "up" means one
            // tab to the left.
            _menuItemMoveLeft = MenuItemFactory.CreateMenuItem(Localize("MorphUI:general.select analysisobject to left"), (e, s) => MoveSelectedUp(), null, null);
            _menuForTab.Items.Add(_menuItemMoveLeft);
            _menuItemMoveRight = MenuItemFactory.CreateMenuItem(Localize("MorphUI:general.select analysisobject to right"), (e, s) => MoveSelectedDown(), null, null);
            _menuForTab.Items.Add(_menuItemMoveRight);
            _menuItemReorder = MenuItemFactory.CreateMenuItem(Localize(Resources.GetString(-1667752508)), ReorderTabsHandler, null, null);
            _menuForTab.Items.Add(_menuItemReorder);

            _menuForTab.Items.Add(new Separator());
            _menuItemDuplicate = MenuItemFactory.CreateMenuItem(Localize(Resources.GetString(-1667752466)), DuplicateTabHandler, null, null);
            _menuForTab.Items.Add(_menuItemDuplicate);

            _menuForTab.Items.Add(new Separator());
            _menuItemCopy = MenuItemFactory.CreateMenuItem(Localize("MorphUI:task.menu.copy"), CopyAnalysisTabHandler, null, null);
            _menuForTab.Items.Add(_menuItemCopy);

            _menuItemPaste = MenuItemFactory.CreateMenuItem(Localize("MorphUI:task.menu.paste"), PasteAnalysisTabHandler, null, null);
            _menuForTab.Items.Add(_menuItemPaste);

            _menuForTab.Items.Add(new Separator());
            _menuItemDelete = MenuItemFactory.CreateMenuItem(Localize("MorphUI:task.menu.delete tab"), DeleteTabHandler, null, null);
            _menuForTab.Items.Add(_menuItemDelete);
        }

        void RenameTab(object sender, RoutedEventArgs e)
        {
            RenameCurrentTab();
        }

        void EditNoteHandler(object sender, RoutedEventArgs e)
        {
            EditNote();
        }

        void ReorderTabsHandler(object sender, RoutedEventArgs e)
        {
            ReorderTabs();
        }

        void CopyAnalysisTabHandler(object sender, RoutedEventArgs e)
        {
            CopySelected();
        }

        void PasteAnalysisTabHandler(object sender, RoutedEventArgs e)
        {
            PasteFromClipboard();
        }

        void DeleteTabHandler(object sender, RoutedEventArgs e)
        {
            DeleteSelected();
        }

        void DuplicateTabHandler(object sender, RoutedEventArgs e)
        {
            DuplicateCurrentTab();
        }

        /// <summary>
        /// Keeps the collection order in line with a tab the base class has moved, using the tab's
        /// destination index as the collection index; failures go to AppHost.HandleError.
        /// </summary>
        protected override void OnItemMoved(TabItemEx tiex, int sourceIndex, int destinationIndex)
        {
            base.OnItemMoved(tiex, sourceIndex, destinationIndex);
            try
            {
                var analysisObject = ((AnalysisTabItem)tiex).GetAnalysisObject();
                GetAnalysisView().AnalysisObjects.MoveItem(analysisObject, destinationIndex);
            }
            catch (Exception err)
            {
                AppHost.HandleError(err, Localize("Morph.Windows error moving analysis tab."));
            }
        }

        /// <summary>
        /// The target index is the selected index minus one, so a tab at index 2 moves to 1. The
        /// collection is moved before the tab, and the tab is reselected because moving it can
        /// change the selection. With no selection the null tab item causes an exception that is
        /// reported through AppHost.HandleError.
        /// </summary>
        public void MoveSelectedUp()
        {
            try
            {
                AnalysisTabItem tabItem = GetSelectedItem();

                // Get the object and its new index
                AnalysisObject AOToMove = tabItem.GetAnalysisObject();
                int offsetToMove = SelectedIndex - 1;

                // Move the analysis object
                GetAnalysisView().AnalysisObjects.MoveItem(AOToMove, offsetToMove);

                // Reposition the tab itemex in the tab control
                MoveTabItem(tabItem, offsetToMove);

                // Re-select the moved tabItemEx
                SetSelectedItem(tabItem);
            }
            catch (Exception err)
            {
                AppHost.HandleError(err, Localize(Resources.GetString(-1667752681)));
            }
        }

        /// <summary>
        /// Same steps as MoveSelectedUp with a target of the selected index plus one, so index 2
        /// moves to 3.
        /// </summary>
        public void MoveSelectedDown()
        {
            try
            {
                AnalysisTabItem tabItem = GetSelectedItem();

                // Get the object and its new index
                AnalysisObject AOToMove = tabItem.GetAnalysisObject();
                int offsetToMove = SelectedIndex + 1;

                // Move the analysis object
                GetAnalysisView().AnalysisObjects.MoveItem(AOToMove, offsetToMove);

                // Reposition the tab itemex in the tab control
                MoveTabItem(tabItem, offsetToMove);

                // Re-select the moved tabItemEx
                SetSelectedItem(tabItem);
            }
            catch (Exception err)
            {
                AppHost.HandleError(err, Localize("MorphUI:general.error moving tab down"));
            }
        }

        /// <summary>
        /// The editor works on a copy, so closing it without changes leaves the view untouched.
        /// </summary>
        void ReorderTabs()
        {
            var objects = new AnalysisObjectCollection(GetAnalysisObjects());
            CollectionEditor<AnalysisObject>.Edit(objects, Resources.GetString(-1667724746), null, Localize(Resources.GetString(-1667752628)), null, null, Window.GetWindow(this));
            // SequenceEqual compares order, so the view is only replaced, rebuilt and announced
            // when the objects come back in a different order.
            if (!objects.SequenceEqual(GetAnalysisObjects()))
            {
                GetAnalysisView().AnalysisObjects = objects;
                RebuildItems();
                RaiseObjectsReordered(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reuses the existing tab controls in the collection's new order, so editor state is kept.
        /// Every object in the collection must already have exactly one tab, or the dictionary Add
        /// or lookup throws.
        /// </summary>
        public void RebuildItems()
        {
            List<AnalysisTabItem> tabs = GetAllItems();
            var tabsByObject = new Dictionary<AnalysisObject, AnalysisTabItem>();
            for (int i = 0; i < tabs.Count; i++)
            {
                tabsByObject.Add(tabs[i].GetAnalysisObject(), tabs[i]);
            }
            AnalysisTabItem selected = GetSelectedItem();
            // Clearing Items drops the selection, so the tab saved above is reselected at the end.
            Items.Clear();
            for (int i = 0; i < GetAnalysisView().AnalysisObjects.Count; i++)
            {
                Items.Add(tabsByObject[GetAnalysisView().AnalysisObjects[i]]);
            }
            SetSelectedItem(selected);
        }

        public bool HasSelection()
        {
            return (GetSelectedObject() != null);
        }

        public bool CanPaste()
        {
            // Only checks that data in the tab format is present, not that it can be parsed.
            return (Clipboard.ContainsData(AnalysisTabXMLClipboardString));
        }

        /// <summary>
        /// Copies the current analysis tab to the clipboard as XML
        /// </summary>
        public void CopySelected()
        {
            // Don’t copy if no analysis to copy
            if (!HasSelection())
                return;

            try
            {
                var doc = new XDocument();
                // The root element is named after the object's runtime type, and
                // PasteFromClipboard passes that name to AnalysisObject.Create, so the two must
                // stay matched.
                doc.Add(GetSelectedObject().Save(GetSelectedObject().GetType().Name));

                string safeXML = doc.ToString();
                ClipboardStore.SetData(AnalysisTabXMLClipboardString, safeXML, null);
            }
            catch (Exception err)
            {
                // The log text joins the message key with the object's TypeName.
                Logger.Error(err, "MorphUI:general.error copying analysis" + GetSelectedObject().TypeName);
                Dialogs.Error(string.Format(Localize("MorphUI:msg.error copy current analysis"), err.Message), this);
            }
        }

        public void PasteFromClipboard()
        {
            // Don't paste if no analysis are in clipboard
            if (!CanPaste())
                return;
            try
            {
                // The clipboard text is parsed as XML, the object is created from the root
                // element's name, then Read loads its data before ReadReferences resolves
                // references.
                XDocument doc = System.Xml.Linq.XDocument.Parse(Clipboard.GetData(AnalysisTabXMLClipboardString).ToString());
                AnalysisObject analysisObject = AnalysisObject.Create(doc.Root.Name.LocalName);
                analysisObject.Read(doc.Root);
                analysisObject.ReadReferences();
                if (analysisObject != null)
                {
                    // A name already used in this view, as when pasting into the same view it was
                    // copied from, is replaced by a unique one.
                    analysisObject.Name = NameGenerator.MakeUniqueName(analysisObject.Name, GetAnalysisView().AnalysisObjects.Names, false);
                    GetAnalysisView().AnalysisObjects.Add(analysisObject);
                    // An object that is neither a cross table nor a chart is still added to the
                    // collection, but gets no tab, no callback and no selection change.
                    AnalysisContent tex = null;
                    var grid = analysisObject as AnalysisCrossTable;
                    if (grid != null)
                    {
                        tex = MakeGridControl(grid);
                    }
                    else
                    {
                        var chart = analysisObject as AnalysisChart;
                        if (chart != null)
                        {
                            tex = MakeChartControl(chart);
                        }
                    }
                    WpfUtil.Refresh(this);
                    if (tex != null)
                    {
                        GetOnContentAdded()?.Invoke(tex);
                        SelectedItem = Items[Items.Count - 1];
                    }
                    // Marks the hosting document's object as changed so the paste counts as an
                    // unsaved edit; this needs ParentDialog to be non-null.
                    ParentDialog.GetDataGrid().GetObject().IsChanged = true;
                }
            }
            catch (Exception err)
            {
                Logger.Error(err, null);
                Dialogs.Error(string.Format(Localize("MorphUI:msg.error paste current analysis"), err.Message), this);
            }
        }

        void RaiseObjectsReordered(EventArgs e)
        {
            ObjectsReordered?.Invoke(this, e);
        }

        void RaiseNoteChanged(EventArgs e)
        {
            NoteChanged?.Invoke(this, e);
        }

        string Localize(string key)
        {
            // Falls back to an empty string when the localizer returns null, so string.Format and
            // concatenation calls never receive null.
            return (Localizer.Localize(this, key) ?? string.Empty);
        }

        void MenuForTab_Closed(object sender, RoutedEventArgs e)
        {
            // After closing, the menu is detached from its last target and reset to mouse
            // placement, so its next opening is not tied to the previous tab.
            _menuForTab.PlacementTarget = null;
            _menuForTab.Placement = PlacementMode.Mouse;
        }

        #endregion
    }
}
