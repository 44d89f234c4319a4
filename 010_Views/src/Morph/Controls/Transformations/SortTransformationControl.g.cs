namespace Morph.Controls.Transformations {
    internal partial class SortActionControl : Views.ActionEditorBase {
        public SortActionControl() {
            InitializeComponent();
            ctlItems.ItemContainerGenerator.StatusChanged += new System.EventHandler(ctlItems_ItemContainerGenerator_StatusChanged);
            ((System.Collections.Specialized.INotifyCollectionChanged)ctlItems.Items).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ctlItems_CollectionChanged);
        }
        public Morph.CSContracts.Actions.SortAction CastedTransformation {
            get {
                return (Morph.CSContracts.Actions.SortAction)Action;
            }
        }
        public override void ShowPropertiesOverride() {
            Morph.CSContracts.Util.WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, new System.Windows.UIElement[]{lblPrevalidation});
            SortColumns = CastedTransformation.SortColumns.Clone();
            SetAvailabilityOfControls();
        }
        public override void SetInitialFocus() {
            if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty((System.Collections.IList)SortColumns)) {
                BindItemsControl(ctlItems, 0, ResourceStrings.Lookup(1419645846));
                return;
            }
            btnAdd.Focus();
        }
        public override void GetPropertyChangesOverride(Morph.CSContracts.PropertyChangeList propertyChanges) {
            if (SortColumns == null) {
                return;
            }
            if (!System.Linq.Enumerable.SequenceEqual<Morph.CSContracts.Actions.SortColumn>(SortColumns, CastedTransformation.SortColumns, new Morph.CSContracts.Actions.SortColumnComparer())) {
                propertyChanges.agj(ResourceStrings.Lookup(1419690673), CastedTransformation.SortColumns, SortColumns);
            }
        }
        public override void Apply() {
            CastedTransformation.SortColumns = SortColumns;
        }
        public override bool Validate() {
            if (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty((System.Collections.IList)SortColumns)) {
                btnAdd.Focus();
                Views.MessageService.ShowError(ResourceStrings.Lookup(1419692138), null);
                return false;
            }
            foreach (Morph.CSContracts.Actions.SortColumn column in ctlItems.Items) {
                if (string.IsNullOrWhiteSpace(column.ColumnName)) {
                    BindItemsControl(ctlItems, column, ResourceStrings.Lookup(1419645846));
                    Views.MessageService.ShowError(ResourceStrings.Lookup(1419690823), null);
                    return false;
                }
            }
            if (!ValidationHelper.ValidateUnique(System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select<Morph.CSContracts.Actions.SortColumn, string>(SortColumns, (Morph.CSContracts.Actions.SortColumn e) => {
                return e.ColumnName;
            } )), new System.Func<string, System.Windows.Controls.Control>(GetFirstColumnNameComboBox), ResourceStrings.Lookup(1419690853), string.Empty, null)) {
                return false;
            }
            return true;
        }
        private void SetAvailabilityOfControls() {
            btnAdd.IsEnabled = Action.IsFirstInputCalculated && ctlItems.Items.Count < System.Linq.Enumerable.Count<Morph.FSContracts.Field>(CastedTransformation.FirstInput.Dataset.Fields);
            btnReorder.IsEnabled = ctlItems.Items.Count > 1;
        }
        private System.Windows.Controls.Control GetFirstColumnNameComboBox(string columnName) {
            Morph.CSContracts.Actions.SortColumn column = System.Linq.Enumerable.First<Morph.CSContracts.Actions.SortColumn>(SortColumns, (Morph.CSContracts.Actions.SortColumn e) => {
                return e.ColumnName == columnName;
            } );
            return Morph.CSContracts.Util.WpfUtil.FindItemControl<MissableComboBox>(ctlItems, column, ResourceStrings.Lookup(1419645846), false);
        }
        private void ctlItems_ItemContainerGenerator_StatusChanged(object sender, System.EventArgs e) {
            if (ctlItems.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) {
                foreach (Morph.CSContracts.Actions.SortColumn column in ctlItems.Items) {
                    Morph.CSContracts.Util.WpfUtil.FindItemControl<MissableComboBox>(ctlItems, column, ResourceStrings.Lookup(1419645846), true).Initialize(GetKnownColumns(column.ColumnName), column.ColumnName);
                }
            }
        }
        private void ctlItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove) {
                SetAvailabilityOfControls();
            }
        }
        private void btnAdd_Click(object sender, System.Windows.RoutedEventArgs e) {
            SortColumns.Add(new Morph.CSContracts.Actions.SortColumn());
            Container?.Resize();
        }
        private void btnRemove_Click(object sender, System.Windows.RoutedEventArgs e) {
            ImageButton button = (ImageButton)sender;
            SortColumns.Remove((Morph.CSContracts.Actions.SortColumn)button.Tag);
            Container?.Resize();
        }
        private void cboColumnName_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            RaisePropertyChanged(System.EventArgs.Empty);
        }
        private void rsSortOrder_SelectionChanged(object sender, ConnectorErrorEventArgs e) {
            RaisePropertyChanged(System.EventArgs.Empty);
        }
        private void btnReorder_Click(object sender, System.Windows.RoutedEventArgs e) {
            ListReorderDialog<Morph.CSContracts.Actions.SortColumn>.ShowReorderDialog(SortColumns, ResourceStrings.Lookup(1419672912), null, ResourceStrings.Lookup(1419645737), null, null, null);
        }
        public Morph.CSContracts.Actions.SortColumnCollection SortColumns {
            get {
                return (Morph.CSContracts.Actions.SortColumnCollection)ctlItems.ItemsSource;
            }
            set {
                ctlItems.ItemsSource = null;
                ctlItems.ItemsSource = value;
            }
        }
    }
}
