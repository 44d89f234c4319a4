namespace Views
{
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.Util;
    using Morph.DataDrivers.Salesforce;
    using Morph.Wpf.Common.Utils;
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// The properties form for SalesforceCommandUpdate.
    /// </summary>
    internal sealed class SalesforceUpdateEditor : SalesforceCommandControl, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="command">The command being edited.</param>
        public SalesforceUpdateEditor(Morph.CSContracts.Commands.SalesforceCommandBase command)
            : base(command)
        {
            InitializeComponent();
            updateModeGroup.SetEnumOptionsExcept<Morph.CSContracts.SalesforceUpdateMode>(null);
            resultHandlingGroup.SetEnumOptionsExcept<Morph.CSContracts.SalesforceResultHandlingOption>(null);
        }
        
        /// <summary>
        /// Gets the Command being edited.
        /// </summary>
        /// <returns></returns>
        public new SalesforceCommandUpdate GetCommand()
        {
            return ((SalesforceCommandUpdate)(base.GetCommand()));
        }
        
        public override void ShowProperties()
        {
            this.recordIdsColumnBox.LoadItemsFromStrings(Morph.CSContracts.MetaDataset.GetKnownColumnNames(((Morph.CSContracts.MetaDataset)(((ActionBase)this.Action).FirstInput)), this.GetCommand().RecordIdsColumnName), this.GetCommand().RecordIdsColumnName, false);
            this.SetUpdateMode(this.GetCommand().Mode);
            this.SetResultHandlingOption(this.GetCommand().ResultHandlingOption);
            this.SetColumnMappingMode(this.GetCommand().ColumnMappingMode);
            this.columnMappingView.Load(this.GetCommand().ColumnMappings, this.GetFirstInput());
            UpdateMappingVisibility();
        }
        
        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            if ((this.GetRecordIdsColumnName() != this.GetCommand().RecordIdsColumnName))
            {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548559316), this.GetCommand().RecordIdsColumnName, this.GetRecordIdsColumnName());
            }
            if ((this.GetUpdateMode() != this.GetCommand().Mode))
            {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548611425), this.GetCommand().Mode, this.GetUpdateMode());
            }
            if ((this.GetResultHandlingOption() != this.GetCommand().ResultHandlingOption))
            {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548609151), this.GetCommand().ResultHandlingOption, this.GetResultHandlingOption());
            }
            if ((this.GetColumnMappingMode() != this.GetCommand().ColumnMappingMode))
            {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548611832), this.GetCommand().ColumnMappingMode, this.GetColumnMappingMode());
            }
            if (((this.GetColumnMappingMode()
                        == (ExportDbColumnMappingMode)1)
                        && (Enumerable.SequenceEqual(this.columnMappingView.BuildColumnMappings(), this.GetCommand().ColumnMappings, new Morph.CSContracts.Actions.NamePairComparer()) == false)))
            {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548611808), this.GetCommand().ColumnMappings, this.columnMappingView.BuildColumnMappings());
            }
        }
        
        public override void Apply()
        {
            this.GetCommand().RecordIdsColumnName = this.GetRecordIdsColumnName();
            this.GetCommand().ColumnMappingMode = this.GetColumnMappingMode();
            if ((this.GetColumnMappingMode()
                        == (ExportDbColumnMappingMode)1))
            {
                this.GetCommand().ColumnMappings = this.columnMappingView.BuildColumnMappings();
            }
            this.GetCommand().Mode = this.GetUpdateMode();
            this.GetCommand().ResultHandlingOption = this.GetResultHandlingOption();
        }
        
        public override void OnTypifiedTextChanged(TypifiedText objectName)
        {
            this.columnMappingView.SetObjectName(objectName);
        }
        
        public override void OnExplorerSelected(SalesforceObjectExplorer explorer)
        {
            this.columnMappingView.ApplyObjectExplorer(explorer);
        }
        
        private void UpdateMappingVisibility()
        {
            WpfUtil.SetVisibility((this.GetColumnMappingMode()
                            == (ExportDbColumnMappingMode)1), this.columnMappingView);
            this.GetActionContainer().Resize();
        }
        
        private void dje_zDMKUHRYSL8XPLPNFP9YDA_ejd(object sender, StringEventArgs e)
        {
            this.UpdateMappingVisibility();
        }
        
        private string GetRecordIdsColumnName()
        {
            return this.recordIdsColumnBox.SelectedValue;
        }
        
        private ExportDbColumnMappingMode GetColumnMappingMode()
        {
            return ((ExportDbColumnMappingMode)(this.mappingModeGroup.SelectedIndex));
        }
        
        private void SetColumnMappingMode(Morph.CSContracts.ExportDbColumnMappingMode mode)
        {
            this.mappingModeGroup.SelectedIndex = ((int)(mode));
        }
        
        private SalesforceUpdateMode GetUpdateMode()
        {
            return ((SalesforceUpdateMode)(this.updateModeGroup.SelectedIndex));
        }
        
        private void SetUpdateMode(Morph.CSContracts.SalesforceUpdateMode mode)
        {
            this.updateModeGroup.SelectedIndex = ((int)(mode));
        }
        
        private SalesforceResultHandlingOption GetResultHandlingOption()
        {
            return ((SalesforceResultHandlingOption)(this.resultHandlingGroup.SelectedIndex));
        }
        
        private void SetResultHandlingOption(Morph.CSContracts.SalesforceResultHandlingOption option)
        {
            this.resultHandlingGroup.SelectedIndex = ((int)(option));
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.ResolveString(548559286), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal System.Delegate CreateComponentDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        internal FilterSortHost recordIdsColumnBox;
        
        internal System.Windows.Controls.TabControl tabControl;
        
        internal System.Windows.Controls.TabItem mappingTab;
        
        internal RadioButtonGroup mappingModeGroup;
        
        internal ColumnMappingView columnMappingView;
        
        internal System.Windows.Controls.TabItem optionsTab;
        
        internal RadioButtonGroup updateModeGroup;
        
        internal RadioButtonGroup resultHandlingGroup;
        
        private bool contentLoaded;
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.recordIdsColumnBox = ((FilterSortHost)(target));
                    return;
                case 2:
                    this.tabControl = ((System.Windows.Controls.TabControl)(target));
                    return;
                case 3:
                    this.mappingTab = ((System.Windows.Controls.TabItem)(target));
                    return;
                case 4:
                    this.mappingModeGroup = ((RadioButtonGroup)(target));
                    return;
                case 5:
                    this.columnMappingView = ((ColumnMappingView)(target));
                    return;
                case 6:
                    this.optionsTab = ((System.Windows.Controls.TabItem)(target));
                    return;
                case 7:
                    this.updateModeGroup = ((RadioButtonGroup)(target));
                    return;
                case 8:
                    this.resultHandlingGroup = ((RadioButtonGroup)(target));
                    return;
                default:
                    this.contentLoaded = true;
                    return;
            }
        }
    }
}
