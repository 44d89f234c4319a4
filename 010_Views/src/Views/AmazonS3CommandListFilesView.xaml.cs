using System.Linq;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary> Gathers feedback from the user on the command that gets the list of files from AmazonS3 that are matching the configurations. </summary>
    internal sealed partial class AmazonS3CommandEditor : CommandEditorBase
    {
        /// <summary> Constructor. </summary>
        public AmazonS3CommandEditor() : base()
        {
            InitializeComponent();
            remotePathBox.Initialize();
            // The browser dialog goes through the S3 control, so browsing uses the connection
            // settings entered there.
            remotePathBox.SetBrowser(Global.GetImageSource("folder16.png"), "Choose an AmazonS3 folder:", (b) => { return s3Control.ShowFileBrowserDialog(b, false); });
            // This message is shown by the path box while no valid S3 folder is set.
            remotePathBox.SetError("Choose an S3 folder.");
        }

        /// <summary> Retrieves the command associated with this view.</summary>
        public AmazonCommandListFiles GetCommand()
        {
            return (AmazonCommandListFiles)base.CommandReference;
        }

        #region non-boiler plate
        /// <summary> <see cref="CommandEditorBase.Initialize"/> </summary>
        public override void Initialize(AmazonCommandBase command, Project project, Morph.Actions.ActionContainer actionContainer)
        {
            base.Initialize(command, project, actionContainer);
            // The S3 control receives the same command, cast to its base type, so it edits the
            // shared connection settings.
            s3Control.Initialize((AmazonS3CommandBase)command, project, actionContainer);
        }

        /// <inheritdoc/>
        public override void GetPropertyChanges(ChangeCollector propertyChanges)
        {
            // Changes made in the S3 control are collected first, then this editor's own
            // properties.
            s3Control.GetPropertyChanges(propertyChanges);

            // Each property is recorded only when it differs from the command, so unchanged values
            // produce no change entries.
            if (!RemoteFolderPath.Equals(GetCommand().RemoteFolderPath))
            {
                propertyChanges.Add(GetCommand(), "RemoteFolderPath", GetCommand().RemoteFolderPath, RemoteFolderPath);
            }

            // Columns are compared item by item, so a new list with the same items in the same
            // order counts as unchanged.
            if (!Enumerable.SequenceEqual(GetCommand().Columns, Columns))
            {
                propertyChanges.Add(GetCommand(), "Columns", GetCommand().Columns, Columns);
            }

            if (IncludeSubfolders != GetCommand().IncludeSubfolders)
            {
                propertyChanges.Add(GetCommand(), "IncludeSubfolders", GetCommand().IncludeSubfolders, IncludeSubfolders);
            }
        }

        /// <inheritdoc/>
        public override void Apply()
        {
            // The S3 control writes its settings before this editor writes its own properties.
            s3Control.Apply();
            GetCommand().RemoteFolderPath = RemoteFolderPath;
            GetCommand().Columns = Columns;
            GetCommand().IncludeSubfolders = IncludeSubfolders;
        }

        /// <summary> <see cref="CommandEditorBase.Dispose"/> </summary>
        public override void Dispose()
        {
            s3Control.Dispose();
        }
        #endregion

        #region odd ball event handling
        private void AmazonS3CommandControl_PropertyChanged(object sender, System.EventArgs e)
        {
            // Any change in the connection settings can change whether a connection is possible,
            // so the path box colors are refreshed.
            UpdateCanConnect();
        }

        /// <summary> Notifies the dialog if this command is connectible. </summary>
        private void UpdateCanConnect()
        {
            remotePathBox.RefreshPalette(s3Control.CanConnect);
        }

        private void AmazonS3CommandEditor_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The colors are refreshed once on load, because the S3 control may not raise a change
            // before then.
            UpdateCanConnect();
        }
        #endregion

        #region accessor methods for controls
        /// <summary> Retrieves the <see cref="AmazonCommandListFiles.RemoteFolderPath"/>. </summary>
        private TypifiedText RemoteFolderPath
        {
            get { return remotePathBox.TypifiedText; }
        }

        /// <summary> Sets the <see cref="AmazonCommandListFiles.RemoteFolderPath"/>.</summary>
        private void SetRemoteFolderPath(TypifiedText value)
        {
            remotePathBox.SetTypifiedText(value, GetMetaDataset());
        }

        /// <summary> <see cref="AmazonCommandListFiles.IncludeSubfolders"/> </summary>
        private bool IncludeSubfolders
        {
            // The Value of IsChecked is read directly, so the toggle must never be in the
            // indeterminate (null) state.
            get { return subfolderToggle.IsChecked.Value; }
        }

        /// <summary> <see cref="AmazonCommandListFiles.IncludeSubfolders"/> </summary>
        private void SetIncludeSubfolders(bool value)
        {
            subfolderToggle.IsChecked = value;
        }
        #endregion


    } // End of partial class
} // End of namespace
