/*
 * Shows one tab per cross table or chart of an AnalysisView and keeps the tab order, names and
 * selection in step with that view's AnalysisObjects collection. LoadView builds tabs from an
 * existing view. AddCrossTable, AddChart and PasteObject first add a new object to the collection
 * and then create its tab through CreateCrossTable or CreateAnalysisChart and CreateTabItem.
 * Rename, move, reorder and delete each change both the collection and the tabs. Every tab gets
 * the one context menu built in SetupStyle, and switching tabs can be vetoed by the session's
 * active panel through the CurrentChanging hook set up in the constructor.
 */
#pragma warning disable 1591

namespace App.Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Xml.Linq;
    using Morph.Controls;
    using Morph.CSContracts.Analysis;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Util;

    internal sealed class AnalysisTabControl : TabControlBase
    {
        /// <summary>
        /// Callback run by AddCrossTable, AddChart and PasteObject with the new tab content, after
        /// the tab exists and before it is selected.
        /// </summary>
        Action<AnalysisContentItem> onItemAdded;
        /// <summary>
        /// Assigned only by LoadView. Many methods dereference it without a null check, so LoadView
        /// must run before adding, deleting, renaming or moving items.
        /// </summary>
        AnalysisView analysisView;
        /// <summary>
        /// Created once in SetupStyle during construction and passed to every ObjectTabItem, so all
        /// tabs share this single menu instance.
        /// </summary>
        ContextMenu itemContextMenu;
        /// <summary>
        /// The menu items are kept as fields so viewerContextMenu_Opened can set their IsEnabled;
        /// rename, note and copy are not toggled there.
        /// </summary>
        MenuItem mnuRename;
        MenuItem mnuNote;
        MenuItem mnuMoveUp;
        MenuItem mnuMoveDown;
        MenuItem mnuReorder;
        MenuItem mnuCopy;
        MenuItem mnuPaste;
        MenuItem mnuDelete;
        MenuItem mnuSelectFromList;

        /// <summary>
        /// Raised only by ReorderItems, and only when the order dialog actually changed the
        /// sequence.
        /// </summary>
        public event EventHandler ItemsReordering;

        /// <summary>
        /// Raised only by EditNote, and only when the trimmed note differs from the stored one.
        /// </summary>
        public event EventHandler NoteChangedEvent;

        public AnalysisTabControl() : base(false)
        {
            // FindResource throws if no resource exists under the looked-up key, so construction
            // fails without the template.
            this.Template = (ControlTemplate)(this.FindResource(StringLookup.Get(1634140978)));

            SetupClassicStyle(true);

            // Tying selection to the Items current item makes every tab switch pass through
            // CurrentChanging, which lets the handler below cancel it.
            this.IsSynchronizedWithCurrentItem = true;
            this.Items.CurrentChanging += delegate(object sender, CurrentChangingEventArgs e)
            {
                // A non-cancelable change must pass through, because setting Cancel on it throws.
                if (!e.IsCancelable)
                {
                    return;
                }

                // With no active panel there is no pending edit to commit and nothing to confirm.
                if (!this.GetDocument().HasActivePanel())
                {
                    return;
                }
                // If the active panel refuses to commit its pending edit, the selection change is
                // cancelled and the tab strip stays on the current item.
                if (!this.GetDocument().GetActivePanel().CommitEdit())
                {
                    // SelectedItem is put back to CurrentItem, which is still the old tab because
                    // the change was cancelled, so the visible selection matches it again.
                    e.Cancel = true;
                    this.SelectedItem = ((ICollectionView)sender).CurrentItem;
                    return;
                }
                // The result is nullable and only true lets the switch proceed; the check runs
                // after a successful commit.
                bool? scrollTo = SelectionHelper.ConfirmLeave((ProjectPanelBase)this.GetDocument().GetActivePanel(), true);
                ICollectionView itemCollectionView = (ICollectionView)sender;
                if (!((scrollTo == true))) // null = false, true = true, false = false
                {
                    e.Cancel = true;
                    this.SelectedItem = (object)itemCollectionView.CurrentItem;
                }

                // Runs whether or not the switch was cancelled, so the view is refreshed and focus
                // returns to whichever tab ends up selected.
                itemCollectionView.Refresh();
                WpfUtil.FocusSelectedItem(this);
            };

            // Runs last, so the shared context menu exists before any tab is created.
            this.SetupStyle();
        }

        public Action<AnalysisContentItem> GetOnItemAdded()
        {
            return onItemAdded;
        }

        public void SetOnItemAdded(Action<AnalysisContentItem> value)
        {
            onItemAdded = value;
        }

        /// <summary>
        /// Used only by PasteObject to mark the workspace data as changed.
        /// </summary>
        WorkspacePanel GetWorkspacePanel()
        {
            return WpfUtil.FindParentByType<WorkspacePanel>(this);
        }

        public AnalysisView GetAnalysisView()
        {
            return analysisView;
        }

        void SetAnalysisView(AnalysisView value)
        {
            analysisView = value;
        }

        public AnalysisObjectCollection GetAnalysisObjects()
        {
            // Returns null while no view has been loaded, unlike most members, which assume a
            // view.
            return this.GetAnalysisView() == null ? null : this.GetAnalysisView().AnalysisObjects;
        }

        AnalysisSession GetDocument()
        {
            // The document is the session of the current AppServices instance, not something
            // stored on this control.
            return AppServices.GetCurrent().Session;
        }

        /// <summary>
        /// Clears content events, stores the view and appends one tab per cross table or chart in
        /// collection order; objects of any other type get no tab. The view's remembered object is
        /// selected if it has a tab, otherwise the first tab.
        /// </summary>
        public void LoadView(AnalysisView analysis)
        {
            ClearEventsFromContent();

            this.SetAnalysisView(analysis);

            foreach (AnalysisObject analysisObject in analysis.AnalysisObjects)
            {
                AnalysisCrossTable crossTable = analysisObject as AnalysisCrossTable;
                if (crossTable != null)
                {
                    CreateCrossTable(crossTable);
                    continue;
                }

                AnalysisChart analysisChart = analysisObject as AnalysisChart;
                if (analysisChart != null)
                {
                    CreateAnalysisChart(analysisChart);
                    continue;
                }
            }

            if (analysis.SelectedAnalysisObject != null)
            {
                // FindItemFor returns null when no tab matches, which leads to the first-tab
                // fallback below.
                this.SelectedItem = FindItemFor(analysis.SelectedAnalysisObject);
            }

            if ((this.SelectedItem == null) && this.Items.Count > 0)
            {
                this.SelectedItem = this.Items[0];
            }

            WpfUtil.Refresh(this);
        }

        /// <summary>
        /// The name comes from GetFreeName over the existing objects and a localized base name. The
        /// object is added to the collection before its tab is created, so the new object is last
        /// in both the collection and the tab strip.
        /// </summary>
        public CrossTableTabItem AddCrossTable()
        {
            AnalysisCrossTable crosstable = new AnalysisCrossTable();
            crosstable.Name = UniqueNameGenerator.GetFreeName(this.GetAnalysisView().AnalysisObjects, Localize(StringLookup.Get(1634140955)));

            this.GetAnalysisView().AnalysisObjects.Add(crosstable);

            CrossTableTabItem content = CreateCrossTable(crosstable);

            WpfUtil.Refresh(this);
            if (this.GetOnItemAdded() != null)
            {
                this.GetOnItemAdded()(content);
            }
            // Selects the last tab, which is the one just created; the CurrentChanging handler can
            // still veto this switch.
            this.SelectedItem = this.Items[this.Items.Count - 1];

            return content;
        }

        /// <summary>
        /// Builds the content and its tab but does not touch the collection, so callers add the
        /// object there themselves (AddCrossTable, PasteObject) or take it from a loaded view
        /// (LoadView).
        /// </summary>
        CrossTableTabItem CreateCrossTable(AnalysisCrossTable crosstable)
        {
            CrossTableTabItem content = new CrossTableTabItem(crosstable);
            // Leaves 5 units of space below the content.
            content.Margin = new Thickness(0, 0, 0, 5);

            CreateTabItem(crosstable, content);
            return content;
        }

        /// <summary>
        /// Works the same way as AddCrossTable, with a chart and a different localized base name.
        /// </summary>
        public ChartTabItem AddChart()
        {
            AnalysisChart analysischart = new AnalysisChart();
            analysischart.Name = UniqueNameGenerator.GetFreeName(this.GetAnalysisView().AnalysisObjects, Localize(StringLookup.Get(1634140937)));

            this.GetAnalysisView().AnalysisObjects.Add(analysischart);

            ChartTabItem content = CreateAnalysisChart(analysischart);

            WpfUtil.Refresh(this);
            if (this.GetOnItemAdded() != null)
            {
                this.GetOnItemAdded()(content);
            }
            this.SelectedItem = this.Items[this.Items.Count - 1];

            return content;
        }

        ChartTabItem CreateAnalysisChart(AnalysisChart analysischart)
        {
            ChartTabItem content = new ChartTabItem(analysischart);
            content.Margin = new Thickness(0, 0, 0, 5);

            CreateTabItem(analysischart, content);
            return content;
        }

        /// <summary>
        /// Wraps the object and its content in one tab that carries the shared context menu.
        /// </summary>
        ObjectTabItem CreateTabItem(AnalysisObject analysisObject, AnalysisContentItem content)
        {
            ObjectTabItem tabItem = new ObjectTabItem(analysisObject, content, this.itemContextMenu);
            AddTabItem(tabItem, -1, true);
            return tabItem;
        }

        /// <summary>
        /// Runs only when CanRemoveItem allows it. The prompt has the selected object's TypeName
        /// formatted into a localized message. The object is removed from the collection first,
        /// then RemoveCurrentItem drops the selected tab, which keeps both sequences aligned.
        /// </summary>
        public void DeleteSelected()
        {
            if (CanRemoveItem())
            {
                if (Dialogs.AskOkCancel(string.Format(
                    Localize(StringLookup.Get(1634140933)),
                    GetSelectedObject().TypeName), null) == false)
                {
                    return;
                }

                this.GetAnalysisView().AnalysisObjects.Remove(this.GetSelectedObject());
                RemoveCurrentItem();
            }
        }

        /// <summary>
        /// Null when nothing is selected or the selected tab is not an ObjectTabItem.
        /// </summary>
        public AnalysisObject GetSelectedObject()
        {
            return this.GetSelectedItem() == null ? null : this.GetSelectedItem().GetAnalysisObject();
        }

        public void SelectObject(AnalysisObject analysisObject)
        {
            this.SetSelectedItem(this.FindItemFor(analysisObject));
        }

        public AnalysisContentItem GetSelectedContent()
        {
            return this.GetSelectedItem() == null ? null : this.GetSelectedItem().GetContent();
        }

        public ObjectTabItem GetSelectedItem()
        {
            return GetSelectedTabItem() as ObjectTabItem;
        }

        /// <summary>
        /// Assigns only when the tab differs from the current selection.
        /// </summary>
        public void SetSelectedItem(ObjectTabItem tabItem)
        {
            if (this.SelectedItem != tabItem)
            {
                this.SelectedItem = tabItem;
            }
        }

        /// <summary>
        /// Cast throws if any tab is not an ObjectTabItem.
        /// </summary>
        public List<ObjectTabItem> GetAllItems()
        {
            return GetTabItems().Cast<ObjectTabItem>().ToList();
        }

        /// <summary>
        /// Matches by reference to the object. SingleOrDefault returns null when no tab matches and
        /// throws if two tabs hold the same object.
        /// </summary>
        public ObjectTabItem FindItemFor(AnalysisObject analysisObject)
        {
            return this.GetAllItems().SingleOrDefault(vp => vp.GetAnalysisObject() == analysisObject);
        }

        /// <summary>
        /// The current note is passed by reference into the dialog and kept only if the user
        /// confirms. It is trimmed before comparing, so changing "abc" to " abc " stores nothing
        /// and raises no event.
        /// </summary>
        public void EditNote()
        {
            if (this.GetSelectedObject() == null)
            {
                return;
            }

            string name = this.GetSelectedObject().Note;
            if (NoteEditorDialog.Ask(
                ref name,
                Localize(StringLookup.Get(1634141002)),
                1000,
                false,
                true,
                null,
                null,
                Window.GetWindow(this)))
            {
                name = name.Trim();
                if (this.GetSelectedObject().Note != name)
                {
                    this.GetSelectedObject().Note = name;
                    RaiseNoteChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Rejects a blank name and a name already used as a key by a different object. Renaming an
        /// object to its own current key passes, because the conflict found is the same instance.
        /// With tabs "A" and "B", renaming B to "A" is refused, while renaming A to "A" proceeds.
        /// Any exception cancels the edit and shows its message.
        /// </summary>
        protected override void OnItemEditCommitting(TabItemLabelEditEndingEventArgs e)
        {
            base.OnItemEditCommitting(e);

            try
            {
                ObjectTabItem tabItem = (ObjectTabItem)e.Object;
                AnalysisObject analysisObject = tabItem.GetAnalysisObject();

                if (string.IsNullOrWhiteSpace(e.GetNewValue()))
                {
                    throw new Exception(Localize(StringLookup.Get(1634140997)));
                }

                AnalysisObject conflictingAnalysisObject = this.GetAnalysisView().AnalysisObjects.FindByKey(e.GetNewValue());
                if (conflictingAnalysisObject != null)
                {
                    if (Object.ReferenceEquals(conflictingAnalysisObject, analysisObject) == false)
                    {
                        throw new Exception(Localize(StringLookup.Get(1634141092)));
                    }
                }

                // The collection key is changed before the object's Name and the tab title, so a
                // failing ChangeKey cancels the edit with nothing renamed.
                this.GetAnalysisView().AnalysisObjects.ChangeKey(analysisObject, e.GetNewValue());
                analysisObject.Name = e.GetNewValue();
                tabItem.Title = e.GetNewValue();
            }
            catch (Exception ex)
            {
                e.Cancel = true;
                Dialogs.ShowMessage(ex.Message, this);
            }
        }

        /// <summary>
        /// Calls RefreshContent on each tab whose content is an AnalysisContentItem and skips the
        /// others.
        /// </summary>
        public void RefreshContents()
        {
            foreach (ObjectTabItem item in GetAllItems())
            {
                AnalysisContentItem content = item.Content as AnalysisContentItem;
                if (content != null)
                {
                    content.RefreshContent();
                }
            }
        }

        /// <summary>
        /// Builds the shared menu in this order: rename and note, then move up, move down and
        /// reorder, then select from list, then copy and paste, then delete, with separators
        /// between the groups. The labels are localized.
        /// </summary>
        void SetupStyle()
        {
            this.itemContextMenu = new ContextMenu();
            itemContextMenu.Opened += viewerContextMenu_Opened;
            itemContextMenu.Closed += viewerContextMenu_Closed;
            {
                this.mnuRename = ControlFactory.CreateMenuItem(Localize(StringLookup.Get(1634141152)), (sender, e) => BeginRename(), null, null);
                itemContextMenu.Items.Add(this.mnuRename);
            }
            {
                this.mnuNote = ControlFactory.CreateMenuItem(Localize(StringLookup.Get(1634141149)), mnuNote_Click, null, null);
                itemContextMenu.Items.Add(this.mnuNote);
            }
            itemContextMenu.Items.Add(new Separator());
            {
                this.mnuMoveUp = ControlFactory.CreateMenuItem(Localize(StringLookup.Get(1634141123)), (sender, e) => MoveItemUp(), null, null);
                itemContextMenu.Items.Add(this.mnuMoveUp);
            }
            {
                this.mnuMoveDown = ControlFactory.CreateMenuItem(Localize(StringLookup.Get(1634140211)), mnuMoveDown_Click, null, null);
                itemContextMenu.Items.Add(this.mnuMoveDown);
            }
            {
                this.mnuReorder = ControlFactory.CreateMenuItem(Localize(StringLookup.Get(1634140192)), mnuReorder_Click, null, null);
                itemContextMenu.Items.Add(this.mnuReorder);
            }
            itemContextMenu.Items.Add(new Separator());
            {
                this.mnuSelectFromList = ControlFactory.CreateMenuItem(Localize(StringLookup.Get(1634140170)), (sender, e) => SelectFromList(), null, null);
                itemContextMenu.Items.Add(this.mnuSelectFromList);
            }
            itemContextMenu.Items.Add(new Separator());
            {
                this.mnuCopy = ControlFactory.CreateMenuItem(Localize(StringLookup.Get(1634140281)), mnuCopy_Click, null, null);
                itemContextMenu.Items.Add(this.mnuCopy);
            }
            {
                this.mnuPaste = ControlFactory.CreateMenuItem(Localize(StringLookup.Get(1634140276)), mnuPaste_Click, null, null);
                itemContextMenu.Items.Add(this.mnuPaste);
            }
            itemContextMenu.Items.Add(new Separator());
            {
                this.mnuDelete = ControlFactory.CreateMenuItem(Localize(StringLookup.Get(1634198726)), mnuDelete_Click, null, null);
                itemContextMenu.Items.Add(this.mnuDelete);
            }
        }

        void mnuNote_Click(object sender, RoutedEventArgs e)
        {
            this.EditNote();
        }

        void mnuMoveDown_Click(object sender, RoutedEventArgs e)
        {
            this.MoveItemDown();
        }

        void mnuReorder_Click(object sender, RoutedEventArgs e)
        {
            this.ReorderItems();
        }

        void mnuCopy_Click(object sender, RoutedEventArgs e)
        {
            this.CopySelected();
        }

        void mnuPaste_Click(object sender, RoutedEventArgs e)
        {
            this.PasteObject();
        }

        void mnuDelete_Click(object sender, RoutedEventArgs e)
        {
            this.DeleteSelected();
        }

        /// <summary>
        /// After the base handling, the object is moved in the collection to the tab's new index so
        /// both orders stay equal. On failure an error is shown and the tab keeps its new position.
        /// </summary>
        protected override void OnItemMoved(TabControlEx.TabItemEx item, int oldIndex, int index)
        {
            base.OnItemMoved(item, oldIndex, index);
            try
            {
                ObjectTabItem tabItem = (ObjectTabItem)item;
                AnalysisObject analysisObject = tabItem.GetAnalysisObject();
                this.GetAnalysisView().AnalysisObjects.MoveItem(analysisObject, index);
            }
            catch (Exception ex)
            {
                AppServices.ShowError(ex, Localize(StringLookup.Get(1634140256)));
            }
        }

        /// <summary> Moves the current <see cref="TabItem"/> left by one.
        /// </summary>
        public void MoveItemUp()
        {
            // The collection is moved first and then the tab, both to SelectedIndex - 1; a
            // selected tab at index 2 goes to 1 in both. With no selection, tabItem is null and
            // the resulting exception is shown as an error.
            try
            {
                ObjectTabItem tabItem = this.GetSelectedItem();
                AnalysisObject analysisObject = tabItem.GetAnalysisObject();

                int newIndex = this.SelectedIndex - 1;
                this.GetAnalysisView().AnalysisObjects.MoveItem(analysisObject, newIndex);

                this.Reposition(tabItem, newIndex);

                //Selected index must also move
                this.SetSelectedItem(tabItem);
            }
            catch (Exception ex)
            {
                AppServices.ShowError(ex, Localize(StringLookup.Get(1634140243)));
            }
        }

        /// <summary> Moves the current <see cref="TabItem"/> right by one.
        /// </summary>
        public void MoveItemDown()
        {
            // Mirrors MoveItemUp with SelectedIndex + 1; a tab at index 1 goes to 2.
            try
            {
                ObjectTabItem tabItem = this.GetSelectedItem();
                AnalysisObject analysisObject = tabItem.GetAnalysisObject();

                int newIndex = this.SelectedIndex + 1;
                this.GetAnalysisView().AnalysisObjects.MoveItem(analysisObject, newIndex);

                this.Reposition(tabItem, newIndex);

                //Selected index must also move
                this.SetSelectedItem(tabItem);
            }
            catch (Exception ex)
            {
                AppServices.ShowError(ex, Localize(StringLookup.Get(1634140231)));
            }
        }

        /// <summary>
        /// The dialog works on a copy of the collection. Only if the copy's sequence differs
        /// afterwards does it replace the view's collection, the tabs get rebuilt and
        /// ItemsReordering is raised. An unchanged or cancelled dialog leaves everything as it was.
        /// </summary>
        void ReorderItems()
        {
            AnalysisObjectCollection originalAnalysisObjects = new AnalysisObjectCollection(GetAnalysisObjects());

            DialogService3<AnalysisObject>.ChangeOrder(originalAnalysisObjects, StringLookup.Get(1634178178), null, Localize(StringLookup.Get(1634140328)), null, null, Window.GetWindow(this));

            if (originalAnalysisObjects.SequenceEqual(GetAnalysisObjects()) == false)
            {
                this.GetAnalysisView().AnalysisObjects = originalAnalysisObjects;
                RebuildItems();

                RaiseItemsReordering(EventArgs.Empty);
            }
        }

        /// <summary> Changes the order of the tab items to match the order of the
        /// analysis objects of the view.
        /// </summary>
        public void RebuildItems()
        {
            List<ObjectTabItem> contentItems = GetAllItems();
            Dictionary<AnalysisObject, ObjectTabItem> items = new Dictionary<AnalysisObject, ObjectTabItem>();
            for (int i = 0; i < contentItems.Count; i++)
            {
                // Dictionary.Add throws if two tabs hold the same object.
                items.Add(contentItems[i].GetAnalysisObject(), contentItems[i]);
            }

            ObjectTabItem selectedTabItem = this.GetSelectedItem();

            this.Items.Clear();
            for (int i = 0; i < this.GetAnalysisView().AnalysisObjects.Count; i++)
            {
                // Throws KeyNotFoundException for an object that has no tab; tabs whose object is
                // no longer in the collection are not re-added.
                this.Items.Add(items[this.GetAnalysisView().AnalysisObjects[i]]);
            }

            SetSelectedItem(selectedTabItem);
        }

        /// <summary> Returns true if an analysis object is selected,
        /// ie a <see cref="TabItem"/> is selected.
        /// </summary>
        public bool HasSelection()
        {
            return this.GetSelectedObject() != null;
        }

        /// <summary> Returns true if there is data in the clipboard that can be pasted.
        /// </summary>
        public bool ClipboardHasObject()
        {
            // Checks the same clipboard format that CopySelected writes and PasteObject reads.
            return Clipboard.ContainsData(StringLookup.Get(1634140319));
        }

        /// <summary>
        /// Serializes the selected object to an XML element named after its runtime type name.
        /// PasteObject later uses that element name to create an object of the same kind. Failures
        /// are logged and shown rather than thrown.
        /// </summary>
        public void CopySelected()
        {
            if (!HasSelection())
            {
                return;
            }

            try
            {
                XDocument document = new XDocument();
                document.Add(this.GetSelectedObject().Save(this.GetSelectedObject().GetType().Name));
                string xml = document.ToString();
                ControlHelpers.SetClipboardData(StringLookup.Get(1634140319), xml, null);
            }
            catch (Exception ex)
            {
                DialogService2.LogError(ex, StringLookup.Get(1634140415) + this.GetSelectedObject().TypeName);
                Dialogs.ShowMessage(string.Format(Localize(StringLookup.Get(1634195211)), ex.Message), this);
            }
        }

        /// <summary>
        /// Rebuilds an object from the clipboard XML: it is created from the root element's local
        /// name, then its content and its references are read. Its name is made unique against the
        /// existing names before it joins the collection.
        /// </summary>
        public void PasteObject()
        {
            if (!ClipboardHasObject())
            {
                return;
            }

            try
            {
                XDocument document = XDocument.Parse(Clipboard.GetData(StringLookup.Get(1634140319)).ToString());
                AnalysisObject analysisObject = AnalysisObject.Create(document.Root.Name.LocalName);
                analysisObject.Read(document.Root);
                analysisObject.ReadReferences();

                if (analysisObject != null)
                {
                    analysisObject.Name = UniqueNameGenerator.MakeUnique(analysisObject.Name, this.GetAnalysisView().AnalysisObjects.Names, false);
                    this.GetAnalysisView().AnalysisObjects.Add(analysisObject);

                    // Only cross tables and charts get a tab; any other pasted type stays in the
                    // collection without one, and the callback and selection are skipped for it.
                    AnalysisContentItem content = null;
                    {
                        AnalysisCrossTable crossTable = analysisObject as AnalysisCrossTable;
                        if (crossTable != null)
                        {
                            content = CreateCrossTable(crossTable);
                        }
                        else
                        {
                            AnalysisChart analysisChart = analysisObject as AnalysisChart;
                            if (analysisChart != null)
                            {
                                content = CreateAnalysisChart(analysisChart);
                            }
                        }
                    }

                    WpfUtil.Refresh(this);

                    if (content != null)
                    {
                        if (this.GetOnItemAdded() != null)
                        {
                            this.GetOnItemAdded()(content);
                        }
                        this.SelectedItem = this.Items[this.Items.Count - 1];
                    }

                    // The workspace data is marked as changed for every successful paste, whether
                    // or not a tab was created.
                    GetWorkspacePanel().GetWorkArea().GetData().IsChanged = true;
                }
            }
            catch (Exception ex)
            {
                // Parse, create and read failures all end here and are logged and shown, so a bad
                // clipboard payload never propagates.
                DialogService2.LogError(ex, null);
                Dialogs.ShowMessage(
                    string.Format(Localize(StringLookup.Get(1634140384)), ex.Message),
                    this);
            }
        }

        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        protected void RaiseItemsReordering(EventArgs e)
        {
            EventHandler handler = ItemsReordering;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected void RaiseNoteChanged(EventArgs e)
        {
            EventHandler handler = NoteChangedEvent;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// A missing localization becomes an empty string, so format calls and menu labels never
        /// receive null.
        /// </summary>
        protected string Localize(string baseName)
        {
            return Localizer.Localize(this, baseName) ?? string.Empty;
        }

        /// <summary>
        /// The enabled states are worked out again on every opening, because selection, tab
        /// positions and clipboard contents change between openings.
        /// </summary>
        void viewerContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            this.mnuMoveUp.IsEnabled = CanMoveUp();
            this.mnuMoveDown.IsEnabled = CanMoveDown();
            this.mnuReorder.IsEnabled = CanChangeOrder();
            this.mnuPaste.IsEnabled = ClipboardHasObject();
            this.mnuDelete.IsEnabled = CanRemoveItem();
            this.mnuSelectFromList.IsEnabled = CanSelectFromList();
        }

        /// <summary>
        /// Because one menu serves every tab, its target is cleared and its placement reset to the
        /// mouse after each closing.
        /// </summary>
        void viewerContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            this.itemContextMenu.PlacementTarget = null;
            this.itemContextMenu.Placement = PlacementMode.Mouse;
        }
    }
}//ns
