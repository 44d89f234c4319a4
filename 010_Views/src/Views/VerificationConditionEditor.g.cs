namespace Views {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Automation;
    
    
    /// <summary>
    /// VerificationConditionEditor
    /// </summary>
    internal sealed class VerificationConditionEditor : ActionEditorBase2, System.Windows.Markup.IComponentConnector {
        
        
        #line hidden
        
        internal System.Windows.Controls.Border ContentBorder;
        
        
        #line default
        #line hidden
        
        internal RadioButtonCheckBox IsUsedToggle;
        
        
        #line default
        #line hidden
        
        internal Morph.Controls.EnumComboBox ContainsComboBox;
        
        
        #line default
        #line hidden
        
        internal ConditionTextBox DisplayTextBlock;
        
        
        #line default
        #line hidden
        
        internal FilterSortHost ColumnNameSelector;
        
        
        #line default
        #line hidden
        
        internal Morph.Controls.ImageButton IconButton;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// VerificationConditionEditor Constructor
        /// </summary>
        public VerificationConditionEditor() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// GetConditionValues
        /// </summary>
        public Morph.CSContracts.Actions.Verify.VerificationConditionColumnValues GetConditionValues() {
            return ((Morph.CSContracts.Actions.Verify.VerificationConditionColumnValues)(this.GetCondition()));
        }
        
        /// <summary>
        /// LoadState
        /// </summary>
        protected override void LoadState() {
            base.LoadState();
            this.DisplayTextBlock.Text = ((Morph.CSContracts.Actions.Verify.VerificationCondition)(this.GetConditionValues())).DisplayText;
            this.SetIsUsed(((Morph.CSContracts.Actions.Verify.VerificationCondition)(this.GetConditionValues())).IsUsed);
            this.SetContains(this.GetConditionValues().Contains);
            if (this.Action.IsFirstInputCalculated) {
                this.ColumnNameSelector.LoadItemsFromStrings(Morph.CSContracts.MetaDataset.GetKnownColumnNames(((Morph.CSContracts.MetaDataset)(this.Action.FirstInput)), this.GetConditionValues().ColumnName), this.GetConditionValues().ColumnName, false);
            }
            else {
                this.ColumnNameSelector.LoadItemsFromStrings(((System.Collections.Generic.IEnumerable<string>)(null)), this.GetConditionValues().ColumnName, false);
            }
            this.UpdateEnabledState();
        }
        
        /// <summary>
        /// LogChanges
        /// </summary>
        public override void LogChanges(NamedItemCollection changeTracker) {
            if ((this.GetIsUsed() != ((Morph.CSContracts.Actions.Verify.VerificationCondition)(this.GetConditionValues())).IsUsed)) {
                changeTracker.AddItem(this.GetConditionValues(), "IsUsed", ((Morph.CSContracts.Actions.Verify.VerificationCondition)(this.GetConditionValues())).IsUsed, this.GetIsUsed());
            }
            if (this.GetIsUsed()) {
                if ((this.GetContains() != this.GetConditionValues().Contains)) {
                    changeTracker.AddItem(this.GetConditionValues(), ResourceStrings.ResolveString(548660201), this.GetConditionValues().Contains, this.GetContains());
                }
                if ((this.ColumnName != this.GetConditionValues().ColumnName)) {
                    changeTracker.AddItem(this.GetConditionValues(), ResourceStrings.ResolveString(548613856), this.GetConditionValues().ColumnName, this.ColumnName);
                }
                base.LogChanges(changeTracker);
            }
        }
        
        /// <summary>
        /// SaveState
        /// </summary>
        public override void SaveState() {
            ((Morph.CSContracts.Actions.Verify.VerificationCondition)(this.GetConditionValues())).IsUsed = this.GetIsUsed();
            if (this.GetIsUsed()) {
                this.GetConditionValues().Contains = this.GetContains();
                this.GetConditionValues().ColumnName = this.ColumnName;
                base.SaveState();
            }
        }
        
        private void UpdateEnabledState() {
            Morph.Wpf.Common.Utils.WpfUtil.EnableControls(this.GetIsUsed(), this.IconButton, this.ContainsComboBox, this.ColumnNameSelector);
        }
        
        private void OnIsUsedChanged(object sender, System.Windows.RoutedEventArgs e) {
            this.UpdateEnabledState();
        }
        
        private void OnRemoveClick(object sender, System.Windows.RoutedEventArgs e) {
            this.EditVerdict();
        }
        
        /// <summary>
        /// Indicates whether this condition is used
        /// </summary>
        public bool GetIsUsed() {
            return this.IsUsedToggle.IsChecked.Value;
        }
        
        /// <summary>
        /// SetIsUsed
        /// </summary>
        public void SetIsUsed(bool isChecked) {
            this.IsUsedToggle.IsChecked = isChecked;
        }
        
        /// <summary>
        /// GetContains
        /// </summary>
        public Morph.CSContracts.Actions.Verify.VerificationContains GetContains() {
            return this.ContainsComboBox.SelectedEnumValue<Morph.CSContracts.Actions.Verify.VerificationContains>();
        }
        
        /// <summary>
        /// SetContains
        /// </summary>
        public void SetContains(Morph.CSContracts.Actions.Verify.VerificationContains value) {
            this.ContainsComboBox.Initialize<Morph.CSContracts.Actions.Verify.VerificationContains>(value, null);
        }
        
        /// <summary>
        /// ColumnName
        /// </summary>
        public string ColumnName {
            get {
                return this.ColumnNameSelector.SelectedValue;
            }
        }
        
        /// <summary>
        /// IsBorderVisible
        /// </summary>
        public bool IsBorderVisible() {
            return ActionEditorBase2.HasBottomBorder(this.ContentBorder);
        }
        
        /// <summary>
        /// SetBorderVisible
        /// </summary>
        public void SetBorderVisible(bool value) {
            ActionEditorBase2.SetBottomBorder(this.ContentBorder, value);
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Actions/ComparePairsConditionRow.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Morph.WpfControls\Actions\ComparePairsConditionRow.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal System.Delegate CreateComponentDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ContentBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 2:
            this.IsUsedToggle = ((RadioButtonCheckBox)(target));
            return;
            case 3:
            this.ContainsComboBox = ((Morph.Controls.EnumComboBox)(target));
            return;
            case 4:
            this.DisplayTextBlock = ((ConditionTextBox)(target));
            return;
            case 5:
            this.ColumnNameSelector = ((FilterSortHost)(target));
            return;
            case 6:
            this.IconButton = ((Morph.Controls.ImageButton)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
