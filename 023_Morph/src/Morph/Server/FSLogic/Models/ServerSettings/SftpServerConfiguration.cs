namespace Morph.Server.FSLogic.Models.ServerSettings;

using System;
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// The server's SFTP listener: whether it runs, its port and whether obsolete algorithms are offered.
/// Kept in the SftpServer section of the server settings.
/// </summary>
[Serializable]
public sealed class SftpServerConfiguration : IEquatable<SftpServerConfiguration>
{
    /// <summary>The port of a configuration that was never saved.</summary>
    public const int DefaultPort = 22;

    /// <summary>Off, on the default port, without obsolete algorithms.</summary>
    public SftpServerConfiguration() : this(false, DefaultPort, false)
    {
    }

    public SftpServerConfiguration(bool serverEnabled, int port, bool allowObsoleteAlgorithms)
    {
        ServerEnabled = serverEnabled;
        Port = port;
        AllowObsoleteAlgorithms = allowObsoleteAlgorithms;
    }

    public bool ServerEnabled { get; }

    public int Port { get; }

    public bool AllowObsoleteAlgorithms { get; }

    /// <summary>The same configuration with the server turned on.</summary>
    public SftpServerConfiguration EnableServer() => new SftpServerConfiguration(true, Port, AllowObsoleteAlgorithms);

    /// <summary>The same configuration with the server turned off.</summary>
    public SftpServerConfiguration DisableServer() => new SftpServerConfiguration(false, Port, AllowObsoleteAlgorithms);

    /// <summary>
    /// Reads what <see cref="ToXml"/> writes; a missing value keeps the default of a new configuration.
    /// </summary>
    public static SftpServerConfiguration NewFromXml(XElement element)
    {
        if (element == null) throw new ArgumentNullException(nameof(element));

        bool readBool(string name, bool defaultValue)
        {
            var value = (string)element.Element(name);
            return value == null ? defaultValue : XmlConvert.ToBoolean(value.Trim().ToLowerInvariant());
        }

        var port = (string)element.Element("Port");
        return new SftpServerConfiguration(
            readBool("ServerEnabled", false),
            port == null ? DefaultPort : XmlConvert.ToInt32(port.Trim()),
            readBool("AllowObsoleteAlgorithms", false));
    }

    public XElement ToXml(string name) =>
        new XElement(name,
            new XElement("ServerEnabled", ServerEnabled),
            new XElement("Port", Port),
            new XElement("AllowObsoleteAlgorithms", AllowObsoleteAlgorithms));

    public bool Equals(SftpServerConfiguration other) =>
        other is not null && ServerEnabled == other.ServerEnabled && Port == other.Port && AllowObsoleteAlgorithms == other.AllowObsoleteAlgorithms;

    public override bool Equals(object obj) => Equals(obj as SftpServerConfiguration);

    public override int GetHashCode() => HashCode.Combine(ServerEnabled, Port, AllowObsoleteAlgorithms);
}
