namespace Morph.Controls.Transformations {
    internal partial class SortTransformationControl : Views.ActionEditorBase {
        public SortTransformationControl() {
            InitializeComponent();
            ctlItems.ItemContainerGenerator.StatusChanged += new System.EventHandler(ctlItems_ItemContainerGenerator_StatusChanged);
            ((System.Collections.Specialized.INotifyCollectionChanged)ctlItems.Items).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ctlItems_CollectionChanged);
        }
        public Morph.CSContracts.Transformations.SortTransformation CastedTransformation {
            get {
                return (Morph.CSContracts.Transformations.SortTransformation)GetAction();
            }
        }
        public override void ShowPropertiesOverride() {
            Morph.CSContracts.Util.WpfUtil.SetVisibility(!GetAction().IsFirstInputCalculated, new System.Windows.UIElement[]{lblPrevalidation});
            SortColumns = CastedTransformation.SortColumns.Clone();
            SetAvailabilityOfControls();
        }
        public override void SetInitialFocus() {
            if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty((System.Collections.IList)SortColumns)) {
                SelectItemByIndex(ctlItems, 0, ResourceStrings.Lookup(1419645846));
                return;
            }
            btnAdd.Focus();
        }
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges) {
            if (SortColumns == null) {
                return;
            }
            if (!System.Linq.Enumerable.SequenceEqual<Morph.CSContracts.Transformations.SortColumn>(SortColumns, CastedTransformation.SortColumns, new Morph.CSContracts.Transformations.SortColumnComparer())) {
                propertyChanges.agj(ResourceStrings.Lookup(1419690673), CastedTransformation.SortColumns, SortColumns);
            }
        }
        public override void Apply() {
            CastedTransformation.SortColumns = SortColumns;
        }
        public override bool Validate() {
            if (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty((System.Collections.IList)SortColumns)) {
                btnAdd.Focus();
                MessageService.ShowError(ResourceStrings.Lookup(1419692138), null);
                return false;
            }
            foreach (Morph.CSContracts.Transformations.SortColumn column in ctlItems.Items) {
                if (string.IsNullOrWhiteSpace(column.ColumnName)) {
                    SelectItemByValue(ctlItems, column, ResourceStrings.Lookup(1419645846));
                    MessageService.ShowError(ResourceStrings.Lookup(1419690823), null);
                    return false;
                }
            }
            if (!ValidationHelper.ValidateAll(System.Linq.Enumerable.Select<Morph.CSContracts.Transformations.SortColumn, string>(SortColumns, (Morph.CSContracts.Transformations.SortColumn e) => {
                return e.ColumnName;
            } ), new System.Func<string, System.Windows.Controls.Control>(GetFirstColumnNameComboBox), ResourceStrings.Lookup(1419690853), null)) {
                return false;
            }
            return true;
        }
        private void SetAvailabilityOfControls() {
            btnAdd.IsEnabled = GetAction().IsFirstInputCalculated && ctlItems.Items.Count < System.Linq.Enumerable.Count<Morph.FSContracts.Field>(CastedTransformation.FirstInput.Dataset.Fields);
            btnReorder.IsEnabled = ctlItems.Items.Count > 1;
        }
        private System.Windows.Controls.Control GetFirstColumnNameComboBox(string columnName) {
            Morph.CSContracts.Transformations.SortColumn column = System.Linq.Enumerable.First<Morph.CSContracts.Transformations.SortColumn>(SortColumns, (Morph.CSContracts.Transformations.SortColumn e) => {
                return e.ColumnName == columnName;
            } );
            return Morph.CSContracts.Util.WpfUtil.FindItemControl<MissableComboBox>(ctlItems, column, ResourceStrings.Lookup(1419645846), false);
        }
        private void ctlItems_ItemContainerGenerator_StatusChanged(object sender, System.EventArgs e) {
            if (ctlItems.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) {
                foreach (Morph.CSContracts.Transformations.SortColumn column in ctlItems.Items) {
                    Morph.CSContracts.Util.WpfUtil.FindItemControl<MissableComboBox>(ctlItems, column, ResourceStrings.Lookup(1419645846), true).Initialize(GetInputValues(column.ColumnName), column.ColumnName);
                }
            }
        }
        private void ctlItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove) {
                SetAvailabilityOfControls();
            }
        }
        private void btnAdd_Click(object sender, System.Windows.RoutedEventArgs e) {
            SortColumns.Add(new Morph.CSContracts.Transformations.SortColumn());
            GetContext().lbx();
        }
        private void btnRemove_Click(object sender, System.Windows.RoutedEventArgs e) {
            ImageButton button = (ImageButton)sender;
            SortColumns.Remove((Morph.CSContracts.Transformations.SortColumn)button.Tag);
            GetContext().lbx();
        }
        private void cboColumnName_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            OnChildChanged(System.EventArgs.Empty);
        }
        private void rsSortOrder_SelectionChanged(object sender, ConnectorErrorEventArgs e) {
            OnChildChanged(System.EventArgs.Empty);
        }
        private void btnReorder_Click(object sender, System.Windows.RoutedEventArgs e) {
            ReorderDialog<Morph.CSContracts.Transformations.SortColumn>.ShowReorderDialog(SortColumns, ResourceStrings.Lookup(1419672912), null, ResourceStrings.Lookup(1419645737), null);
        }
        public Morph.CSContracts.Transformations.SortColumnCollection SortColumns {
            get {
                return (Morph.CSContracts.Transformations.SortColumnCollection)ctlItems.ItemsSource;
            }
            set {
                ctlItems.ItemsSource = null;
                ctlItems.ItemsSource = value;
            }
        }
    }
}
