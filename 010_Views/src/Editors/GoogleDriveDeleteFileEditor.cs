/*
 * Edits a command that deletes a file on Google Drive, with one remote path field and one
 * file-not-found option. ReadFromCommand copies the command's values into the controls.
 * ReportDifferences compares the controls with the command and records each changed field.
 * WriteToCommand stores the control values back. Validate requires a non-empty path before the
 * editor's values are accepted.
 */
namespace Editors {
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.Util;

    /// <summary>
    /// Interaction logic for GoogleDriveDeleteFileEditor.xaml
    /// </summary>
    internal sealed partial class GoogleDriveDeleteFileEditor : CommandEditorBase {
        public GoogleDriveDeleteFileEditor(GoogleDriveCommandDeleteFile command) : base(command) {
            this.InitializeComponent();
            pathEditor.Initialize();
            // The extra button on the path editor resolves parameters in the typed text through
            // ResolveText.
            pathEditor.AddActionButton(AppIcons.GetIcon(StringTable.Get(1647308473)), StringTable.Get(1647304838), ResolveText);

            // The combo box items follow the enum, so a selected index is cast straight to and
            // from FileNotFoundOption.
            fileNotFoundBox.FillWithEnum<FileNotFoundOption>();
        }

        public GoogleDriveCommandDeleteFile GetCommand() {
            return (GoogleDriveCommandDeleteFile)this.GetCommandObject();
        }

        public override void ReadFromCommand() {
            // A clone is passed, so later comparisons in ReportDifferences are against the
            // command's own value, not the editor's working instance.
            SetRemoteFilePath(this.GetCommand().RemoteFilePath.Clone());
            SetFileNotFoundOption(this.GetCommand().FileNotFoundOption);

            // Parameters are pushed after the path is set, so the path editor knows the current
            // parameter list.
            this.RefreshOptions();
        }

        public override void ReportDifferences(ChangeRecorder recorder) {
            if (!GetRemoteFilePath().Equals(this.GetCommand().RemoteFilePath)) {
                // Each changed field is recorded separately with its old and new value.
                recorder.RecordChange(this.GetCommand(), StringTable.Get(1647252999), this.GetCommand().RemoteFilePath, GetRemoteFilePath());
            }

            if (GetFileNotFoundOption() != this.GetCommand().FileNotFoundOption) {
                recorder.RecordChange(this.GetCommand(), StringTable.Get(1647253034), this.GetCommand().FileNotFoundOption, GetFileNotFoundOption());
            }
        }

        public override void WriteToCommand() {
            this.GetCommand().RemoteFilePath = GetRemoteFilePath();
            this.GetCommand().FileNotFoundOption = GetFileNotFoundOption();
        }

        public override bool Validate() {
            // An empty path fails validation and stops the save.
            if (!pathEditor.ValidateNotEmpty(StringTable.Get(1647253041), null)) {
                return false;
            }

            return true;
        }

        public override void RefreshOptions() {
            pathEditor.SetParameters(this.GetParameters());
        }

        private string ResolveText(string text) {
            return ResolveParameters(text, true, true);
        }

        private TypifiedText GetRemoteFilePath() {
            return pathEditor.TypifiedText;
        }

        private void SetRemoteFilePath(TypifiedText path) {
            pathEditor.SetTypifiedText(path, GetParameterContext());
        }

        private FileNotFoundOption GetFileNotFoundOption() {
            // This cast relies on the combo box order matching the enum's underlying values,
            // starting at 0.
            return (FileNotFoundOption)fileNotFoundBox.SelectedIndex;
        }

        private void SetFileNotFoundOption(FileNotFoundOption option) {
            fileNotFoundBox.SelectedIndex = (int)option;
        }
    }
}
