/*
 * Edits a Google Drive delete-file command: a remote file path and a not-found choice are copied
 * into controls, compared with the command into change notices, and written back on save.
 * Validation requires a path. RefreshSelection runs at the end of each load and ties the path
 * box's state to whether a connector is selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.CSContracts;

namespace Views
{
    internal sealed partial class GoogleDriveDeleteFileEditor : ActionEditorBase
    {
        public GoogleDriveCommandDeleteFile GetCommand()
        {
            return (GoogleDriveCommandDeleteFile)GetCommandBase();
        }

        public GoogleDriveDeleteFileEditor(GoogleDriveCommandDeleteFile command) :
            base(command)
        {
            InitializeComponent();

            this.RemotePathBox.SelectParameterLabel();

            // The path chooser passes the picked path through getAdjustedLocationPath with both
            // flags set.
            this.RemotePathBox.SetAdornment(AppServices.GetImage("RemoteFilePath"), "pathChooser", path => getAdjustedLocationPath(path, true, true));
            this.NotFoundActionBox.LoadEnumItems<FileNotFoundAction>();
        }

        public override void LoadControls()
        {
            this.RemotePathBox.TypifiedText = GetCommand().RemoteFilePath.Clone();
            // The index is cast to and from FileNotFoundAction, which matches the items the
            // constructor loads from that enum.
            this.NotFoundActionBox.SelectedIndex = (int)GetCommand().FileNotFoundAction;
            RefreshSelection();
        }

        public override void RecordChanges(PropertyChangeList changeNotices)
        {
            if (!this.RemotePathBox.TypifiedText.Equals(GetCommand().RemoteFilePath))
            {
                changeNotices.Add(GetCommand(), "CmdFilePath", GetCommand().RemoteFilePath, this.RemotePathBox.TypifiedText);
            }

            if (this.NotFoundActionBox.SelectedIndex != (int)GetCommand().FileNotFoundAction)
            {
                changeNotices.Add(GetCommand(), "CmdFileNotExists", GetCommand().FileNotFoundAction, (FileNotFoundAction)this.NotFoundActionBox.SelectedIndex);
            }
        }

        public override void SaveControls()
        {
            GetCommand().RemoteFilePath = this.RemotePathBox.TypifiedText;
            GetCommand().FileNotFoundAction = (FileNotFoundAction)this.NotFoundActionBox.SelectedIndex;
        }

        public override bool ValidateInput()
        {
                if (!this.RemotePathBox.Validate("FilePathIsRequired", null))
                {
                    return false;
                }

                return true;

        }

        /// <summary>
        /// Passes the connector selection state to the path box, so a freshly loaded path reflects
        /// the current connector.
        /// </summary>
        public override void RefreshSelection()
        {
            this.RemotePathBox.SetTextBoxState(IsConnectorSelected());
        }
    }
}
