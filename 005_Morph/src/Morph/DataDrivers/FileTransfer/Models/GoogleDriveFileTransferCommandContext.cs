/*
 * Holds shared-drive settings for a Google Drive transfer command and rejects inconsistent
 * combinations when it is built.
 */
namespace Morph.DataDrivers.FileTransfer.Models;

public class GoogleDriveFileTransferCommandContext
	: FileTransferCommandContextBase
{
	/// <summary>
	/// Unpacks the tuple into the two-argument constructor, so both forms run the same validation.
	/// </summary>
	public GoogleDriveFileTransferCommandContext((bool useSharedDrive, string sharedDriveName) sharedDriveParams)
		: this(sharedDriveParams.useSharedDrive, sharedDriveParams.sharedDriveName)
	{
	}

	public GoogleDriveFileTransferCommandContext(bool useSharedDrive, string sharedDriveName)
	{
		// Throws when the flag matches emptiness: (true, "") fails, and so does (false, "Team")
		// with a name given.
		if (useSharedDrive == string.IsNullOrEmpty(sharedDriveName))
			throw new ArgumentException("If using a shared drive, the shared drive name must be provided.");
		UseSharedDrive = useSharedDrive;
		SharedDriveName = sharedDriveName;
	}

	public bool UseSharedDrive { get; }

	public string SharedDriveName { get; }
}
