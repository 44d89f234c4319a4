/*
 * A property page for a SharePoint list-files command that edits the remote folder and the list of
 * produced columns. GetPropertyChanges compares the folder with Equals and the columns with
 * SequenceEqual, adding an old/new entry for each difference. Apply writes both values
 * unconditionally. Validate checks only the file column names.
 */
namespace AnalysisPanel
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Morph;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.Logging;
    using Morph.CSContracts.PropChange;

	/// <summary>
	/// Interaction logic for SharePointListFilesPage.xaml
	/// </summary>
	internal sealed partial class SharePointListFilesPage : SharePointCommandPropertiesBase
	{
		public SharePointListFilesPage(SharePointCommandListFiles command)
			: base(command)
		{
			InitializeComponent();

            this.RemoteFolderControl.HideTypedFileName();
            // The Azure folder image is reused as the icon for the pick button.
            this.RemoteFolderControl.SetPickFolderCommand(Global.GetImageSource("Commands.AzureBlobStorageFolder.png"), "Pick Remote Folder", this.PickRemoteFolder);
		}

		public SharePointCommandListFiles GetCommand()
		{
			return (SharePointCommandListFiles)this.OriginalCommand;
		}

		public override void GetPropertyChanges(PropertyChangeList pc)
		{
			if (!this.RemoteFolderPath.Equals(this.GetCommand().RemoteFolderPath))
			{
				pc.Add(this.GetCommand(), "RemoteFolderPath", this.GetCommand().RemoteFolderPath, this.RemoteFolderPath);
			}
			// SequenceEqual is order-sensitive, so a reorder counts as a change: for example,
			// command columns [A, B] against page columns [B, A] adds an entry.
			if (!this.ProducedColumns.SequenceEqual(this.GetCommand().Columns))
			{
				pc.Add(this.GetCommand(), "Columns", this.GetCommand().Columns, this.ProducedColumns);
			}
		}

		public override void Apply()
		{
			this.GetCommand().RemoteFolderPath = this.RemoteFolderPath;
			this.GetCommand().Columns = this.ProducedColumns;
		}

		public override bool Validate()
		{
			// filename columns
			if (!this.ColumnListControl.ValidateFileColumnNames("Columns"))
				return false;

			return true;
		}

        public override void UpdateRemoteFolderView()
        {
            this.RemoteFolderControl.SetStoragesProducerColumns(this.StoragesProducerColumns);
        }

        /// <summary>
        /// The callback handed to RemoteFolderControl; it forwards the name to PickAFolder with
        /// both flags false.
        /// </summary>
        private string PickRemoteFolder(string endsWithName)
        {
            return PickAFolder(endsWithName, false, false);
        }

        private TypifiedText RemoteFolderPath
        {
            get { return this.RemoteFolderControl.TypifiedText; }
            set { this.RemoteFolderControl.SetTypifiedText(value, this.PartProducerColumns); }
        }
    }
}
