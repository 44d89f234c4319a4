namespace App.Dialogs
{
    using Morph;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.Util;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Markup;
    using TypifiedText = Morph.CSContracts.TypifiedText;

    internal sealed partial class AzureBlobFoldersEditor : CommandEditorBase, IComponentConnector {

        internal TypifiedTextBox TypifiedTextBox;
        internal FolderColumnsGrid ColumnWidthControl;

        private bool _contentLoaded;

        public AzureBlobFoldersEditor(AzureBlobStorageCommandListFolders command) : base(command) {
            this.InitializeComponent();
            TypifiedTextBox.InitializeEditor();
            TypifiedTextBox.WithBrowserAdornment(Global.GetImageSource(StringTable.Get(1113239775)), StringTable.Get(1113255222), BrowseRemoteFolderAsync);
        }

        public AzureBlobStorageCommandListFolders GetCommand()
        {
            return (AzureBlobStorageCommandListFolders)GetEditedCommand();
        }

        public override void GetPropertyChanges(PropertyChangeList changes) {
            if ( GetRemoteFolderPath().Equals(GetCommand().RemoteFolderPath) == false ) {
                changes.NotifyPropertyChange(GetCommand(), StringTable.Get(1113308767), GetCommand().RemoteFolderPath, GetRemoteFolderPath());
            }

            if ( GetCommand().Columns.SequenceEqual(GetColumns()) == false ) {
                changes.NotifyPropertyChange(GetCommand(), StringTable.Get(1113232902), GetCommand().Columns, GetColumns());
            }
        }

        public override void Apply() {
            GetCommand().RemoteFolderPath = GetRemoteFolderPath();
            GetCommand().Columns = GetColumns();
        }

        public override bool Validate() {
            if ( ColumnWidthControl.ValidateColumnWidths(StringTable.Get(1113250934)) == false ) {
                return false;
            }

            return true;
        }

        public override void InitializeFields() {
            TypifiedTextBox.WithDataset(GetInputDataset());
        }

        private TypifiedText GetRemoteFolderPath() {
            return TypifiedTextBox.TypifiedText;
        }

        private void SetRemoteFolderPath(TypifiedText structure) {
            TypifiedTextBox.WithTextSetCallback(structure, GetTextContext());
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public void InitializeComponent() {
            if ( _contentLoaded ) {
                return;
            }

            _contentLoaded = true;
            var resourceLocator = new Uri(StringTable.Get(1113306855), UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateBindingDelegate(Type delegateType, string handler) {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames", MessageId = "_contentLoaded")]
        void IComponentConnector.Connect(int connectionId, object target) {
            switch ( connectionId ) {
            case 1:
                this.TypifiedTextBox = (TypifiedTextBox)target;
                break;
            case 2:
                this.ColumnWidthControl = (FolderColumnsGrid)target;
                break;
            default:
                this._contentLoaded = true;
                break;
            }
        }
    }
}
