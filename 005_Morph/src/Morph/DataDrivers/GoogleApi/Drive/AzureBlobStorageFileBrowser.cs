/*
 * Presents Azure Blob Storage contents as a folder tree for the shared file browser base. The
 * static factory first tests access with a short-lived driver and then builds the browser. Each
 * browse opens its own driver for the resolved partition and lists the entries under the parent
 * folder's Tag path. It turns them into Folder and File nodes attached to that parent. Each node's
 * Tag holds the storage path that the next browse lists from, and the root's null Tag means the
 * first listing is asked for a null path.
 */
using System;
using Morph.DataDrivers.Fs.Helpers;
using Morph.CSContracts;
using Morph.CSContracts.ExecutionContext;
using Morph.CSContracts.Fs;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.DataConnectors;
using FolderInfo = Morph.DataDrivers.AzureBlobStorage.FolderInfo;
using Morph.DataDrivers.AzureBlobStorage;

namespace Morph.DataDrivers.GoogleApi.Drive
{
    public class AzureBlobStorageFileBrowser : FileBrowserBase
    {
        private readonly AzureBlobStorageDataConnector _connector;
        /// <summary>
        /// May be null; GetPartition then falls back to the connector's default partition.
        /// </summary>
        private readonly string _partition;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AzureBlobStorageFileBrowser"/> class.
        /// </summary>
        /// <param name="connector">The connector.</param>
        /// <param name="partition">The partition.</param>
        /// <param name="allowFiles">if set to <c>true</c> [allow files].</param>
        /// <exception cref="ArgumentNullException">connector</exception>
        public AzureBlobStorageFileBrowser(AzureBlobStorageDataConnector connector, string partition, bool allowFiles = true)
            :base(allowFiles)
        {
            _connector = connector ?? throw new ArgumentNullException(nameof(connector));
            _partition = partition;
            // Paths are split with the Unix separator and names are compared case-sensitively,
            // because IgnoreCase is false.
            PathSeparator = ConstantsFs.UNIX_PATH_SEPARED;
            IgnoreCase = false;            
        }

        private string GetPartition()
        {
            // Resolved on every call, so a null partition follows whatever DefaultPartition the
            // connector holds at browse time.
            return _partition ?? _connector.DefaultPartition;
        }

        #endregion

        /// <summary>
        /// Gets the root folder.
        /// </summary>
        /// <returns></returns>
        public override Folder GetRootFolder()
        {
            return new Folder(this) { Tag = null, DisplayName = Defs.Localization.CmdBrowser_RootFolderName, Name = string.Empty };
        }

        /// <summary>
        /// Tries to browse the Folder and shows it.
        /// </summary>
        /// <param name="parentFolder">The parent folder.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public async override Task BrowseOverride(Folder parentFolder, CancellationToken cancellationToken)
        {
            using(AzureBlobStorageDriver driver = new AzureBlobStorageDriver(_connector,GetPartition()))
            {
                // A null parentFolder, or a Tag that is not a string, both list from a null path;
                // with a null parent the entries are still read but nothing is added anywhere.
                var content = await driver.ListFilesAsync(parentFolder?.Tag as string,cancellationToken);

                foreach (var item in content)
                {
                    if (item.IsFolder == true)
                    {
                        var folder = new Folder(this)
                        {
                            Tag = item.FolderInfo.Path,
                            Name = item.FolderInfo.Name,
                            DisplayName = item.FolderInfo.Name,
                            DateModified = item.FolderInfo.LastModified
                        };

                        parentFolder?.Folders.Add(folder);
                    }
                    else
                    {
                        // Files are kept only when the browser allows files and the base class
                        // accepts the extension; folders are added regardless of either check.
                        if (AllowFiles == true && IsFileAllowed(item.FileInfo.Extension))
                        {
                            var file = new File(this)
                            {
                                Tag = item.FileInfo.Path,
                                Name = item.FileInfo.Name,
                                DisplayName = item.FileInfo.Name,
                                Size = item.FileInfo.FileSizeBytes,
                                DateModified = item.FileInfo.LastModified
                            };

                            parentFolder?.Files.Add(file);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Creates a folder browser instance.
        /// </summary>
        /// <param name="connector">The connector.</param>
        /// <param name="partition">The partition whose files to browse.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">connector</exception>
        public async static Task<AzureBlobStorageFileBrowser> CreateForAzureStorageActions(AzureBlobStorageDataConnector connector, string partition, CancellationToken cancellationToken)
        {
            if (connector is null)
                throw new ArgumentNullException(nameof(connector));

            // The driver is used only to test access and is disposed before the browser is
            // created; if the test throws, the exception propagates and no browser is returned.
            using (var driver = new AzureBlobStorageDriver(connector, partition))
            {
                await driver.Test(cancellationToken);
            }

            // allowFiles is not passed, so the returned browser lists files by default.
            return new AzureBlobStorageFileBrowser(connector, partition);
        }
    }
}
