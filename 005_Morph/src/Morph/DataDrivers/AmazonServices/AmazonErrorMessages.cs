namespace Morph.DataDrivers.AmazonServices;

/// <summary>
/// Messages of the errors raised while connecting to Amazon S3 or an S3-compatible storage.
/// </summary>
public static class AmazonErrorMessages
{
    public const string SMessageRegionNotSelected = "The region is not selected in the connector and region auto-detection is off.";

    public const string SMessageInvalidCredentialsOrEndpoint = "Invalid credentials or service endpoint.";

    public const string SMessageConnectionTimeout = "The connection timed out.";

    public static string SMessageCantDetermineRegion(string bucketName) => $"Can't determine the region of bucket '{bucketName}'.";
}
