/*
 * Edits an S3 file-download command. The shared S3 connection settings go through S3Panel, while
 * the remote file path, local folder and file-exists choice are copied into three controls.
 * LoadCommand binds S3Panel before LoadControls fills the controls. RecordChanges turns any
 * differences into change notices, and SaveControls writes the controls back, each handling
 * S3Panel first. The file-exists combo index is cast straight to and from FileExistsAction, so its
 * items must keep the enum's numeric order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.CSContracts;

namespace Views
{
    internal sealed partial class AmazonDownloadFileEditor : CommandEditorBase2
    {
        public AmazonCommandDownloadFile GetCommand()
        {
            return (AmazonCommandDownloadFile)GetCommandBase();
        }

        public AmazonDownloadFileEditor()
        {
            InitializeComponent();

            this.RemoteFilePathBox.SelectParameterLabel();

            // The path chooser resolves a picked path through S3Panel.Evaluate, so browsing goes
            // through the connection set in that panel.
            this.RemoteFilePathBox.SetAdornment(AppServices.GetImage("RemoteFilePath"), "pathChooser",
                                       path => this.S3Panel.Evaluate(path, true));

            // Filling the combo from the enum is what lets LoadControls and SaveControls cast
            // SelectedIndex directly.
            this.FileExistsActionBox.LoadEnumItems<FileExistsAction>();
        }

        public override void LoadCommand(AmazonCommandBase command, Project project, CommandExecutionContext context)
        {
            base.LoadCommand(command, project, context);
            // The panel is bound after the base load, with the same command, project and context.
            this.S3Panel.Bind((AmazonS3CommandBase)command, project, context);
        }

        public override void LoadControls()
        {
            this.S3Panel.Reconnect();
            this.RemoteFilePathBox.TypifiedText = GetCommand().RemoteFilePath.Clone();
            this.LocalFolderPicker.TypifiedPath = GetCommand().LocalFolderPath.Clone();
            this.FileExistsActionBox.SelectedIndex = (int)GetCommand().FileExistsAction;
            // Brings the path box's state in line with the freshly reconnected panel.
            updateGui();
        }

        public override void RecordChanges(PropertyChangeList changeNotices)
        {
            this.S3Panel.ReportChanges(changeNotices);

            // Only fields that differ are recorded, each with old and new value. For example,
            // combo index 2 against a stored value of 0 adds "CmdFileExists" from 0 to
            // (FileExistsAction)2.
            if (!this.RemoteFilePathBox.TypifiedText.Equals(GetCommand().RemoteFilePath))
            {
                changeNotices.Add(GetCommand(), "CmdFilePath", GetCommand().RemoteFilePath, this.RemoteFilePathBox.TypifiedText);
            }

            if (!this.LocalFolderPicker.TypifiedPath.Equals(GetCommand().LocalFolderPath))
            {
                changeNotices.Add(GetCommand(), "CmdFolderPath", GetCommand().LocalFolderPath, this.LocalFolderPicker.TypifiedPath);
            }

            if (this.FileExistsActionBox.SelectedIndex != (int)GetCommand().FileExistsAction)
            {
                changeNotices.Add(GetCommand(), "CmdFileExists", GetCommand().FileExistsAction, (FileExistsAction)this.FileExistsActionBox.SelectedIndex);
            }
        }

        public override void SaveControls()
        {
            this.S3Panel.ApplyChanges();
            GetCommand().RemoteFilePath = this.RemoteFilePathBox.TypifiedText;
            GetCommand().LocalFolderPath = this.LocalFolderPicker.TypifiedPath;
            GetCommand().FileExistsAction = (FileExistsAction)this.FileExistsActionBox.SelectedIndex;
        }

        public override bool ValidateInput()
        {
                // The checks run in order and stop at the first failure, so only one control
                // reports a problem per attempt.
                if (!this.S3Panel.IsValid())
                {
                    return false;
                }

                if (!this.RemoteFilePathBox.Validate("FilePathIsRequired", null))
                {
                    return false;
                }

                if (!this.LocalFolderPicker.
                          Validate("DestFolderPath", null))
                {
                    return false;
                }

                return true;

        }

        public override void Dispose()
        {
            this.S3Panel.Dispose();
        }

        private void Editor_Initialized(object sender, EventArgs eventArgs)
        {
            updateGui();
        }

        /// <summary>
        /// Runs after initialization and on each load: the remote path box's state follows whether
        /// S3Panel reports itself complete.
        /// </summary>
        private void updateGui()
        {
            this.RemoteFilePathBox.SetTextBoxState(this.S3Panel.IsComplete());
        }
    }
}
