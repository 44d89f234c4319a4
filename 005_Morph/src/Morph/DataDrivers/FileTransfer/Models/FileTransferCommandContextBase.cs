namespace Morph.DataDrivers.FileTransfer.Models;

/// <summary>
/// What a file transfer command carries to its handler besides the paths: a container, a bucket, a drive.
/// Handlers that need nothing more get <see cref="DefaultContext"/>.
/// </summary>
public abstract class FileTransferCommandContextBase
{
	public static FileTransferCommandContextBase DefaultContext { get; } = new DefaultFileTransferCommandContext();

	private sealed class DefaultFileTransferCommandContext : FileTransferCommandContextBase
	{
	}
}
