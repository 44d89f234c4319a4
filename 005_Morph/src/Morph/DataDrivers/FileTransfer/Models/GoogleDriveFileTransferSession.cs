using Google.Apis.Drive.v3;

namespace Morph.DataDrivers.FileTransfer.Models;

/// <summary>A file transfer session over one Google Drive service.</summary>
public class GoogleDriveFileTransferSession(DriveService driveService) : FileTransferSession(driveService);
