namespace Morph.Server.FSLogic.Models.ServerSettings;

using System;
using System.Collections.ObjectModel;
using System.Xml.Linq;

/// <summary>
/// A network drive the server maps: the drive letter and the UNC path of the share.
/// </summary>
[Serializable]
public sealed class MappedDriveConfig
{
    public MappedDriveConfig(string drive, string resourceUnc)
        : this(drive, resourceUnc, NetworkDriveAuthentication.Default)
    {
    }

    public MappedDriveConfig(string drive, string resourceUnc, NetworkDriveAuthentication authentication)
    {
        Drive = drive;
        ResourceUnc = resourceUnc;
        Authentication = authentication ?? NetworkDriveAuthentication.Default;
    }

    public string Drive { get; }

    public string ResourceUnc { get; }

    /// <summary>
    /// The account the drive is mapped with (the web console shows it). It is kept while the server
    /// runs; the settings file keeps only the letter and the UNC, so a drive read back from it maps
    /// with the default account.
    /// </summary>
    public NetworkDriveAuthentication Authentication { get; }
}

/// <summary>
/// The network drives the server maps, kept in the settings in the order they were added.
/// </summary>
[Serializable]
public sealed class MappedDriveSettingCollection : Collection<MappedDriveConfig>
{
    /// <summary>
    /// Adds the drives that <see cref="ToXml"/> wrote to the ones already held.
    /// </summary>
    public void FillFromXml(XElement element)
    {
        if (element == null) throw new ArgumentNullException(nameof(element));

        foreach (var driveNode in element.Elements("MappedDrive"))
        {
            Add(new MappedDriveConfig((string)driveNode.Element("Drive") ?? string.Empty, (string)driveNode.Element("ResourceUnc") ?? string.Empty));
        }
    }

    public XElement ToXml(string name)
    {
        var element = new XElement(name);
        foreach (var drive in this)
        {
            element.Add(new XElement("MappedDrive", new XElement("Drive", drive.Drive), new XElement("ResourceUnc", drive.ResourceUnc)));
        }
        return element;
    }
}
