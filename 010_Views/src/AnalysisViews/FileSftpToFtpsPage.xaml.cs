/*
 * Binds the three settings of an upload command to three input controls: the local file path, the
 * server folder path and the file-exists option. LoadPage copies the command's values into the
 * controls. RecordChanges records each control value that differs from the command, and
 * WriteToCommand assigns all three values back. LoadConnection runs separately from loading the
 * page and decides whether server-folder browsing works: it keeps a ServerConnection only when the
 * execution context has one, and the browse callback resolves paths through that connection.
 */
using System;

using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace AnalysisViews
{
    internal sealed partial class UploadFileView : EditorPanelBase
    {
        /// <summary>
        /// Set by LoadConnection; it stays null when the context has no server connection, and
        /// ResolveServerPath then returns an empty string.
        /// </summary>
        private ServerConnection _connection;

        public UploadFileView()
        {
            InitializeComponent();

            this.ServerFolderBox.Initialize();
            // ResolveServerPath becomes the browse callback, so browsing yields a real path only
            // after LoadConnection has stored a connection.
            this.ServerFolderBox.ConfigureBrowse(AppHost.GetString("BrowseServerFolder"), "ServerFolder", this.ResolveServerPath);
            // The get and set helpers cast between the enum and SelectedIndex, so the items filled
            // here must keep the enum's value order: index 0 is the member with value 0, index 1
            // the member with value 1.
            this.ExistsOptionBox.FillWithEnumItems<FileExistsOption>();
        }

        public MorphServerCommandUploadFile GetUploadCommand()
        {
            return (MorphServerCommandUploadFile)this.GetCommand();
        }

        /// <summary>
        /// Loads and displays the data associated with this control.
        /// </summary>
        public override void LoadPage(bool isNewCommand)
        {
            // The controls are given clones, so RecordChanges can later compare the edited values
            // against the command's own values with Equals.
            this.SetTypifiedFilePathWithColumnNames(this.GetUploadCommand().LocalFilePath.Clone());
            this.SetOutputFile(this.GetUploadCommand().ServerFolderPath.Clone());
            this.SetFileExistsOption(this.GetUploadCommand().FileExistsOption);
        }

        public override void RecordChanges(ChangeRecorder recorder)
        {
            // Only values that differ from the command produce an entry, each with its old and new
            // value; the command itself is not modified here.
            if (!this.GetTypifiedFilePathWithColumnNames().Equals(this.GetUploadCommand().LocalFilePath))
            {
                recorder.Record(this.GetUploadCommand(), nameof(MorphServerCommandUploadFile.LocalFilePath), this.GetUploadCommand().LocalFilePath, this.GetTypifiedFilePathWithColumnNames());
            }
            if (!this.GetOutputFile().Equals(this.GetUploadCommand().ServerFolderPath))
            {
                recorder.Record(this.GetUploadCommand(), nameof(MorphServerCommandUploadFile.ServerFolderPath), this.GetUploadCommand().ServerFolderPath, this.GetOutputFile());
            }
            if (this.GetFileExistsOption() != this.GetUploadCommand().FileExistsOption)
            {
                recorder.Record(this.GetUploadCommand(), nameof(MorphServerCommandUploadFile.FileExistsOption), this.GetUploadCommand().FileExistsOption, this.GetFileExistsOption());
            }
        }

        /// <summary>
        /// Persist the contents of this page.
        /// </summary>
        public override void WriteToCommand()
        {
            // All three values are assigned, whether or not they changed.
            this.GetUploadCommand().LocalFilePath = this.GetTypifiedFilePathWithColumnNames();
            this.GetUploadCommand().ServerFolderPath = this.GetOutputFile();
            this.GetUploadCommand().FileExistsOption = this.GetFileExistsOption();
        }

        /// <summary>
        /// Determines whether the user's actions have left the data in a state where this command can be successfully saved.
        /// </summary>
        /// <returns>True if the command can be saved. False otherwise.</returns>
        public override bool ValidateInput()
        {
            // Only the local file box is checked; the server folder and the exists option are
            // accepted as they stand.
            if (!this.LocalFilePathBox.Validate("Local file", null))
            {
                return false;
            }

            return true;
        }

        public override bool UsesServerConnection
        {
            get
            {
                return true;
            }
        }

        public override void LoadConnection(ExecutionContext context)
        {
            // Browsing is enabled only while a connection exists, which keeps the browse button in
            // step with the null check in ResolveServerPath.
            if (context.HasServerConnection())
            {
                _connection = new ServerConnection(context.GetServerAddress(), context.GetSpaceName(), context.GetSpacePassword(), false, null);
                this.ServerFolderBox.SetBrowseEnabled(true);
                return;
            }

            _connection = null;
            this.ServerFolderBox.SetBrowseEnabled(false);
        }

        private string ResolveServerPath(string path)
        {
            if (_connection != null)
            {
                return PathResolver.Resolve(_connection, path, null, null, null, false, false, false, string.Empty, null);
            }

            return string.Empty;
        }

        private TypifiedPath GetTypifiedFilePathWithColumnNames()
        {
            return this.LocalFilePathBox.TypifiedPath;
        }

        private void SetTypifiedFilePathWithColumnNames(TypifiedPath path)
        {
            this.LocalFilePathBox.SetTypfiedPathWithColumnNames(path, this.GetParameters());
        }

        private TypifiedText GetOutputFile()
        {
            return this.ServerFolderBox.TypifiedText;
        }

        private void SetOutputFile(TypifiedText text)
        {
            this.ServerFolderBox.SetTypifiedText(text, this.GetParameters());
        }

        private FileExistsOption GetFileExistsOption()
        {
            return (FileExistsOption)this.ExistsOptionBox.SelectedIndex;
        }

        private void SetFileExistsOption(FileExistsOption option)
        {
            this.ExistsOptionBox.SelectedIndex = (int)option;
        }
    }
}
