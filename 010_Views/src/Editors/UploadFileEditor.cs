using System;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Editors
{
    internal sealed class UploadFileEditor : AmazonCommandEditorBase, System.Windows.Markup.IComponentConnector
    {
        internal BucketPickerControl commandPanel;
        internal Morph.Controls.TypifiedFilePathControl pathInput;
        internal TypifiedTextInput remoteFolderInput;
        internal ExistsOptionBox existsOptionBox;
        private bool contentLoaded;

        public UploadFileEditor()
        {
            InitializeComponent();
            remoteFolderInput.ClearButtons();
            remoteFolderInput.AddBrowseButton(ImageLoader.Load("browse_icon"), "cell_uploaded_file_name_description", new Func<string, string>(BrowseRemoteFolder));
            remoteFolderInput.SetCaption("test_cell_name");
            existsOptionBox.FillWithEnumValues<FileExistsOption>();
        }

        public AmazonCommandUploadFile GetUploadCommand() => (AmazonCommandUploadFile)GetCommand();

        public override void InitializeFromCommand(AmazonCommandBase s, Project d, ContainerHost v)
        {
            base.InitializeFromCommand(s, d, v);
            commandPanel.Initialize((AmazonS3CommandBase)s, d, v);
        }

        public override void LoadFromCommand()
        {
            commandPanel.Reload();
            SetLocalFilePath(GetUploadCommand().LocalFilePath.Clone());
            SetRemoteFolderPath(GetUploadCommand().RemoteFolderPath.Clone());
            SetFileExistsOption(GetUploadCommand().FileExistsOption);
            UpdateBrowseState();
        }

        public override void CollectChanges(ChangeRecorder e)
        {
            commandPanel.RecordChanges(e);
            if (!GetLocalFilePath().Equals(GetUploadCommand().LocalFilePath))
                e.AddChange(GetUploadCommand(), "local_file_is_status", GetUploadCommand().LocalFilePath, GetLocalFilePath());
            if (!GetRemoteFolderPath().Equals(GetUploadCommand().RemoteFolderPath))
                e.AddChange(GetUploadCommand(), "remote_path_is_status", GetUploadCommand().RemoteFolderPath, GetRemoteFolderPath());
            if (GetFileExistsOption() != GetUploadCommand().FileExistsOption)
                e.AddChange(GetUploadCommand(), "file_exists_is_status", GetUploadCommand().FileExistsOption, GetFileExistsOption());
        }

        public override void SaveToCommand()
        {
            commandPanel.Commit();
            GetUploadCommand().LocalFilePath = GetLocalFilePath();
            GetUploadCommand().RemoteFolderPath = GetRemoteFolderPath();
            GetUploadCommand().FileExistsOption = GetFileExistsOption();
        }

        public override bool ValidateInput()
        {
            if (!commandPanel.Validate())
                return false;
            if (!pathInput.Validate("output_location_field", null))
                return false;
            if (!remoteFolderInput.Validate("upload_location_field", null))
                return false;
            return true;
        }

        public override void Dispose() => commandPanel.Dispose();

        private void dje_z4C5QD48RKYEDQLZ_ejd(object e, EventArgs s) => UpdateBrowseState();

        private void UpdateBrowseState() => remoteFolderInput.SetButtonsEnabled(commandPanel.HasValidSelection());

        private string BrowseRemoteFolder(string e) => commandPanel.BrowseFile(e, false);

        private TypifiedPath GetLocalFilePath() => pathInput.TypifiedPath;

        private void SetLocalFilePath(TypifiedPath e) => pathInput.SetTypfiedPathWithColumnNames(e, GetColumnNames());

        private TypifiedText GetRemoteFolderPath() => remoteFolderInput.TypifiedText;

        private void SetRemoteFolderPath(TypifiedText e) => remoteFolderInput.SetTypifiedTextWithColumnNames(e, GetColumnNames());

        private FileExistsOption GetFileExistsOption() => (FileExistsOption)existsOptionBox.SelectedIndex;

        private void SetFileExistsOption(FileExistsOption e) => existsOptionBox.SelectedIndex = (int)e;

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
                return;
            contentLoaded = true;
            var uriComponent = new Uri(
                "/Morph;component/projects/commands/filecontrols/uploadfilecommandfilepathcontrol.xaml",
                UriKind.Relative);
            System.Windows.Application.LoadComponent(this, uriComponent);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateEventDelegate(Type e, string s) => Delegate.CreateDelegate(e, this, s);

        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int d, object s)
        {
            switch (d)
            {
                case 1:
                    commandPanel = (BucketPickerControl)s;
                    return;
                case 2:
                    pathInput = (Morph.Controls.TypifiedFilePathControl)s;
                    return;
                case 3:
                    remoteFolderInput = (TypifiedTextInput)s;
                    return;
                case 4:
                    existsOptionBox = (ExistsOptionBox)s;
                    return;
            }

            contentLoaded = true;
        }
    }
}
