using System.Linq;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary> Gathers feedback from the user on the command that gets the list of files from GoogleDrive that are matching the configurations. </summary>
    internal sealed partial class GoogleDriveCommandListFilesView : GoogleDriveEditorBase
    {
        /// <summary> Constructor. Pass your command in.</summary>
        public GoogleDriveCommandListFilesView(GoogleDriveCommandListFiles command) : base(command)
        {
            InitializeComponent();
            remotePathBox.Initialize();
            // The browse button uses the base editor's dialog for choosing a GoogleDrive folder.
            remotePathBox.SetBrowser(Global.GetImageSource("folder16.png"), "Choose an GoogleDrive folder:", ShowFileBrowserDialog);
        }

        /// <summary> Retrieves the command associated with this view.</summary>
        public GoogleDriveCommandListFiles GetCommand()
        {
            return (GoogleDriveCommandListFiles)base.CommandReference;
        }

        #region non-boiler plate
        /// <inheritdoc/>
        public override void GetPropertyChanges(ChangeCollector propertyChanges)
        {
            // A property is recorded only when it differs from the command, and Columns are
            // compared item by item.
            if (!RemoteFolderPath.Equals(GetCommand().RemoteFolderPath))
            {
                propertyChanges.Add(GetCommand(), "RemoteFolderPath", GetCommand().RemoteFolderPath, RemoteFolderPath);
            }

            if (!Enumerable.SequenceEqual(GetCommand().Columns, Columns))
            {
                propertyChanges.Add(GetCommand(), "Columns", GetCommand().Columns, Columns);
            }
        }

        /// <inheritdoc/>
        public override void Apply()
        {
            GetCommand().RemoteFolderPath = RemoteFolderPath;
            GetCommand().Columns = Columns;
        }

        /// <inheritdoc/>
        public override void RefreshConnectionState()
        {
            // The path box colors show whether the current settings allow a connection.
            remotePathBox.RefreshPalette(CanConnect());
        }
        #endregion

        #region accessor methods for controls
        /// <summary> Retrieves the <see cref="GoogleDriveCommandListFiles.RemoteFolderPath"/>. </summary>
        private TypifiedText RemoteFolderPath
        {
            get { return remotePathBox.TypifiedText; }
        }

        /// <summary> Sets the <see cref="GoogleDriveCommandListFiles.RemoteFolderPath"/>.</summary>
        private void SetRemoteFolderPath(TypifiedText value)
        {
            remotePathBox.SetTypifiedText(value, GetMetaDataset());
        }
        #endregion


    } // End of partial class
} // End of namespace
