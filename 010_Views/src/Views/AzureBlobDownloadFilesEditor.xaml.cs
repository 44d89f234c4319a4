using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Editor for the command that downloads blob files into a local folder.
    /// </summary>
    internal sealed partial class AzureBlobDownloadFilesEditor : BlobCommandEditorBase
    {
        /// <summary>
        /// Standard constructor.
        /// </summary>
        public AzureBlobDownloadFilesEditor(AzureBlobStorageCommandDownloadFiles command) : base(command)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Return the edited download command.
        /// </summary>
        public AzureBlobStorageCommandDownloadFiles GetDownloadCommand()
        {
            return (AzureBlobStorageCommandDownloadFiles)GetCommand();
        }

        /// <inheritdoc />
        public override void ShowProperties()
        {
            // The prevalidation label is shown only while the first input has not been calculated.
            WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, prevalidationLabel);

            fileListColumnSelector.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(Action.FirstInput, GetDownloadCommand().FileListColumnName),
                                                        GetDownloadCommand().FileListColumnName,
                                                        false);

            // A clone is shown, so edits in the control do not touch the command's path until
            // Apply runs.
            SetLocalFolderPath(GetDownloadCommand().LocalFolderPath.Clone());

            OnFileBrowserChanged();
        }

        /// <inheritdoc />
        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            // A change is recorded only when the value differs, so an unchanged editor adds no
            // entries.
            if (GetSelectedColumnName() != GetDownloadCommand().FileListColumnName)
            {
                changes.AddItem(GetDownloadCommand(), ResourceStrings.ResolveString(548541275), GetDownloadCommand().FileListColumnName, GetSelectedColumnName());
            }

            // Paths are compared with Equals, not by reference. The control holds a clone, so a
            // reference check would always see a change.
            if (!GetLocalFolderPath().Equals(GetDownloadCommand().LocalFolderPath))
            {
                changes.AddItem(GetDownloadCommand(), ResourceStrings.ResolveString(548544456), GetDownloadCommand().LocalFolderPath, GetLocalFolderPath());
            }
        }

        /// <inheritdoc />
        public override void Apply()
        {
            // Apply writes the same two values that GetPropertyChanges compares, so the two must
            // stay in step.
            GetDownloadCommand().FileListColumnName = GetSelectedColumnName();
            GetDownloadCommand().LocalFolderPath    = GetLocalFolderPath();
        }

        /// <summary>
        /// Return the selected file list column.
        /// </summary>
        private string GetSelectedColumnName()
        {
            return fileListColumnSelector.SelectedValue;
        }

        /// <summary>
        /// Return the local folder path entered by the user.
        /// </summary>
        private TypifiedPath GetLocalFolderPath()
        {
            return localFolderPathControl.TypifiedPath;
        }

        /// <summary>
        /// Show the given local folder path, with the column names of the first input.
        /// </summary>
        private void SetLocalFolderPath(TypifiedPath path)
        {
            localFolderPathControl.SetTypifiedPathWithColumnNames(path, GetFirstInput());
        }
    }
}
