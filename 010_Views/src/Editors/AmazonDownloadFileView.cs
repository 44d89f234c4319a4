/*
 * Edits an Amazon S3 download-file command, splitting the work between this view and an embedded
 * s3CommandEditor that handles the shared S3 settings. InitializeFromCommand hands the command to
 * both, then LoadFromCommand fills the controls from the command. ReportChanges passes each
 * difference to cxn as old and new values, and SaveToCommand writes the controls back into the
 * command. Each of these steps handles the s3CommandEditor part before the fields of this view.
 */
namespace Editors
{
    using System;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;

    internal sealed partial class AmazonDownloadFileView : AmazonCommandEditorBase
    {
        public AmazonDownloadFileView()
        {
            this.InitializeComponent();

            this.remoteFilePathBox.yqy();

            // Registers SelectRemoteFile as the callback of the remote path box, together with an
            // icon and a text taken from the string table.
            this.remoteFilePathBox.yqh(
                AppIcons.heu(StringTable.bgw(1647308473)), StringTable.bgw(1647304838), this.SelectRemoteFile);
            this.remoteFilePathBox.yqm(StringTable.bgw(1647252987));

            this.fileExistsOptionBox.ppg<FileExistsOption>();
        }

        public AmazonCommandDownloadFile GetCommand()
        {
            return (AmazonCommandDownloadFile)this.deo();
        }

        public override void InitializeFromCommand(AmazonCommandBase amazonCommandBase, Project project, ActionEditorControl parentEditor)
        {
            base.InitializeFromCommand(amazonCommandBase, project, parentEditor);
            // The same command object goes to the embedded editor, cast to AmazonS3CommandBase; a
            // command of any other type makes this cast throw InvalidCastException.
            this.s3CommandEditor.Initialize((AmazonS3CommandBase)amazonCommandBase, project, parentEditor);
        }

        public override void LoadFromCommand()
        {
            this.s3CommandEditor.Reload();

            // The box receives a Clone of the stored path rather than the command's own instance;
            // ReportChanges later compares the box value with the stored one through Equals.
            this.SetRemoteFilePath(this.GetCommand().RemoteFilePath.Clone());
            this.SetLocalFolderPath(this.GetCommand().LocalFolderPath.Clone());
            this.SetFileExistsOption(this.GetCommand().FileExistsOption);
            // Runs after the S3 part has been reloaded, so HasValidSelection reflects the freshly
            // loaded settings.
            this.UpdateColumnButton();
        }

        /// <summary>
        /// Must run before SaveToCommand: once the values are saved, each comparison finds them
        /// equal and nothing is reported. Only fields that differ are passed to cxn, with the
        /// command, a string-table name, the old value and the new value.
        /// </summary>
        public override void ReportChanges(ButtonState do_)
        {
            this.s3CommandEditor.RecordChanges(do_);

            if (!this.GetRemoteFilePath().Equals(this.GetCommand().RemoteFilePath))
            {
                do_.cxn(this.GetCommand(), StringTable.bgw(1647252999), this.GetCommand().RemoteFilePath, this.GetRemoteFilePath());
            }

            if (!this.GetLocalFolderPath().Equals(this.GetCommand().LocalFolderPath))
            {
                do_.cxn(this.GetCommand(), StringTable.bgw(1647253147), this.GetCommand().LocalFolderPath, this.GetLocalFolderPath());
            }

            if (this.GetFileExistsOption() != this.GetCommand().FileExistsOption)
            {
                do_.cxn(this.GetCommand(), StringTable.bgw(1647307525), this.GetCommand().FileExistsOption, this.GetFileExistsOption());
            }
        }

        /// <summary>
        /// Assigns all three fields unconditionally, whether they changed or not.
        /// </summary>
        public override void SaveToCommand()
        {
            this.s3CommandEditor.Commit();

            this.GetCommand().RemoteFilePath = this.GetRemoteFilePath();
            this.GetCommand().LocalFolderPath = this.GetLocalFolderPath();
            this.GetCommand().FileExistsOption = this.GetFileExistsOption();
        }

        /// <summary>
        /// Stops at the first failing check, in this order: S3 settings, remote path, local folder.
        /// If the S3 settings fail, neither path control is validated.
        /// </summary>
        public override bool IsValid()
        {
            if (!this.s3CommandEditor.Validate())
            {
                return false;
            }

            if (!this.remoteFilePathBox.ypj(StringTable.bgw(1647253041), null))
            {
                return false;
            }

            if (!this.localFolderPathControl.Validate(StringTable.bgw(1647253165), null))
            {
                return false;
            }

            return true;
        }

        public override void Dispose()
        {
            this.s3CommandEditor.Dispose();
        }

        /// <summary>
        /// Recomputes the value passed to yqj whenever the remote path text changes.
        /// </summary>
        private void typifiedTextEditor_RemoteFilePath_TypifiedTextChanged(object sender, EventArgs e)
        {
            this.UpdateColumnButton();
        }

        private void UpdateColumnButton()
        {
            this.remoteFilePathBox.yqj(this.s3CommandEditor.HasValidSelection());
        }

        /// <summary>
        /// Passes the current box text and true to the embedded editor's BrowseFile and returns
        /// whatever it yields.
        /// </summary>
        private string SelectRemoteFile(string s)
        {
            return this.s3CommandEditor.BrowseFile(s, true);
        }

        private TypifiedText GetRemoteFilePath()
        {
            return this.remoteFilePathBox.TypifiedText;
        }

        private void SetRemoteFilePath(TypifiedText value)
        {
            this.remoteFilePathBox.yqt(value, this.deu());
        }

        private TypifiedPath GetLocalFolderPath()
        {
            return this.localFolderPathControl.TypifiedPath;
        }

        private void SetLocalFolderPath(TypifiedPath value)
        {
            this.localFolderPathControl.SetTypfiedPathWithColumnNames(value, this.deu());
        }

        private FileExistsOption GetFileExistsOption()
        {
            // Casts the combo index straight to the enum, so item i in the box must match the
            // FileExistsOption value i, in the order ppg filled it.
            return (FileExistsOption)this.fileExistsOptionBox.SelectedIndex;
        }

        private void SetFileExistsOption(FileExistsOption value)
        {
            this.fileExistsOptionBox.SelectedIndex = (int)value;
        }
    }
}
