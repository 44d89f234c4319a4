/*
 * Declares the file-manager operations available on a space's connectors: listing connectors and
 * their partitions, then browsing, downloading, uploading, renaming and deleting files and
 * folders. The first two methods take an IServerSpace and a connector name. Every later method
 * takes a FileManagerSessionContext instead, and each call that downloads or changes something
 * also carries an InitiatorContext. All methods are asynchronous and accept a CancellationToken.
 */
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.FileManager;

public interface IFileManagerService
{
    Task<FileManagerConnectorMetadata[]> GetConnectorsListAsync(IServerSpace serverSpace, CancellationToken cancellationToken);
    
    Task<Partition[]> GetPartitionsAsync(IServerSpace serverSpace, string connectorName, CancellationToken cancellationToken);
    /// <summary>
    /// Browsing takes one full folder path rather than a parent path plus a name, and includeHidden
    /// is passed straight through as a flag.
    /// </summary>
    Task<FileManagerBrowseResult> BrowseFolder(FileManagerSessionContext sessionContext, string fullFolderPath, bool includeHidden, CancellationToken cancellationToken);
    /// <summary>
    /// The file is located by its parent folder path and file name, and it comes back as an
    /// IFileRetrieval rather than raw content.
    /// </summary>
    Task<IFileRetrieval> DownloadFile(InitiatorContext initiatorContext, FileManagerSessionContext sessionContext, string parentFolderPath, string fileName, CancellationToken cancellationToken);
    /// <summary>
    /// The source stream and its file name are given separately from the destination folder, and
    /// onUploadedFileExists is the policy supplied for a name that already exists there.
    /// </summary>
    Task UploadFile(InitiatorContext initiatorContext, FileManagerSessionContext sessionContext, string destinationFolderPath, Stream sourceStream, string sourceFileName, OnUploadedFileExists onUploadedFileExists, CancellationToken cancellationToken);
    Task RenameFile(InitiatorContext initiatorContext, FileManagerSessionContext sessionContext, string parentFolderPath, string oldFileName, string newFolderName, CancellationToken cancellationToken);
    Task DeleteFile(InitiatorContext initiatorContext, FileManagerSessionContext sessionContext, string fullFilePath, CancellationToken cancellationToken);
    
    /// <summary>
    /// Creating and renaming a folder address it by parent path plus name, whereas DeleteFolder and
    /// DeleteFile take a single full path.
    /// </summary>
    Task CreateFolder(InitiatorContext initiatorContext, FileManagerSessionContext sessionContext, string parentFolderPath, string newFolderName, CancellationToken cancellationToken);
    Task RenameFolder(InitiatorContext initiatorContext, FileManagerSessionContext sessionContext, string parentFolderPath, string oldFolderName, string newFolderName, CancellationToken cancellationToken);
    Task DeleteFolder(InitiatorContext initiatorContext, FileManagerSessionContext sessionContext, string fullFolderPath, CancellationToken cancellationToken);

}
