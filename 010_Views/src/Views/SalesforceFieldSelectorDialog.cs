#pragma warning disable CS1591

#pragma warning disable 1591

namespace Views {
    
    
    /// <summary>
    /// SalesforceFieldSelectorDialog
    /// </summary>
    internal sealed class SalesforceFieldSelectorDialog : DialogWindowBase, System.Windows.Markup.IComponentConnector {
        
        private string objectName = string.Empty;
        
        private Morph.DataDrivers.Salesforce.SalesforceObjectExplorer salesforceObjectExplorer;
        
        private System.Action<QualifiedObject, System.Collections.Generic.List<string>> addAction;
        
        private System.Func<QualifiedObject, System.Collections.Generic.List<string>, bool> lockedForFieldSelectionFunction;
        
        private QualifiedObject selectedFieldInfo;
        
        
        #line 54 "..\..\..\SalesforceFieldSelector.xaml"
        internal System.Windows.Controls.ColumnDefinition ObjectListColumn;
        
        #line default
        #line hidden
        
        
        #line 57 "..\..\..\SalesforceFieldSelector.xaml"
        internal System.Windows.Controls.ColumnDefinition SplitterColumn;
        
        #line default
        #line hidden
        
        
        #line 60 "..\..\..\SalesforceFieldSelector.xaml"
        internal System.Windows.Controls.ColumnDefinition FieldListColumn;
        
        #line default
        #line hidden
        
        
        #line 80 "..\..\..\SalesforceFieldSelector.xaml"
        internal SalesforceObjectTree FieldExplorerControl;
        
        #line default
        #line hidden
        
        
        #line 89 "..\..\..\SalesforceFieldSelector.xaml"
        internal System.Windows.Controls.TextBlock NoObjectText;
        
        #line default
        #line hidden
        
        
        #line 94 "..\..\..\SalesforceFieldSelector.xaml"
        internal Morph.Controls.NameSelector.NameSelector FieldSelector;
        
        #line default
        #line hidden
        
        
        #line 99 "..\..\..\SalesforceFieldSelector.xaml"
        internal System.Windows.Controls.Button SelectButton;
        
        #line default
        #line hidden
        
        
        #line 103 "..\..\..\SalesforceFieldSelector.xaml"
        internal System.Windows.Controls.Button CancelButton;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// SalesforceFieldSelectorDialog Constructor
        /// </summary>
        public SalesforceFieldSelectorDialog() {
            this.InitializeComponent();
            this.LoadWindowConfiguration();
        }
        
        /// <summary>
        /// The name of the object whose fields are being selected from.
        /// </summary>
        public string ObjectName {
            get {
                return this.objectName;
            }
            private set {
                this.objectName = value;
            }
        }
        
        /// <summary>
        /// Field selection source object
        /// </summary>
        public Morph.DataDrivers.Salesforce.SalesforceObjectExplorer GetObjectExplorer() {
            return salesforceObjectExplorer;
        }
        
        private void SetSalesforceObjectExplorer(Morph.DataDrivers.Salesforce.SalesforceObjectExplorer value) {
            salesforceObjectExplorer = value;
        }
        
        /// <summary>
        /// The action to take on selection of one or more fields.
        /// </summary>
        public System.Action<QualifiedObject, System.Collections.Generic.List<string>> GetSelectedAction() {
            return addAction;
        }
        
        private void SetAddAction(System.Action<QualifiedObject, System.Collections.Generic.List<string>> value) {
            addAction = value;
        }
        
        /// <summary>
        /// The closure that decides whether the selected fields may be added.
        /// </summary>
        public System.Func<QualifiedObject, System.Collections.Generic.List<string>, bool> GetSelectionFilter() {
            return lockedForFieldSelectionFunction;
        }
        
        private void SetLockedForFieldSelectionFunction(System.Func<QualifiedObject, System.Collections.Generic.List<string>, bool> value) {
            lockedForFieldSelectionFunction = value;
        }
        
        protected override void OnInitialized(System.EventArgs e) {
            base.OnInitialized(e);
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
        }
        
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            FieldExplorerControl.CancelLoads();
            SaveWindowConfiguration();
            base.OnClosing(e);
        }
        
        private void dje_z6PHPTE8FC3ETRDA_ejd(object sender, System.Windows.RoutedEventArgs e) {
            InitializeFieldExplorer();
        }
        
        private void dje_zR97PDN77HGNUNYQ_ejd(object sender, System.Windows.SizeChangedEventArgs e) {
            double maxObjectListWidth = e.NewSize.Width - SplitterColumn.ActualWidth - FieldListColumn.MinWidth - FieldExplorerControl.Margin.Left - FieldSelector.Margin.Right;
            ObjectListColumn.MaxWidth = maxObjectListWidth;
            if (e.NewSize.Width < ObjectListColumn.ActualWidth + SplitterColumn.ActualWidth + FieldListColumn.MinWidth) {
                ObjectListColumn.Width = new System.Windows.GridLength(maxObjectListWidth);
            }
        }
        
        private void dje_zNBB6KEJ78Y7XVTFB4LNM2_ejd(object sender, Morph.CSContracts.ObjectEventArgs<System.Tuple<QualifiedObject, System.Collections.Generic.List<string>>> e) {
            FieldsNameSelector_SelectedItemChanged(e.Object.Item1, e.Object.Item2);
        }
        
        private void dje_z4KJY753ZX6GE25WFDPWJR_ejd(object sender, System.EventArgs e) {
            FieldsNameSelector_SelectionChanged();
        }
        
        private void SelectButtonOnClick(object sender, System.Windows.RoutedEventArgs e) {
            if (this.GetSelectionFilter()?.Invoke(this.selectedFieldInfo, this.FieldSelector.SelectedItems) != true) {
                return;
            }
            if (this.IsFieldSelected()) {
                GetSelectedAction()?.Invoke(selectedFieldInfo, FieldSelector.SelectedItems);
            }
            FieldSelector.UnselectAll();
        }

        private bool IsFieldSelected() {
            return selectedFieldInfo != null && !Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(FieldSelector.SelectedItems);
        }
        
        private void FieldsNameSelector_SelectionChanged() {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(
                selectedFieldInfo != null,
                FieldSelector);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(
                selectedFieldInfo == null,
                NoObjectText);
            var IsLockedForFieldSelection = GetSelectionFilter()?.Invoke(this.selectedFieldInfo, FieldSelector.SelectedItems) != true;
            Morph.Wpf.Common.Utils.WpfUtil.EnableControls(
                IsFieldSelected() && !IsLockedForFieldSelection,
                SelectButton);
            if (IsLockedForFieldSelection) {
                SelectButton.Content = ResourceStrings.ResolveString(548635552);
            } else {
                SelectButton.Content = IsFieldSelected()
                    ? ResourceStrings.ResolveString(548635496) + Morph.CSContracts.Util.ContractsUtil.QuantityString(FieldSelector.SelectedItems.Count, ResourceStrings.ResolveString(548635421))
                    : ResourceStrings.ResolveString(548635513);
            }
        }
        
        private void FieldsNameSelector_SelectedItemChanged(
            QualifiedObject selectedFieldInfo,
            System.Collections.Generic.List<string> selectedItems
        ) {
            this.selectedFieldInfo = selectedFieldInfo;
            if (this.selectedFieldInfo != null) {
                this.FieldSelector.Initialize(selectedItems, new string[0], true);
            } else {
                this.FieldSelector.Clear();
            }
            FieldsNameSelector_SelectionChanged();
        }

        private void InitializeFieldExplorer() {
            FieldExplorerControl.Initialize(ObjectName, GetObjectExplorer());
            FieldsNameSelector_SelectionChanged();
        }

        /// <summary>
        /// Retrieves data to persist for this dialog
        /// </summary>
        public string GetColumnWidthText() {
            return Morph.Wpf.Common.Utils.ConfigurationUtil.GridLengthToString(ObjectListColumn.Width);
        }
        
        /// <summary>
        /// Restores persisted data for this dialog
        /// </summary>
        public void SetColumnWidthText(string fieldNameColumnWidth) {
            Morph.Wpf.Common.Utils.ConfigurationUtil.SetGridLengthFromString(
                fieldNameColumnWidth,
                (fieldNameWidth) => ObjectListColumn.Width = fieldNameWidth);
        }

        private void LoadWindowConfiguration() {
            SecondaryWindowSettings dialogConfiguration = Morph.Global.Configuration.SalesforceFieldSelectorDialogConfiguration;
            Morph.Wpf.Common.Utils.ConfigurationUtil.ReadWindowLocationAndSize(
                this,
                dialogConfiguration.GetLayout());
            SetColumnWidthText(
                dialogConfiguration.GetAttributeValue());
        }
        
        private void SaveWindowConfiguration() {
            SecondaryWindowSettings dialogConfiguration = Morph.Global.Configuration.SalesforceFieldSelectorDialogConfiguration;
            Morph.Wpf.Common.Utils.ConfigurationUtil.SaveWindowLocationAndSize(
                this,
                dialogConfiguration.GetLayout());
            dialogConfiguration.SetAttributeValue(GetColumnWidthText());
        }

        /// <summary>
        /// Shows the dialog for selecting one or more Salesforce fields of an object.
        /// </summary>
        public static void ShowFieldSelector(
            string objectName,
            Morph.DataDrivers.Salesforce.SalesforceObjectExplorer salesforceObjectExplorer,
            System.Action<QualifiedObject, System.Collections.Generic.List<string>> addAction,
            System.Func<QualifiedObject, System.Collections.Generic.List<string>, bool> lockedForFieldSelectionFunction,
            System.Windows.Window owner
        ) {
            SalesforceFieldSelectorDialog dialog = new() {
                ObjectName = objectName
            };
            dialog.SetSalesforceObjectExplorer(
                salesforceObjectExplorer);
            dialog.SetAddAction(
                addAction);
            dialog.SetLockedForFieldSelectionFunction(
                lockedForFieldSelectionFunction);
            dialog.Owner = owner;
            dialog.ShowDialog();
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph;component/salesforcefieldselector.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\SalesforceFieldSelector.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ObjectListColumn = ((System.Windows.Controls.ColumnDefinition)(target));
            break;
            case 2:
            this.SplitterColumn = ((System.Windows.Controls.ColumnDefinition)(target));
            break;
            case 3:
            this.FieldListColumn = ((System.Windows.Controls.ColumnDefinition)(target));
            break;
            case 4:
            this.FieldExplorerControl = ((SalesforceObjectTree)(target));
            break;
            case 5:
            this.NoObjectText = ((System.Windows.Controls.TextBlock)(target));
            break;
            case 6:
            this.FieldSelector = ((Morph.Controls.NameSelector.NameSelector)(target));
            break;
            case 7:
            this.SelectButton = ((System.Windows.Controls.Button)(target));
            
            #line 99 "..\..\..\SalesforceFieldSelector.xaml"
            this.SelectButton.Click += new System.Windows.RoutedEventHandler(this.SelectButtonOnClick);
            
            #line default
            #line hidden
            break;
            case 8:
            this.CancelButton = ((System.Windows.Controls.Button)(target));
            break;
            default:
            this._contentLoaded = true;
            break;
            }
        }
    }
}

#pragma warning restore CS1591
