/*
 * Edits an SFTP list-files command. ShowProperties loads its remote folder path and column set
 * into the editor, GetPropertyChanges reports whichever of the two differs, and Apply writes both
 * back. The remote path box switches input mode by whether an SSH connector is set.
 */
namespace Views
{
    using System.Linq;
    using System.Windows;

    using Morph;
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.DataConnectors;

    internal sealed partial class SftpListFilesEditor : FileTransferPanelBase
    {
        public SftpListFilesEditor()
        {
            this.InitializeComponent();

            this.RemotePath.HideListOption();

            // The browse callback hands back the task from BrowseTargetAsync unchanged.
            this.RemotePath.ShowAsyncInputPicker(Global.GetImageSource("Images/Source.jpg"),
                                                 "Browse For Directory",
                                                 (path) => { return this.BrowseTargetAsync(path); });
        }

        public FileTransferCommandSftpListFiles GetRequest()
        {
            return (FileTransferCommandSftpListFiles)this.GetTransferCommand();
        }

        public override void ShowProperties()
        {
            this.SetRemoteFolderPath(this.GetRequest().RemoteFolderPath.Clone());

            this.SetColumns(this.GetRequest().Columns);
        }

        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            if (!this.GetRemoteFolderPath().Equals(this.GetRequest().RemoteFolderPath))
            {
                changes.AddItem(this.GetRequest(), ResourceStrings.ResolveString(548542528), this.GetRequest().RemoteFolderPath, this.GetRemoteFolderPath());
            }

            // SequenceEqual is order-sensitive, so columns A, B against B, A count as a change
            // even though the set is the same. A null collection on either side throws
            // ArgumentNullException.
            if (!this.GetRequest().Columns.SequenceEqual(this.GetColumns()))
            {
                changes.AddItem(this.GetRequest(), ResourceStrings.ResolveString(548613955), this.GetRequest().Columns, this.GetColumns());
            }
        }

        public override void Apply()
        {
            this.GetRequest().RemoteFolderPath = this.GetRemoteFolderPath();

            // Both values are assigned even when unchanged.
            this.GetRequest().Columns = this.GetColumns();
        }

        /// <summary>
        /// Calls the base first, then turns input mode on only when a connector is given; null
        /// turns it off.
        /// </summary>
        public override void SetDataConnector(SshDataConnector connector)
        {
            base.SetDataConnector(connector);

            this.RemotePath.SetInputDateMode(connector != null);
        }

        private TypifiedText GetRemoteFolderPath()
        {
            return this.RemotePath.TypifiedText;
        }

        private void SetRemoteFolderPath(TypifiedText remoteFolderPath)
        {
            this.RemotePath.SetValueWithColumns(remoteFolderPath, this.GetSourceDataset());
        }

        private FileColumnCollection GetColumns()
        {
            return this.ColumnsEditor.LoadEnumCollection<FileColumn, FileColumnCollection>();
        }

        private void SetColumns(FileColumnCollection columns)
        {
            this.ColumnsEditor.AddUnselectedEnumValues<FileColumn, FileColumnCollection>(columns, null);
        }
    }
}
