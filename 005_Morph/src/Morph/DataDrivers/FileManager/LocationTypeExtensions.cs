namespace Morph.DataDrivers.FileManager
{
  public static class LocationTypeExtensions
  {
    /// <summary>
    /// Returns whether the given location type is strictly bound to the server and
    /// cannot be configured locally.
    /// <remarks>
    /// This helps to distigue 'remote files locations' (e.g. Google Spreadsheet or Amazon S3),
    /// which can be redefined at any point and have a 'control passthrough' enabled on the app
    /// level from the 'control' ones that are 'server-only' and thus cannot be overtaken.
    /// </remarks>
    /// </summary>
    public static bool IsServerOnly(this LocationType locationType)
    {
      // Only PublicFolder counts as server-only; every other kind returns false.
      return locationType is LocationType.PublicFolder;
    }
  }
}
