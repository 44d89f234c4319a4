/*
 * Lets the user choose which columns to export and with which column type, in one of two modes
 * that LoadColumns picks. For a calculated dataset, each dataset field gets a row with a checkbox
 * and a type combo, followed by any export column the dataset lacks. Otherwise the existing export
 * columns appear in a list box, where they can only be removed. Both views share one
 * ObservableCollection of ColumnItem, and GetSelectedColumns reads its IsSelected flags back. The
 * suppressEvents flag stops code-driven checkbox and combo writes from being treated as user
 * edits.
 */
namespace Workbench {
    using System;
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Markup;
    using Morph.CSContracts;
    using Morph.CSContracts.Util;

    internal sealed class ColumnSelectionPanel : UserControl, IComponentConnector, IStyleConnector {
        /// <summary>
        /// Set while code writes checkbox and combo values. The check and type handlers return
        /// early while it is true, so those writes neither flip IsSelected nor raise the event.
        /// </summary>
        private bool suppressEvents;

        /// <summary>
        /// Kept from LoadColumns so type suggestions can read the dataset's data. The suggest paths
        /// use it without a null check, so LoadColumns must run before any selection.
        /// </summary>
        private MetaDataset dataset;

        private ObservableCollection<ColumnItem> columns;

        /// <summary>
        /// True while the list-box view is active. In this mode checkbox changes are ignored, and
        /// select or unselect act on the list-box selection instead of IsSelected.
        /// </summary>
        private bool fixedMode;

        private EventHandler selectionChanged;

        [SuppressMessage("Microsoft.Performance", "CS0649:FieldIsNeverAssigned")]
        internal System.Windows.Controls.DockPanel rootPanel;

        [SuppressMessage("Microsoft.Performance", "CS0649:FieldIsNeverAssigned")]
        internal LinkLabel leftSelectorPane;

        [SuppressMessage("Microsoft.Performance", "CS0649:FieldIsNeverAssigned")]
        internal LinkLabel rightSelectorPane;

        [SuppressMessage("Microsoft.Performance", "CS0649:FieldIsNeverAssigned")]
        internal LinkLabel emptyStatePane;

        [SuppressMessage("Microsoft.Performance", "CS0649:FieldIsNeverAssigned")]
        internal System.Windows.Controls.Border gridBorder;

        [SuppressMessage("Microsoft.Performance", "CS0649:FieldIsNeverAssigned")]
        private System.Windows.Controls.HeaderedItemsControl columnItemsControl;

        [SuppressMessage("Microsoft.Performance", "CS0649:FieldIsNeverAssigned")]
        internal System.Windows.Controls.StackPanel fixedModePanel;

        [SuppressMessage("Microsoft.Performance", "CS0649:FieldIsNeverAssigned")]
        internal ColumnListBox columnListBox;

        [SuppressMessage("Microsoft.Performance", "CS0649:FieldIsNeverAssigned")]
        internal ConditionRowControl removeButton;

        private bool contentLoaded;

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnSelectionPanel" /> class.
        /// </summary>
        public ColumnSelectionPanel() {
            this.InitializeComponent();
            // Rows are created asynchronously, and under virtualization only as they scroll into
            // view. Checkboxes therefore exist only once the generator reports
            // ContainersGenerated, and refreshing at that point pushes item state onto the new
            // rows.
            this.columnItemsControl.ItemContainerGenerator.StatusChanged += delegate {
                if (this.columnItemsControl.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) {
                    this.RefreshCheckBoxes();
                }
            };

        }

        /// <summary>
        /// Rebuilds the rows from an export list. For a calculated dataset, each field becomes a
        /// row in field order, selected with the export type only if the export list names it. Each
        /// export column not found among the fields is then appended, selected, with true as the
        /// third argument and index -1. Example: fields A, B, C with export columns B, X give rows
        /// A, B (selected), C, X (selected). For other datasets only the export columns are listed,
        /// all selected.
        /// </summary>
        public void LoadColumns(Morph.CSContracts.Actions.ExportColumnCollection exportColumns, MetaDataset metaDataset) {
            this.ResetColumns();
            this.dataset = metaDataset;
            if (MetaDataset.IsCalculated(metaDataset)) {
                List<string> fieldNames = metaDataset.Dataset.FieldNames.ToList<string>();
                int index = 0;
                while (index <= (fieldNames.Count - 1)) {
                    bool isIncluded = exportColumns.Contains(fieldNames[index]);
                    Morph.DataServices.ColumnType? columnType = null;
                    if (isIncluded) {
                        columnType = new Morph.DataServices.ColumnType?(exportColumns[fieldNames[index]].Type);
                    }
                    this.columns.Add(new ColumnItem(fieldNames[index], isIncluded, false, columnType, index));
                    index++;
                }
                HashSet<string> fieldNameSet = new HashSet<string>(fieldNames);
                foreach (Morph.CSContracts.Actions.ExportColumn column in exportColumns) {
                    if (!fieldNameSet.Contains(column.Name)) {
                        this.columns.Add(new ColumnItem(column.Name, true, true, new Morph.DataServices.ColumnType?(column.Type), -1));
                    }
                }
                this.columnItemsControl.ItemsSource = this.columns;
                this.RefreshCheckBoxes();
                this.SetFixedMode(false);
            } else {
                foreach (Morph.CSContracts.Actions.ExportColumn column in exportColumns) {
                    this.columns.Add(new ColumnItem(column.Name, true, false, new Morph.DataServices.ColumnType?(column.Type), -1));
                }
                // Every item here was added selected, so the list-box selection only drives
                // removal and the remove button.
                this.columnListBox.ItemsSource = this.columns;
                this.UpdateRemoveButton();
                this.SetFixedMode(true);
            }
        }

        public void ResetColumns() {
            this.columns = new ObservableCollection<ColumnItem>();
            this.columnItemsControl.ItemsSource = this.columns;
            this.RefreshCheckBoxes();
        }

        /// <summary>
        /// Copies each item's IsSelected and type onto the realized row controls. Each child of the
        /// inner VirtualizingStackPanel is a ContentPresenter whose CheckBox holds the ColumnItem
        /// in Tag. Rows that are not realized are skipped and synced later by the generator hook.
        /// Returns early when nothing is bound or the panel is not built yet.
        /// </summary>
        public void RefreshCheckBoxes() {
            ColumnItem item;
            CheckBox checkBox;
            if (this.columnItemsControl.ItemsSource == null) {
                return;
            }
            VirtualizingStackPanel panel = Morph.CSContracts.Util.WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(this.columnItemsControl);
            if (panel == null) {
                return;
            }
            this.suppressEvents = true;
            foreach (object child in panel.Children)
            {
                checkBox = Morph.CSContracts.Util.WpfUtil.FindFirstVisualChild<CheckBox>((System.Windows.Controls.ContentPresenter)child);
                if (checkBox != null) {
                    item = checkBox.Tag as ColumnItem;
                    if (item != null) {
                        checkBox.IsChecked = new bool?(item.IsSelected);
                        dje_zKXR7KK3CBMA79YZS7TA4PMX5QMPQ_ejd typeCombo = Morph.CSContracts.Util.WpfUtil.FindFirstVisualChild<dje_zKXR7KK3CBMA79YZS7TA4PMX5QMPQ_ejd>((System.Windows.Controls.ContentPresenter)child);
                        if (typeCombo != null) {
                            Morph.DataServices.ColumnType? columnType = item.ffh();
                            Morph.DataServices.ColumnType displayType = default(Morph.DataServices.ColumnType);
                            // A null type or NumType leaves displayType at default(ColumnType).
                            // Any other type is passed to saq unchanged, as its int value.
                            if (columnType.HasValue && columnType.Value != Morph.DataServices.ColumnType.NumType) {
                                displayType = columnType.Value;
                            }
                            typeCombo.saq((int)displayType);
                        }
                    }
                }
            }
            this.suppressEvents = false;
        }

        public bool ValidateHasColumns() {
            if (CollectionUtil.IsListNullOrEmpty((IList)this.GetSelectedColumns())) {
                this.Focus();
                AccessGuard.axv(Strings.apm(155891054));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gives a selected item a suggested type only when it has none, using the dataset and the
        /// item's ffj() value. IsMissing items are skipped, and an existing type is never
        /// overwritten.
        /// </summary>
        private void EnsureColumnType(ColumnItem item) {
            if (!item.IsMissing && !item.ffh().HasValue) {
                item.ffi(new Morph.DataServices.ColumnType?(ContractsUtil.SuggestColumnType(this.dataset.Dataset, item.ffj())));
            }
        }

        /// <summary>
        /// Handles both Checked and Unchecked; the ColumnItem comes from the checkbox Tag.
        /// </summary>
        private void OnColumnCheckChanged(object sender, RoutedEventArgs args) {
            if (this.fixedMode || this.suppressEvents) {
                return;
            }
            ColumnItem item = (ColumnItem) ((CheckBox) sender).Tag;
            item.IsSelected = ((CheckBox) sender).IsChecked == true;
            this.EnsureColumnType(item);
            this.OnSelectionChanged(System.EventArgs.Empty);
        }

        /// <summary>
        /// Stores the combo's sap() value, cast to ColumnType, on the ColumnItem in the combo's
        /// Tag. It is skipped while suppressEvents is set, so values pushed by RefreshCheckBoxes
        /// are not stored back.
        /// </summary>
        private void dje_z6WWTNRKV6SC87837VN7JS_ejd(object e, EventArgs s) {
            if (!this.suppressEvents) {
                dje_zKXR7KK3CBMA79YZS7TA4PMX5QMPQ_ejd typeCombo = (dje_zKXR7KK3CBMA79YZS7TA4PMX5QMPQ_ejd) e;
                ((ColumnItem) typeCombo.Tag).ffi(new Morph.DataServices.ColumnType?((Morph.DataServices.ColumnType) typeCombo.sap()));
                this.OnSelectionChanged(System.EventArgs.Empty);
            }
        }

        private void dje_zYMD8ZHWQC7AUMHNV3EEGE_ejd(object e, RoutedEventArgs s) {
            this.SelectAll();
        }

        private void dje_z8WYEWJTMSLYLNBSKN8ND9EK4UP274JCXMS_ejd(object e, RoutedEventArgs s) {
            this.UnselectAll();
        }

        private void dje_zLU3SB8583WLNQKXC7BSSA_ejd(object e, RoutedEventArgs s) {
            this.SuggestTypesForSelected();
        }

        private void dje_zKWVLTR9DMJ3WAAWNSKW7E_ejd(object e, SelectionChangedEventArgs s) {
            this.UpdateRemoveButton();
        }

        /// <summary>
        /// Removes the selected list items from the shared collection. The selection is copied
        /// first, because removing items changes SelectedItems. The old index is then clamped to
        /// the new last item. With five items, removing indexes 3 and 4 leaves three, so index 3
        /// becomes 2. Removing every item gives -1, which clears the selection.
        /// </summary>
        private void dje_zTNX49CRL7V7FG42_ejd(object e, RoutedEventArgs s) {
            if (this.columns == null) {
                return;
            }
            int selectedIndex = this.columnListBox.SelectedIndex;
            foreach (ColumnItem selected in (from item in this.columnListBox.SelectedItems.Cast<ColumnItem>() select item).ToList<ColumnItem>())
            {
                this.columns.Remove(selected);
            }
            this.columnListBox.SelectedIndex = (selectedIndex <= (this.columnListBox.Items.Count - 1)) ? selectedIndex : (this.columnListBox.Items.Count - 1);
            this.OnSelectionChanged(System.EventArgs.Empty);
        }

        private void UpdateRemoveButton() {
            this.removeButton.IsEnabled = this.columnListBox.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Selects every column and raises one event at the end instead of one per item. In fixed
        /// mode it selects list-box rows. Otherwise it sets IsSelected, supplies a missing type,
        /// then pushes the state onto the checkboxes.
        /// </summary>
        private void SelectAll() {
            this.suppressEvents = true;
            if (this.fixedMode) {
                this.columnListBox.SelectAll();
            } else if (this.columns != null) {
                foreach (ColumnItem item in this.columns) {
                    if (!item.IsSelected) {
                        item.IsSelected = true;
                        this.EnsureColumnType(item);
                    }
                }
                this.RefreshCheckBoxes();
            }
            this.suppressEvents = false;
            this.OnSelectionChanged(System.EventArgs.Empty);
        }

        /// <summary>
        /// Unselecting leaves types untouched, so a later reselect keeps the type already chosen.
        /// </summary>
        private void UnselectAll() {
            this.suppressEvents = true;
            if (this.fixedMode) {
                this.columnListBox.UnselectAll();
            } else if (this.columns != null) {
                foreach (ColumnItem item in this.columns) {
                    item.IsSelected = false;
                }
                this.RefreshCheckBoxes();
            }
            this.suppressEvents = false;
            this.OnSelectionChanged(System.EventArgs.Empty);
        }

        /// <summary>
        /// Unlike EnsureColumnType, this overwrites the type of each selected, non-missing item
        /// with a fresh suggestion, even one the user picked. It then raises one event.
        /// </summary>
        public void SuggestTypesForSelected() {
            if (this.columns != null) {
                for (int index = 0; index <= (this.columns.Count - 1); index++) {
                    if (this.columns[index].IsSelected && !this.columns[index].IsMissing) {
                        this.columns[index].ffi(new Morph.DataServices.ColumnType?(ContractsUtil.SuggestColumnType(this.dataset.Dataset, this.columns[index].ffj())));
                    }
                }
                this.RefreshCheckBoxes();
                this.OnSelectionChanged(System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Collects selected items in collection order: dataset fields first, then the appended
        /// extra columns. Each selected item must carry a type, because ffh().Value is read. In
        /// fixed mode every remaining list item counts, since all were loaded selected and only
        /// removal changes that.
        /// </summary>
        public Morph.CSContracts.Actions.ExportColumnCollection GetSelectedColumns() {
            Morph.CSContracts.Actions.ExportColumnCollection result = new Morph.CSContracts.Actions.ExportColumnCollection();
            if (!CollectionUtil.IsListNullOrEmpty((IList)this.columns)) {
                foreach (ColumnItem item in this.columns) {
                    if (item.IsSelected) {
                        result.Add(new Morph.CSContracts.Actions.ExportColumn(item.ColumnName, item.ffh().Value));
                    }
                }
            }
            return result;
        }

        public HashSet<string> GetSelectedColumnNames() {
            HashSet<string> result = new HashSet<string>();
            if (!CollectionUtil.IsListNullOrEmpty((IList)this.columns)) {
                foreach (ColumnItem item in this.columns) {
                    if (item.IsSelected) {
                        result.Add(item.ColumnName);
                    }
                }
            }
            return result;
        }

        public void SetSelectedColumnNames(HashSet<string> names) {
            // Names not in the set are unselected, and names with no column are ignored. The
            // checkboxes are refreshed afterwards.
            foreach (ColumnItem item in this.columns) {
                if (names.Contains(item.ColumnName)) {
                    item.IsSelected = true;
                    this.EnsureColumnType(item);
                } else {
                    item.IsSelected = false;
                }
            }
            this.RefreshCheckBoxes();
            this.OnSelectionChanged(System.EventArgs.Empty);
        }

        public bool GetFixedMode() {
            return this.fixedMode;
        }

        /// <summary>
        /// When the flag is set, fixedModePanel is shown and gridBorder and emptyStatePane are
        /// hidden; clearing it reverses this. Items and bindings are not touched.
        /// </summary>
        public void SetFixedMode(bool value) {
            this.fixedMode = value;
            WpfUtil.SetVisibility(!this.fixedMode, this.gridBorder, this.emptyStatePane);
            WpfUtil.SetVisibility(this.fixedMode, this.fixedModePanel);
        }

        /// <summary>
        /// Adds a handler without a lock. It combines the handler with the delegate last read and
        /// swaps the result in only if the field still holds that delegate. If another thread
        /// changed it in between, the loop retries with the newer value, so no concurrent change is
        /// lost.
        /// </summary>
        public void AddSelectionChanged(EventHandler handler) {
            EventHandler current = this.selectionChanged;
            EventHandler expected;
            do {
                expected = current;
                EventHandler combined = (EventHandler) Delegate.Combine(expected, handler);
                current = Interlocked.CompareExchange<EventHandler>(ref this.selectionChanged, combined, expected);
            } while (current != expected);
        }

        /// <summary>
        /// Uses the same compare-and-swap loop. Delegate.Remove yields null once the last handler
        /// is gone, and OnSelectionChanged then raises nothing.
        /// </summary>
        public void RemoveSelectionChanged(EventHandler handler) {
            EventHandler current = this.selectionChanged;
            EventHandler expected;
            do {
                expected = current;
                EventHandler remaining = (EventHandler) Delegate.Remove(expected, handler);
                current = Interlocked.CompareExchange<EventHandler>(ref this.selectionChanged, remaining, expected);
            } while (current != expected);
        }

        protected void OnSelectionChanged(EventArgs e) {
            if (this.selectionChanged != null) {
                this.selectionChanged(this, e);
            }
        }

        /// <summary>
        /// Loads the panel's XAML once; contentLoaded turns repeat calls into no-ops. Loading calls
        /// Connect for each named element, which fills the fields above.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            Uri uriResource = new Uri(Strings.apm(155891004), UriKind.Relative);
            Application.LoadComponent(this, uriResource);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateEventDelegate(Type delegateType, string handler) {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        /// <summary>
        /// Stores each named element in its field by connection ID. ID 7 is the row checkbox inside
        /// a template and is wired through the style connector instead. Any other ID sets
        /// contentLoaded.
        /// </summary>
        [DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                case 1:
                    this.rootPanel = (System.Windows.Controls.DockPanel) target;
                    return;

                case 2:
                    this.leftSelectorPane = (LinkLabel) target;
                    return;

                case 3:
                    this.rightSelectorPane = (LinkLabel) target;
                    return;

                case 4:
                    this.emptyStatePane = (LinkLabel) target;
                    return;

                case 5:
                    this.gridBorder = (System.Windows.Controls.Border) target;
                    return;

                case 6:
                    this.columnItemsControl = (HeaderedItemsControl) target;
                    return;

                case 8:
                    this.fixedModePanel = (System.Windows.Controls.StackPanel) target;
                    return;

                case 9:
                    this.columnListBox = (ColumnListBox) target;
                    return;

                case 10:
                    this.removeButton = (ConditionRowControl) target;
                    return;
            }
            this.contentLoaded = true;
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void IStyleConnector.Connect(int connectionId, object target) {
            // Both Checked and Unchecked go to one handler, which reads the new IsChecked value.
            if (connectionId == 7) {
                ((CheckBox) target).Checked += new RoutedEventHandler(this.OnColumnCheckChanged);
                ((CheckBox) target).Unchecked += new RoutedEventHandler(this.OnColumnCheckChanged);
            }
        }
    }
}
