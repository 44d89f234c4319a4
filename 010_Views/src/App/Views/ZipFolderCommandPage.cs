namespace App.Views
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using Morph.Controls;
    using System.Windows.Threading;

    internal sealed class ZipFolderCommandPage : CommandEditorBase, IComponentConnector
    {
        private bool contentLoaded;

        internal TypifiedFolderPathControl FolderPathBox;

        internal DragCheckBox IncludeFolderItselfBox;

        internal TypifiedFilePathControl ArchivePathBox;

        public ZipFolderCommandPage(Morph.CSContracts.Commands.FileCommandZipFolder e)
            : base(e)
        {
            this.InitializeComponent();
        }

        public Morph.CSContracts.Commands.FileCommandZipFolder GetCommand()
        {
            return (Morph.CSContracts.Commands.FileCommandZipFolder)this.GetEditedCommand();
        }

        public override void PopulateFromCommand()
        {
            this.SetFolderPath(this.GetCommand().FolderPath.Clone());
            this.SetIncludeFolderItself(this.GetCommand().IncludeFolderItself);
            this.SetArchivePath(this.GetCommand().ArchivePath.Clone());
        }

        public override void RecordChanges(ChangeRecorder e)
        {
            if (!this.GetFolderPath().Equals(this.GetCommand().FolderPath))
            {
                e.RecordPropertyChange(this.GetCommand(), "cs057", this.GetCommand().FolderPath, this.GetFolderPath());
            }
            if (this.GetIncludeFolderItself() != this.GetCommand().IncludeFolderItself)
            {
                e.RecordPropertyChange(this.GetCommand(), "cs040", this.GetCommand().IncludeFolderItself, this.GetIncludeFolderItself());
            }
            if (!this.GetArchivePath().Equals(this.GetCommand().ArchivePath))
            {
                e.RecordPropertyChange(this.GetCommand(), "cs046", this.GetCommand().ArchivePath, this.GetArchivePath());
            }
        }

        public override void ApplyToCommand()
        {
            this.GetCommand().FolderPath = this.GetFolderPath();
            this.GetCommand().IncludeFolderItself = this.GetIncludeFolderItself();
            this.GetCommand().ArchivePath = this.GetArchivePath();
        }

        public override bool ValidateInput()
        {
            if (!this.FolderPathBox.Validate("cs084", null))
            {
                return false;
            }
            if (!this.ArchivePathBox.Validate("cs046", null))
            {
                return false;
            }
            return true;
        }

        public override bool ValidateArchiveRelativePath()
        {
            return this.ArchivePathBox.ValidateRelativePath();
        }

        private Morph.CSContracts.TypifiedPath GetFolderPath()
        {
            return this.FolderPathBox.TypifiedPath;
        }

        private void SetFolderPath(Morph.CSContracts.TypifiedPath e)
        {
            this.FolderPathBox.SetTypfiedPathWithColumnNames(e, this.GetColumnNames());
        }

        private bool GetIncludeFolderItself()
        {
            return this.IncludeFolderItselfBox.IsChecked.Value;
        }

        private void SetIncludeFolderItself(bool e)
        {
            this.IncludeFolderItselfBox.IsChecked = e;
        }

        private Morph.CSContracts.TypifiedPath GetArchivePath()
        {
            return this.ArchivePathBox.TypifiedPath;
        }

        private void SetArchivePath(Morph.CSContracts.TypifiedPath e)
        {
            this.ArchivePathBox.SetTypfiedPathWithColumnNames(e, this.GetColumnNames());
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri("/Morph.Server;component/windows/filecommands/filecommandzipfoldereditorform.x" +
                    "aml", UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateHandlerDelegate(Type e, string s)
        {
            return Delegate.CreateDelegate(e, this, s);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int e, object s)
        {
            switch (e)
            {
                case 1:
                    this.FolderPathBox = (TypifiedFolderPathControl)s;
                    return;
                case 2:
                    this.IncludeFolderItselfBox = (DragCheckBox)s;
                    return;
                case 3:
                    this.ArchivePathBox = (TypifiedFilePathControl)s;
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
