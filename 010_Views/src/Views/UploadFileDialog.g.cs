using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Views
{
    internal sealed class UploadFileDialog : PageBase, IComponentConnector
    {
        internal Morph.Controls.TypifiedFilePathControl LocalFile;

        internal TypifiedTextEditor ServerFolder;

        internal RadioGroup FileExistsAction;

        private bool contentLoaded;

        public UploadFileDialog()
        {
            InitializeComponent();
            this.ServerFolder.ShowTextAndParameter();
        }

        public MorphServerCommandUploadFile GetOperation()
        {
            return (MorphServerCommandUploadFile)this.evs();
        }

        public override void LoadFromOperation(bool populate)
        {
            this.SetLocalFilePath((GetOperation().LocalFilePath.Clone()));
            this.SetServerFolderPath((GetOperation().ServerFolderPath.Clone()));
            this.SetFileExistsAction((GetOperation().FileExistsAction));
        }

        public override void CollectChanges(ChangeList loaderResults)
        {
            if (!this.GetLocalFilePath().Equals(this.GetOperation().LocalFilePath))
            {
                loaderResults.atr(this.GetOperation(), StringTable.fsk(-891090617), this.GetOperation().LocalFilePath, this.GetLocalFilePath());
            }
            if (!this.GetServerFolderPath().Equals(this.GetOperation().ServerFolderPath))
            {
                loaderResults.atr(this.GetOperation(), StringTable.fsk(-891090605), this.GetOperation().ServerFolderPath, this.GetServerFolderPath());
            }
            if (this.GetFileExistsAction() != this.GetOperation().FileExistsAction)
            {
                loaderResults.atr(this.GetOperation(), StringTable.fsk(-891086257), this.GetOperation().FileExistsAction, this.GetFileExistsAction());
            }
        }

        public override void __n77f68c5ce8fceee6c8d49b56()
        {
            GetOperation().LocalFilePath = GetLocalFilePath();
            GetOperation().ServerFolderPath = GetServerFolderPath();
            GetOperation().FileExistsAction = GetFileExistsAction();
        }

        public override bool ValidateFields()
        {
            if (!this.LocalFile.Validate(StringTable.fsk(-891090630)))
            {
                return false;
            }
            return true;
        }

        private TypifiedPath GetLocalFilePath()
        {
            return this.LocalFile.TypifiedPath;
        }

        private void SetLocalFilePath(TypifiedPath path)
        {
            this.LocalFile.TypifiedPath = path;
        }

        private TypifiedText GetServerFolderPath()
        {
            return this.ServerFolder.TypifiedText;
        }

        private void SetServerFolderPath(TypifiedText creds)
        {
            this.ServerFolder.TypifiedText = creds;
        }

        private ServerFileExistsAction GetFileExistsAction()
        {
            return (ServerFileExistsAction)this.FileExistsAction.SelectedIndex;
        }

        private void SetFileExistsAction(ServerFileExistsAction option)
        {
            this.FileExistsAction.SelectedIndex = (int)option;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(StringTable.fsk(-891090677), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateXamlDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.LocalFile = (Morph.Controls.TypifiedFilePathControl)target;
                    return;
                case 2:
                    this.ServerFolder = (TypifiedTextEditor)target;
                    return;
                case 3:
                    this.FileExistsAction = (RadioGroup)target;
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
