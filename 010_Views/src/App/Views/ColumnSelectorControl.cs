using System.Windows;
using System;
using System.Windows.Controls;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Shell;

namespace App.Views {
    internal sealed class ColumnSelectorControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        private bool isUpdating;
        
        private Morph.CSContracts.MetaDataset metaDataset;
        
        private System.Collections.ObjectModel.ObservableCollection<ColumnItem> columnItems;
        
        private bool isListMode;
        
        private System.EventHandler changed;
        
        internal System.Windows.Controls.DockPanel rootDock;
        
        internal ActionButton selectAllButton;
        
        internal ActionButton clearSelectionButton;
        
        internal ActionButton suggestTypesButton;
        
        internal System.Windows.Controls.Border columnsBorder;
        
        private System.Windows.Controls.HeaderedItemsControl columnsItemsControl;
        
        internal System.Windows.Controls.StackPanel listModePanel;
        
        internal ColumnListBox columnListBox;
        
        internal IconButton removeButton;
        
        private bool contentLoaded;

        public ColumnSelectorControl() {
            this.InitializeComponent();
            this.columnsItemsControl.ItemContainerGenerator.StatusChanged += OnItemContainerStatusChanged;
        }

        public void LoadColumns(Morph.CSContracts.Actions.ExportColumnCollection exportColumns, Morph.CSContracts.MetaDataset dataset) {
            ResetColumns();
            metaDataset = dataset;
            if (Morph.CSContracts.MetaDataset.IsCalculated(dataset)) {
                int i;
                System.Collections.Generic.List<string> fieldNames = System.Linq.Enumerable.ToList(dataset.Dataset.FieldNames);
                for (i = 0; (i <= (fieldNames.Count - 1)); i++) {
                    bool isSelected = exportColumns.Contains(fieldNames[i]);
                    System.Nullable<Morph.DataServices.ColumnType> columnType = null;
                    if (isSelected) {
                        columnType = exportColumns[fieldNames[i]].Type;
                    }
                    columnItems.Add(new ColumnItem(fieldNames[i], isSelected, false, columnType, i));
                }
                System.Collections.Generic.HashSet<string> knownNames = new System.Collections.Generic.HashSet<string>(fieldNames);
                foreach (Morph.CSContracts.Actions.ExportColumn col in exportColumns) {
                    if ((knownNames.Contains(col.Name) == false)) {
                        columnItems.Add(new ColumnItem(col.Name, true, true, col.Type, -1));
                    }
                }
                columnsItemsControl.ItemsSource = this.columnItems;
                RefreshRowStates();
                SetListMode(false);
                return ;
            }
            foreach (Morph.CSContracts.Actions.ExportColumn col in exportColumns) {
                columnItems.Add(new ColumnItem(col.Name, true, false, col.Type, -1));
            }
            columnListBox.ItemsSource = this.columnItems;
            UpdateRemoveButton();
            SetListMode(true);
        }

        public void ResetColumns() {
            columnItems = new System.Collections.ObjectModel.ObservableCollection<ColumnItem>();
            columnsItemsControl.ItemsSource = this.columnItems;
            RefreshRowStates();
        }

        public void RefreshRowStates() {
            if ((columnsItemsControl.ItemsSource == null)) {
                return ;
            }
            System.Windows.Controls.VirtualizingStackPanel v = Morph.CSContracts.Util.WpfUtil.FindFirstVisualChild<System.Windows.Controls.VirtualizingStackPanel>(columnsItemsControl);
            if ((v == null)) {
                return ;
            }
            isUpdating = true;
            foreach (object child in v.Children) {
                System.Windows.Controls.CheckBox cb = Morph.CSContracts.Util.WpfUtil.FindFirstVisualChild<System.Windows.Controls.CheckBox>(((System.Windows.Controls.ContentPresenter)(child)));
                if ((cb != null)) {
                    ColumnItem info = (cb.Tag as ColumnItem);
                    if ((info != null)) {
                        cb.IsChecked = info.IsSelected;
                        ActionGroupControl sp = Morph.CSContracts.Util.WpfUtil.FindFirstVisualChild<ActionGroupControl>(((System.Windows.Controls.ContentPresenter)(child)));
                        if ((sp != null)) {
                            sp.SetSelectedType((int)(((info.GetColumnType().HasValue && (info.GetColumnType() != Morph.DataServices.ColumnType.NoSuggestionAllowed)) ? info.GetColumnType() : Morph.DataServices.ColumnType.String)));
                        }
                    }
                }
            }
            isUpdating = false;
        }

        public bool ValidateSelection() {
            if (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(GetSelectedColumns())) {
                this.Focus();
                MessageDialogs.ShowWarning(LocalizeText(StringResources.GetString(1620356314)), this);
                return false;
            }
            return true;
        }

        private void EnsureColumnType(ColumnItem item) {
            if ((item.IsMissing == false)) {
                if ((item.GetColumnType().HasValue == false)) {
                    item.SetColumnType(Morph.CSContracts.Util.ContractsUtil.SuggestColumnType(metaDataset.Dataset, item.GetFieldIndex()));
                }
            }
        }

        private void OnItemContainerStatusChanged(object sender, System.EventArgs args) {
            if ((columnsItemsControl.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)) {
                RefreshRowStates();
            }
        }

        private void OnColumnCheckChanged(object sender, System.Windows.RoutedEventArgs args) {
            if ((isListMode || isUpdating)) {
                return ;
            }
            ColumnItem info = ((ColumnItem)(((System.Windows.Controls.CheckBox)(sender)).Tag));
            info.IsSelected = (((System.Windows.Controls.CheckBox)(sender)).IsChecked == true);
            EnsureColumnType(info);
            OnChanged(System.EventArgs.Empty);
        }

        private void OnColumnTypeChanged(object sender, System.EventArgs args) {
            if ((isUpdating == false)) {
                ActionGroupControl sp = ((ActionGroupControl)(sender));
                ((ColumnItem)(sp.Tag)).SetColumnType(((Morph.DataServices.ColumnType)(sp.GetSelectedType())));
                OnChanged(System.EventArgs.Empty);
            }
        }

        private void OnSelectAllClick(object sender, System.Windows.RoutedEventArgs args) {
            SelectAllColumns();
        }

        private void OnClearSelectionClick(object sender, System.Windows.RoutedEventArgs args) {
            ClearAllColumns();
        }

        private void OnSuggestTypesClick(object sender, System.Windows.RoutedEventArgs args) {
            SuggestTypes();
        }

        private void OnColumnListSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args) {
            UpdateRemoveButton();
        }

        private void OnRemoveClick(object sender, System.Windows.RoutedEventArgs args) {
            if ((columnItems == null)) {
                return ;
            }
            int selectedIndex = columnListBox.SelectedIndex;
            System.Collections.Generic.List<ColumnItem> selected = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<ColumnItem>(columnListBox.SelectedItems));
            for (int i = (selected.Count - 1); (i >= 0); i--) {
                columnItems.Remove(selected[i]);
            }
            columnListBox.SelectedIndex = ((selectedIndex <= (columnListBox.Items.Count - 1)) ? selectedIndex : (columnListBox.Items.Count - 1));
            OnChanged(System.EventArgs.Empty);
        }

        private void UpdateRemoveButton() {
            removeButton.IsEnabled = (columnListBox.SelectedItems.Count > 0);
        }

        private void SelectAllColumns() {
            isUpdating = true;
            if (isListMode) {
                columnListBox.SelectAll();
            }
            else {
                if ((columnItems != null)) {
                    foreach (ColumnItem col in columnItems) {
                        if ((col.IsSelected == false)) {
                            col.IsSelected = true;
                            EnsureColumnType(col);
                        }
                    }
                    RefreshRowStates();
                }
            }
            isUpdating = false;
            OnChanged(System.EventArgs.Empty);
        }

        private void ClearAllColumns() {
            isUpdating = true;
            if (isListMode) {
                columnListBox.UnselectAll();
            }
            else {
                if ((columnItems != null)) {
                    foreach (ColumnItem col in columnItems) {
                        col.IsSelected = false;
                    }
                    RefreshRowStates();
                }
            }
            isUpdating = false;
            OnChanged(System.EventArgs.Empty);
        }

        public void SuggestTypes() {
            if ((columnItems != null)) {
                for (int i = 0; (i <= (columnItems.Count - 1)); i++) {
                    if ((columnItems[i].IsSelected && (columnItems[i].IsMissing == false))) {
                        columnItems[i].SetColumnType(Morph.CSContracts.Util.ContractsUtil.SuggestColumnType(metaDataset.Dataset, columnItems[i].GetFieldIndex()));
                    }
                }
                RefreshRowStates();
                OnChanged(System.EventArgs.Empty);
            }
        }

        public Morph.CSContracts.Actions.ExportColumnCollection GetSelectedColumns() {
            Morph.CSContracts.Actions.ExportColumnCollection columns = new Morph.CSContracts.Actions.ExportColumnCollection();
            if ((Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(columnItems) == false)) {
                foreach (ColumnItem col in columnItems) {
                    if (col.IsSelected) {
                        columns.Add(new Morph.CSContracts.Actions.ExportColumn(col.ColumnName, col.GetColumnType().Value));
                    }
                }
            }
            return columns;
        }

        public System.Collections.Generic.HashSet<string> GetSelectedColumnNames() {
            System.Collections.Generic.HashSet<string> columns = new System.Collections.Generic.HashSet<string>();
            if ((Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(columnItems) == false)) {
                foreach (ColumnItem col in columnItems) {
                    if (col.IsSelected) {
                        columns.Add(col.ColumnName);
                    }
                }
            }
            return columns;
        }

        public void SetSelectedColumnNames(System.Collections.Generic.HashSet<string> names) {
            foreach (ColumnItem col in columnItems) {
                if (names.Contains(col.ColumnName)) {
                    col.IsSelected = true;
                    EnsureColumnType(col);
                }
                else {
                    col.IsSelected = false;
                }
            }
            RefreshRowStates();
            OnChanged(System.EventArgs.Empty);
        }

        public bool IsListMode() {
            return isListMode;
        }

        public void SetListMode(bool listMode) {
            isListMode = listMode;
            Morph.CSContracts.Util.WpfUtil.SetVisibility((isListMode == false), columnsBorder, suggestTypesButton);
            Morph.CSContracts.Util.WpfUtil.SetVisibility(isListMode, listModePanel);
        }

        protected string LocalizeText(string text) {
            return (Morph.CSContracts.Localization.Localizer.Localize(this, text) ?? string.Empty);
        }

        public void AddChangedHandler(System.EventHandler value) {
            System.EventHandler handler2;
            System.EventHandler handler = changed;
            do {
                handler2 = handler;
                System.EventHandler handler3 = ((System.EventHandler)(System.Delegate.Combine(handler2, value)));
                handler = System.Threading.Interlocked.CompareExchange(ref changed, handler3, handler2);
            }
            while ((handler != handler2));
        }

        public void RemoveChangedHandler(System.EventHandler value) {
            System.EventHandler handler2;
            System.EventHandler handler = changed;
            do {
                handler2 = handler;
                System.EventHandler handler3 = ((System.EventHandler)(System.Delegate.Remove(handler2, value)));
                handler = System.Threading.Interlocked.CompareExchange(ref changed, handler3, handler2);
            }
            while ((handler != handler2));
        }

        protected void OnChanged(System.EventArgs args) {
            changed?.Invoke(this, args);
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (contentLoaded) {
                return ;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringResources.GetString(1620356340), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily", Justification="Generated code.")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.rootDock = ((System.Windows.Controls.DockPanel)(target));
            return;
            case 2:
            this.selectAllButton = ((ActionButton)(target));
            return;
            case 3:
            this.clearSelectionButton = ((ActionButton)(target));
            return;
            case 4:
            this.suggestTypesButton = ((ActionButton)(target));
            return;
            case 5:
            this.columnsBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 6:
            this.columnsItemsControl = ((System.Windows.Controls.HeaderedItemsControl)(target));
            return;
            case 8:
            this.listModePanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 9:
            this.columnListBox = ((ColumnListBox)(target));
            return;
            case 10:
            this.removeButton = ((IconButton)(target));
            return;
            }
            this.contentLoaded = true;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily", Justification="Generated code.")]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            if ((connectionId == 7)) {
                ((System.Windows.Controls.CheckBox)(target)).Checked += OnColumnCheckChanged;
                ((System.Windows.Controls.CheckBox)(target)).Unchecked += OnColumnCheckChanged;
            }
        }
    }
}
