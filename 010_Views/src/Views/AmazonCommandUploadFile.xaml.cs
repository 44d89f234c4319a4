/*
 * Edits an upload command for a remote storage service, with a shared upload-options panel
 * providing the connection details. The host calls Initialize to bind the command, then LoadValues
 * to copy the command's local file path, remote folder path and file-exists action into the
 * controls. ReportChanges records each value that differs from the command, and SaveValues writes
 * the control values back. The remote folder box is enabled only while the options report
 * themselves complete; this is rechecked on load and whenever the connection changes.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using System;

namespace Views
{
    internal sealed partial class AmazonCommandUploadFile
    {
        public AmazonCommandUploadFile()
        {
            this.InitializeComponent();
            this.RemoteFolderBox.SelectParameterLabel();
            // The adornment resolves the typed remote folder text through the upload options, so
            // the result depends on whichever connection is currently bound.
            this.RemoteFolderBox.SetAdornment(AppServices.GetImage("AmazonCommandUploadFile: from this text path"), "the remote folder path", this.EvaluateRemotePath);
            // GetFileExistsAction and SetFileExistsAction cast SelectedIndex directly to and from
            // FileExistsAction, so the list's item order must match the enum's numeric values.
            this.ExistsActionBox.LoadEnumItems<FileExistsAction>();
        }

        public Morph.CSContracts.Commands.AmazonCommandUploadFile GetUploadCommand()
        {
            // The cast assumes Initialize received this upload command type; any other command
            // type makes every accessor here throw InvalidCastException.
            return (Morph.CSContracts.Commands.AmazonCommandUploadFile)this.GetAmazonCommand();
        }

        public override void Initialize(AmazonCommandBase command, Project project, ColumnMappingHost mapperClockUtil)
        {
            base.Initialize(command, project, mapperClockUtil);
            // The options panel is bound to the same command object, viewed as its S3 base type,
            // so Initialize must run before LoadValues, SaveValues or IsValid.
            this.UploadOptions.Bind((AmazonS3CommandBase)command, project, mapperClockUtil);
        }

        public override void LoadValues()
        {
            // Reconnect runs first because UpdateRemoteFolderState below reads IsComplete from the
            // options.
            this.UploadOptions.Reconnect();

            // The boxes receive clones; ReportChanges and SaveValues later compare or assign
            // against the command's own values.
            this.SetLocalFilePath(this.GetUploadCommand().LocalFilePath.Clone());
            this.SetRemoteFolderPath(this.GetUploadCommand().RemoteFolderPath.Clone());
            this.SetFileExistsAction(this.GetUploadCommand().FileExistsAction);
            this.UpdateRemoteFolderState();
        }

        public override void ReportChanges(ChangeRecorder auditedMessageGigy)
        {
            // Must be called before SaveValues; once saved, the command matches the controls and
            // no differences would be recorded.
            this.UploadOptions.ReportChanges(auditedMessageGigy);
            if (!this.GetLocalFilePath().Equals(this.GetUploadCommand().LocalFilePath)) {
                auditedMessageGigy.AddPropertyWithDifferingValuesFormat(this.GetUploadCommand(), "LocalFilePath", this.GetUploadCommand().LocalFilePath, this.GetLocalFilePath());
            }
            if (!this.GetRemoteFolderPath().Equals(this.GetUploadCommand().RemoteFolderPath)) {
                auditedMessageGigy.AddPropertyWithDifferingValuesFormat(this.GetUploadCommand(), "RemoteFolderPath", this.GetUploadCommand().RemoteFolderPath, this.GetRemoteFolderPath());
            }
            if (this.GetFileExistsAction() != this.GetUploadCommand().FileExistsAction) {
                auditedMessageGigy.AddPropertyWithDifferingValuesFormat(this.GetUploadCommand(), "FileExistsAction", this.GetUploadCommand().FileExistsAction, this.GetFileExistsAction());
            }
        }

        public override void SaveValues()
        {
            this.UploadOptions.ApplyChanges();
            this.GetUploadCommand().LocalFilePath = this.GetLocalFilePath();
            this.GetUploadCommand().RemoteFolderPath = this.GetRemoteFolderPath();
            this.GetUploadCommand().FileExistsAction = this.GetFileExistsAction();
        }

        public override bool IsValid()
        {
            // Checks run in order and stop at the first failure: options, then local path, then
            // remote folder.
            if (!this.UploadOptions.IsValid()) {
                return false;
            }
            if (!this.LocalPathBox.Validate("LocalFath", null)) {
                return false;
            }
            if (!this.RemoteFolderBox.Validate("the remote folder path", null)) {
                return false;
            }
            return true;
        }

        public override void Dispose()
        {
            this.UploadOptions.Dispose();
        }

        private void OnConnectionChanged(object sender, EventArgs e)
        {
            this.UpdateRemoteFolderState();
        }

        private void UpdateRemoteFolderState()
        {
            this.RemoteFolderBox.SetTextBoxState(this.UploadOptions.IsComplete());
        }

        private string EvaluateRemotePath(string text)
        {
            return this.UploadOptions.Evaluate(text, false);
        }

        private TypifiedPath GetLocalFilePath()
        {
            return this.LocalPathBox.TypifiedPath;
        }

        private void SetLocalFilePath(TypifiedPath localFilePath)
        {
            this.LocalPathBox.TypifiedPath = localFilePath;
        }

        private TypifiedText GetRemoteFolderPath()
        {
            return this.RemoteFolderBox.TypifiedText;
        }

        private void SetRemoteFolderPath(TypifiedText remoteFolderPath)
        {
            this.RemoteFolderBox.TypifiedText = remoteFolderPath;
        }

        private FileExistsAction GetFileExistsAction()
        {
            // For example, an index of 2 yields the enum member whose value is 2; an unselected
            // list (-1) yields an undefined enum value.
            return (FileExistsAction)this.ExistsActionBox.SelectedIndex;
        }

        private void SetFileExistsAction(FileExistsAction fileExistsAction)
        {
            this.ExistsActionBox.SelectedIndex = (int)fileExistsAction;
        }
    }
}
