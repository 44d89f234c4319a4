namespace Morph.DataDrivers.FileTransfer.Handlers;

/// <summary>
/// Texts of the file transfer handlers' errors.
/// </summary>
internal static class messages
{
	/// <summary>A session that was asked to close is used for a new request.</summary>
	internal const string SessionFinalized = "The file transfer session has been closed.";
}
