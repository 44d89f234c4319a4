namespace Morph.DataDrivers.FileManager.Adapters;

public partial class ServerLinkAdapter
{
    /// <summary>Format (file name as {0}) of the conflict message for a downloaded file that is already on the client; the local adapter uses it too.</summary>
    public const string FILE_EXISTS_ON_CLIENT_STR = "File {0} already exists on the client";
}
