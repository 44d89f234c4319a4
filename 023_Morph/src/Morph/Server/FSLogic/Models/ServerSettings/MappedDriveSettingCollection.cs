namespace Morph.Server.FSLogic.Models.ServerSettings;

using System;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Morph.CSContracts.Util;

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
    /// The account the drive is mapped with (the web console shows it); the settings file keeps the
    /// user and the encrypted password of other credentials than the default account.
    /// </summary>
    public NetworkDriveAuthentication Authentication { get; }
}

/// <summary>
/// The network drives the server maps, kept in the settings in the order they were added.
/// </summary>
[Serializable]
public sealed class MappedDriveSettingCollection : Collection<MappedDriveConfig>
{
    private const string DrivePwdSalt = "DRIVE-PASSWORD-SALT-PLACEHOLDER";

    /// <summary>
    /// Adds the drives that <see cref="ToXml"/> wrote to the ones already held.
    /// </summary>
    public void FillFromXml(XElement element)
    {
        if (element == null) throw new ArgumentNullException(nameof(element));

        foreach (var driveNode in element.Elements("MappedDrive"))
        {
            var account = (string)driveNode.Element("Account");
            var password = (string)driveNode.Element("Password");
            Add(new MappedDriveConfig((string)driveNode.Element("Drive") ?? string.Empty, (string)driveNode.Element("ResourceUnc") ?? string.Empty,
                account == null ? NetworkDriveAuthentication.Default
                    : NetworkDriveAuthentication.NewUserCredentials(account, string.IsNullOrEmpty(password) ? string.Empty : StringProtector.Decrypt(password, DrivePwdSalt))));
        }
    }

    public XElement ToXml(string name)
    {
        var element = new XElement(name);
        foreach (var drive in this)
        {
            var driveNode = new XElement("MappedDrive", new XElement("Drive", drive.Drive), new XElement("ResourceUnc", drive.ResourceUnc));
            if (drive.Authentication is NetworkDriveAuthentication.UserCredentials credentials)
                driveNode.Add(new XElement("Account", credentials.user),
                    new XElement("Password", string.IsNullOrEmpty(credentials.password) ? string.Empty : StringProtector.Encrypt(credentials.password, DrivePwdSalt)));
            element.Add(driveNode);
        }
        return element;
    }
}
