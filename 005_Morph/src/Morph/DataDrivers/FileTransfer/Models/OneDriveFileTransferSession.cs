using Morph.DataDrivers.OneDrive;

namespace Morph.DataDrivers.FileTransfer.Models;

/// <summary>
/// Ties a session to a OneDrive driver.
/// </summary>
public class OneDriveFileTransferSession(OneDriveDriver driver) : FileTransferSession(driver);
