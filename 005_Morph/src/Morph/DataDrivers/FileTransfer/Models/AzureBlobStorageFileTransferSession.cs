/*
 * A file transfer session bound to an Azure Blob Storage driver, handing that driver to the base
 * session.
 */
using Morph.DataDrivers.AzureBlobStorage;

namespace Morph.DataDrivers.FileTransfer.Models;

public class AzureBlobStorageFileTransferSession(AzureBlobStorageDriver driver) : FileTransferSession(driver);
