/*
 * A property page for an Azure Blob upload command. ShowProperties loads the command's local file
 * path, remote folder and file-exists option into the controls, cloning both paths first.
 * GetPropertyChanges adds an old/new entry for each value that differs from the command, so an
 * unedited page adds nothing. Apply writes all three values back without comparing them. Validate
 * checks only the local file path.
 */
namespace AnalysisPanel
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Shapes;
    using Morph;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.PropChange;

	/// <summary>
	/// Interaction logic for AzureBlobUploadPage.xaml
	/// </summary>
	internal sealed partial class AzureBlobUploadPage : FileCommandPropertiesBase
	{
		public AzureBlobUploadPage(AzureBlobStorageCommandUploadFile command)
			: base(command)
		{
			InitializeComponent();

            // The remote control is used for folders only. Its pick button calls PickRemoteFolder,
            // which is not defined in this class.
            this.RemoteFolderControl.HideTypedFileName();
            this.RemoteFolderControl.SetPickFolderCommand(Global.GetImageSource("Commands.AzureBlobStorageFolder.png"), "Pick Remote Folder", this.PickRemoteFolder);

            // The combo box items come from the enum. ExistingFileExistsOption casts SelectedIndex
            // directly to and from the enum, so item index 0 must correspond to enum value 0, and
            // so on.
            this.FileExistsComboBox.InitialiseFromEnum<FileExistsOption>();
		}

		public AzureBlobStorageCommandUploadFile GetCommand()
		{
			// The cast throws InvalidCastException if OriginalCommand is any other command type.
			return (AzureBlobStorageCommandUploadFile)this.OriginalCommand;
		}

		public override void ShowProperties()
		{
			this.LocalFilePath = this.GetCommand().LocalFilePath.Clone();
			this.RemoteFolderPath = this.GetCommand().RemoteFolderPath.Clone();
			this.ExistingFileExistsOption = this.GetCommand().FileExistsOption;

			// The remote folder control is refreshed with the storage producer columns after the
			// values are loaded.
			this.UpdateRemoteFolderView();
		}

		public override void GetPropertyChanges(PropertyChangeList pc)
		{
			if (!this.LocalFilePath.Equals(this.GetCommand().LocalFilePath))
			{
				pc.Add(this.GetCommand(), "LocalFilePath", this.GetCommand().LocalFilePath, this.LocalFilePath);
			}
			if (!this.RemoteFolderPath.Equals(this.GetCommand().RemoteFolderPath))
			{
				pc.Add(this.GetCommand(), "RemoteFolderPath", this.GetCommand().RemoteFolderPath, this.RemoteFolderPath);
			}
			if (this.ExistingFileExistsOption != this.GetCommand().FileExistsOption)
			{
				pc.Add(this.GetCommand(), "FileExistsOption", this.GetCommand().FileExistsOption, this.ExistingFileExistsOption);
			}
		}

		public override void Apply()
		{
			// All three properties are assigned even when unchanged.
			this.GetCommand().LocalFilePath = this.LocalFilePath;
			this.GetCommand().RemoteFolderPath = this.RemoteFolderPath;
			this.GetCommand().FileExistsOption = this.ExistingFileExistsOption;
		}

		public override bool Validate()
		{
			// Only the local path is validated. The remote folder and the file-exists option are
			// accepted as they are.
			if (!this.LocalFilePathControl.Validate("Local File Path", null))
				return false;

			return true;
		}

        public override void UpdateRemoteFolderView()
        {
            this.RemoteFolderControl.SetStoragesProducerColumns(this.StoragesProducerColumns);
        }

        private TypifiedPath LocalFilePath
        {
            get { return this.LocalFilePathControl.TypifiedPath; }
            // Both path setters pass PartProducerColumns along with the value.
            // UpdateRemoteFolderView gives the folder control StoragesProducerColumns instead.
            set { this.LocalFilePathControl.SetTypfiedPathWithColumnNames(value, this.PartProducerColumns); }
        }

        private TypifiedText RemoteFolderPath
        {
            get { return this.RemoteFolderControl.TypifiedText; }
            set { this.RemoteFolderControl.SetTypifiedText(value, this.PartProducerColumns); }
        }

        private FileExistsOption ExistingFileExistsOption
        {
            get { return (FileExistsOption)this.FileExistsComboBox.SelectedIndex; }
            set { this.FileExistsComboBox.SelectedIndex = (int)value; }
        }
    }
}
