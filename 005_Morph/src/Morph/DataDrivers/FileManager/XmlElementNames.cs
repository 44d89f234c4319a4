namespace Morph.DataDrivers.FileManager;

/// <summary>
/// Element names of the opened-locations file that XmlBasedLocationRepository writes: one root
/// element holding the serialized locations.
/// </summary>
internal static class XmlElementNames
{
    public const string OpenedLocations = "OpenedLocations";

    /// <summary>One saved location below the root.</summary>
    public const string Location = "Location";
}
