using Morph.CSContracts;
using Morph.CSContracts.Commands;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Views
{
    /// <summary>
    /// Interaction logic for ScpDownloadDialog.xaml
    /// </summary>
    internal sealed partial class ScpDownloadDialog : TransferPageBase, System.Windows.Markup.IComponentConnector
    {

        public ScpDownloadDialog()
        {
            this.InitializeComponent();
            this.remotePathBox.SelectParameterLabel();
            this.existsActionBox.LoadEnumItems<Morph.CSContracts.FileExistsAction>();
        }
        public Morph.CSContracts.Commands.FileTransferCommandScpDownload GetCommand()
        {
            return (Morph.CSContracts.Commands.FileTransferCommandScpDownload)this.GetEditedCommand();
        }
        public override void ReadFromCommand()
        {
            this.SetRemotePath(this.GetCommand().RemoteFilePath.Clone());
            this.SetLocalFolder(this.GetCommand().LocalFolderPath.Clone());
            this.SetExistsAction(this.GetCommand().FileExistsAction);
        }
        public override void RecordChanges(ChangeRecorder recorder)
        {
            if (!this.GetRemotePath().Equals(this.GetCommand().RemoteFilePath))
            {
                recorder.RecordChange(this.GetCommand(), "Remote File Path", this.GetCommand().RemoteFilePath, this.GetRemotePath());
            }
            if (!this.GetLocalFolder().Equals(this.GetCommand().LocalFolderPath))
            {
                recorder.RecordChange(this.GetCommand(), "Local Folder Path", this.GetCommand().LocalFolderPath, this.GetLocalFolder());
            }
            if (this.GetExistsAction() != this.GetCommand().FileExistsAction)
            {
                recorder.RecordChange(this.GetCommand(), "Existing File Handling", this.GetCommand().FileExistsAction, this.GetExistsAction());
            }
        }
        public override void WriteToCommand()
        {
            this.GetCommand().RemoteFilePath = this.GetRemotePath();
            this.GetCommand().LocalFolderPath = this.GetLocalFolder();
            this.GetCommand().FileExistsAction = this.GetExistsAction();
        }
        public override bool ValidateInput()
        {
            if (!this.remotePathBox.Validate("Remote File Path cannot be empty", null))
            {
                return false;
            }
            if (!this.localFolderBox.Validate("Local Folder Path is missing", null))
            {
                return false;
            }
            return true;
        }
        private Morph.CSContracts.TypifiedText GetRemotePath()
        {
            return this.remotePathBox.TypifiedText;
        }
        private void SetRemotePath(Morph.CSContracts.TypifiedText path)
        {
            this.remotePathBox.TypifiedText = path;
        }
        private Morph.CSContracts.TypifiedPath GetLocalFolder()
        {
            return this.localFolderBox.TypifiedPath;
        }
        private void SetLocalFolder(Morph.CSContracts.TypifiedPath path)
        {
            this.localFolderBox.TypifiedPath = path;
        }
        private Morph.CSContracts.FileExistsAction GetExistsAction()
        {
            return (Morph.CSContracts.FileExistsAction)this.existsActionBox.SelectedIndex;
        }
        private void SetExistsAction(Morph.CSContracts.FileExistsAction action)
        {
            this.existsActionBox.SelectedIndex = (int)action;
        }
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph.Client;component/transfer-files-l-editor.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate BindHandler(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.remotePathBox = ((TypifiedParameterEditor)(target));
                    return;
                case 2:
                    this.localFolderBox = ((Morph.Controls.TypifiedFolderPathControl)(target));
                    return;
                case 3:
                    this.existsActionBox = ((RadioButtonListControl)(target));
                    return;
            }
            this.contentLoaded = true;
        }

        internal TypifiedParameterEditor remotePathBox;
        internal Morph.Controls.TypifiedFolderPathControl localFolderBox;
        internal RadioButtonListControl existsActionBox;
        private bool contentLoaded;
    }
}
