namespace Editors {    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.Util;
    using Morph.Controls;
    
    
    internal sealed class DropboxDownloadFilesEditor : CommandViewBase, System.Windows.Markup.IComponentConnector {
        
        internal ItemDialogStyle FirstInputHint;
        
        internal ColumnComboBox ColumnSelector;
        
        internal Morph.Controls.TypifiedFolderPathControl FolderPathPicker;
        
        private bool contentLoaded;
        
        public DropboxDownloadFilesEditor(DropboxCommandDownloadFiles d) : 
                base(d)
        {
            this.InitializeComponent();
        }
        
        public DropboxCommandDownloadFiles GetCommand()
        {
            return ((DropboxCommandDownloadFiles)(this.jux()));
        }
        
        public override void RefreshView()
        {
            WpfUtil.SetVisibility(!this.Action.IsFirstInputCalculated, this.FirstInputHint);
            this.ColumnSelector.aeyd(MetaDataset.GetKnownColumnNames(this.Action.FirstInput, this.GetCommand().FileListColumnName), this.GetCommand().FileListColumnName, false);
            this.SetLocalFolderPath(this.GetCommand().LocalFolderPath.Clone());
            this.__nfe10b0f3a0caeb61cec6c33b();
        }
        
        public override void CollectChanges(ChangeTracker d)
        {
            if (this.GetFileListColumnName() != this.GetCommand().FileListColumnName) {
                d.jxg(this.GetCommand(), LocalizedStrings.mal(977463846), this.GetCommand().FileListColumnName, this.GetFileListColumnName());
            }
            if (!this.GetLocalFolderPath().Equals(this.GetCommand().LocalFolderPath)) {
                d.jxg(this.GetCommand(), LocalizedStrings.mal(977465056), this.GetCommand().LocalFolderPath, this.GetLocalFolderPath());
            }
        }
        
        public override void ApplyChanges()
        {
            this.GetCommand().FileListColumnName = this.GetFileListColumnName();
            this.GetCommand().LocalFolderPath = this.GetLocalFolderPath();
        }
        
        public override bool ValidateInputs()
        {
            if (!this.ColumnSelector.ValidateRequired(LocalizedStrings.mal(977463837), null)) {
                return false;
            }
            if (!this.FolderPathPicker.Validate(LocalizedStrings.mal(977465050), null)) {
                return false;
            }
            return true;
        }
        
        private string GetFileListColumnName()
        {
            return this.ColumnSelector.SelectedValue;
        }
        
        private TypifiedPath GetLocalFolderPath()
        {
            return this.FolderPathPicker.TypifiedPath;
        }
        
        private void SetLocalFolderPath(TypifiedPath d)
        {
            this.FolderPathPicker.SetTypfiedPathWithColumnNames(d, this.juy());
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [DebuggerNonUserCodeAttribute()]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(LocalizedStrings.mal(977461002), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
        
        [DebuggerNonUserCodeAttribute()]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateHandlerDelegate(Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [DebuggerNonUserCodeAttribute()]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.FirstInputHint = ((ItemDialogStyle)(target));
                return;
            case 2:
                this.ColumnSelector = ((ColumnComboBox)(target));
                return;
            case 3:
                this.FolderPathPicker = ((Morph.Controls.TypifiedFolderPathControl)(target));
                return;
            }
            this.contentLoaded = true;
        }
    }
}
