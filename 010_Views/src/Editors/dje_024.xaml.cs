/*
 * Edits a Google Drive upload command: a local file path, a remote folder path and what to do when
 * the file already exists. LoadFromCommand copies the command's values into the controls,
 * RecordChanges logs an undo entry for each value that now differs, and ApplyToCommand writes the
 * control values back. The three private properties are the only link between the controls and
 * these methods, and the two path setters also pass along the command's column usage.
 */
using System;
using System.Windows;

using GoogleDriveCommandUploadFile = Morph.CSContracts.Commands.GoogleDriveCommandUploadFile;
using FileExistsOption = Morph.CSContracts.FileExistsOption;
using TypifiedPath = Morph.CSContracts.TypifiedPath;
using TypifiedText = Morph.CSContracts.TypifiedText;
using Global = Morph.Global;

namespace Editors
{
    internal sealed partial class GoogleDriveUploadWindow : CommandEditorBase
    {
        public GoogleDriveUploadWindow(GoogleDriveCommandUploadFile command)
            : base(command)
        {
            InitializeComponent();

            remotePathInput.InitializeInput();
            remotePathInput.AddTypeInButton(Global.GetImageSource("FolderPath"), "Type in Folder Path",
                    FormatTypedValue);
            
            // The selector is filled from FileExistsOption so that the FileExists property can map
            // SelectedIndex straight to the enum's numeric value.
            existsOptionSelector.AddEnumItemsToComboBox<FileExistsOption>();
        }

        #region Implementation of CommandEditorBase

        public GoogleDriveCommandUploadFile GetCommand()
        {
            return (GoogleDriveCommandUploadFile)GetEditedCommand();
        }

        public override void LoadFromCommand()
        {
            // The controls get clones of the command's paths, while RecordChanges compares against
            // the command's own objects.
            LocalFilePath = GetCommand().LocalFilePath.Clone();
            RemoteDrivePath = GetCommand().RemoteFolderPath.Clone();
            FileExists = GetCommand().FileExistsOption;

            ApplyColumnNames();
        }
        /// <summary>
        /// Each control value is compared with the command's current value and recorded as old then
        /// new. This has to run before ApplyToCommand, because once those values are copied in, the
        /// comparisons find no difference.
        /// </summary>
        public override void RecordChanges(ChangeTracker undoRedoEditor)
        {
            if (!LocalFilePath.Equals(GetCommand().LocalFilePath))
            {
                undoRedoEditor.AddEditEntry(GetCommand(),
                                            "Edit Local File Path",
                                            GetCommand().LocalFilePath,
                                            LocalFilePath);
            }
            if (!RemoteDrivePath.Equals(GetCommand().RemoteFolderPath))
            {
                undoRedoEditor.AddEditEntry(GetCommand(),
                                            "Edit Remote Folder Path",
                                            GetCommand().RemoteFolderPath,
                                            RemoteDrivePath);
            }
            if (FileExists != GetCommand().FileExistsOption)
            {
                undoRedoEditor.AddEditEntry(GetCommand(),
                                            "Edit File Exists Option",
                                            GetCommand().FileExistsOption,
                                            FileExists);
            }
        }
        public override void ApplyToCommand()
        {
            GetCommand().LocalFilePath = LocalFilePath;
            GetCommand().RemoteFolderPath = RemoteDrivePath;
            GetCommand().FileExistsOption = FileExists;
        }
        public override Boolean ValidateInput()
        {
            // Only the local file path is checked; the remote folder path and the exists option
            // are accepted as they are.
            if (!mLocalFilePathControl.Validate("Local File Path", null))
            {
                return false;
            }
            return true;
        }
        public override void ApplyColumnNames()
        {
            remotePathInput.SetColumnNames(GetColumnNames());
        }

        #endregion
        #region Properties

        private TypifiedPath LocalFilePath
        {
            get
            {
                return mLocalFilePathControl.TypifiedPath;
            }
            set
            {
                mLocalFilePathControl.SetTypfiedPathWithColumnNames(value, GetColumnUsage());
            }
        }
        private TypifiedText RemoteDrivePath
        {
            get
            {
                return remotePathInput.TypifiedText;
            }
            set
            {
                remotePathInput.SetTypifiedTextWithColumnNames(value, GetColumnUsage());
            }
        }
        private FileExistsOption FileExists
        {
            get
            {
                // The cast relies on the combo box items following the enum's order, starting at
                // index 0.
                return (FileExistsOption)existsOptionSelector.SelectedIndex;
            }
            set
            {
                existsOptionSelector.SelectedIndex = (int)value;
            }
        }

        #endregion
    }
}
