/*
 * A wizard step that picks a folder either by typing a server path or through a connector chosen
 * in comboPartitions. Initialize copies the FolderResult into the controls, and Reset writes the
 * controls back into it. TryRun checks the connector choice only when the connector source is
 * selected. BrowseAsync is the browse action of the path box: for the server source it opens a
 * directory picker, and for the connector source it opens the connector's file browser at a
 * partition. Error and clear events from serverLinkIndicator1 go to OnMarkChanged.
 */
namespace Views
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    using Morph.CSContracts.Catalog;
    using Morph.CSContracts.Catalog.Results;
    using Morph.CSContracts.DataConnectors;

    internal sealed partial class FolderSourcePage : CatalogItemViewBase
    {
        #region constructors

        public FolderSourcePage(CatalogItem item, CatalogResultBase result)
            : base(item, result)
        {
            InitializeComponent();
            this.comboPartitions.ExternalIsMatchCallback = ActionIcons.IsSupportedByFileManager;
            this.comboPartitions.ExternalMappingIsMatchCallback = ActionIcons.IsCloudConnector;
            this.comboPartitions.Initialize(string.Empty, null, null, false, false);
            this.serverLinkIndicator1.Initialize();
            // BrowseAsync runs as the text box's async action; what it returns is used by that
            // box.
            this.txtFolderPath.ConfigureAsyncAction(ResourceLoader.GetImage(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548614936), this.BrowseAsync);
        }

        #endregion

        #region methods

        public FolderResult GetFolderResult()
        {
            // The cast throws InvalidCastException if the page was built with a result of another
            // type.
            return (FolderResult)this.GetResult();
        }

        public override void Initialize()
        {
            // The radio is set before OnSourceChanged below, which reads it to decide visibility.
            this.RadioResultSource = this.GetFolderResult().Source;
            this.SelectedConnectorName = this.GetFolderResult().ConnectorName;
            this.FolderPath = this.GetFolderResult().FolderPath;

            this.OnSourceChanged();
        }

        public override void Reset()
        {
            this.GetFolderResult().Source = this.RadioResultSource;
            this.GetFolderResult().ConnectorName = this.SelectedConnectorName;
            this.GetFolderResult().FolderPath = this.FolderPath;
        }

        public override bool TryRun(Action validationFailureAction = null)
        {
            // The server source passes with no check; the connector source needs a valid combo box
            // selection.
            if (this.RadioResultSource == StaticFolderResultSource.Connector)
            {
                if (!this.comboPartitions.ValidateSelection(ResourceStrings.ResolveString(548551038), null))
                {
                    return false;
                }
            }
            return true;
        }

        private void OnRadioChecked(object sender, RoutedEventArgs args)
        {
            this.OnSourceChanged();
        }

        private void serverLinkIndicator1_ErrorOccurred(object sender, ExceptionEventArgs e)
        {
            this.OnMarkChanged(e.GetException());
        }

        private void serverLinkIndicator1_ErrorCleared(object sender, EventArgs e)
        {
            this.OnMarkChanged(null);
        }

        private void comboPartitions_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.UpdateDescription();
        }

        private async Task<string> BrowseAsync(string path)
        {
            try
            {
                if (this.RadioResultSource == StaticFolderResultSource.Server)
                {
                    return await FileBrowserHelper2.PickDirectoryAsync(path, this.txtFolderPath, true);
                }

                // With no connector selected there is nothing to browse, so the current path is
                // returned unchanged.
                if (this.comboPartitions.GetSelectedItem() == null)
                {
                    return path;
                }

                var partitionName = (this.GetCatalogItem().Configuration as ItemWithPartitionConfiguration)?.PartitionName;
                var connector = this.comboPartitions.GetDataConnector();
                // A partition named in the item's configuration wins; only a blank one falls back
                // to the connector's DefaultPartition, if the connector has one.
                if (string.IsNullOrWhiteSpace(partitionName))
                {
                    var connectorWithDefaultPartition = connector as IHasDefaultPartition;
                    if (connectorWithDefaultPartition != null)
                    {
                        partitionName = connectorWithDefaultPartition.DefaultPartition;
                    }
                }

                // The current path text is used as the dialog title and the partition name as the
                // starting path.
                var options = FileBrowserRouter.BrowseOptions.Create()
                    .WithoutFileSelection()
                    .WithTitle(path)
                    .WithPath(partitionName)
                    .WithOwnerWindow(Window.GetWindow(this));
                return await FileBrowserRouter.BrowseAsync(connector, options, CancellationToken.None);
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowError(ex.Message, this);
                return null;
            }
        }

        #endregion
    }
}
