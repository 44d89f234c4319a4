/*
 * Holds an AWS region's system name and display name, taken either as two strings or from an SDK
 * RegionEndpoint, and joins them in FullName for display.
 */
using Amazon;

namespace Morph.DataDrivers.AmazonServices.Models;

public class AmazonRegion
{
    private string systemName = string.Empty;
    private string displayName = string.Empty;

    public AmazonRegion(string systemName, string displayName)
    {
        SystemName = systemName;
        DisplayName = displayName;
    }

    public AmazonRegion(RegionEndpoint regionEndpoint) : this(regionEndpoint.SystemName, regionEndpoint.DisplayName)
    {
    }

    public string SystemName
    {
        get { return systemName; }
        set { systemName = value; }
    }

    public string DisplayName
    {
        get { return displayName; }
        set { displayName = value; }
    }

    /// <summary>
    /// For example, "eu-west-1" and "Europe" give "eu-west-1 - Europe".
    /// </summary>
    public string FullName
    {
        get { return SystemName + " - " + DisplayName; }
    }
}
