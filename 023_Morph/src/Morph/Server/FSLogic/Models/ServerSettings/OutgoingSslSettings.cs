namespace Morph.Server.FSLogic.Models.ServerSettings;

using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.FSharp.Core;

/// <summary>
/// An older security protocol that outgoing connections may still use.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.SumType)]
public sealed class SecurityProtocolType : IEquatable<SecurityProtocolType>
{
    public static class Tags
    {
        public const int Ssl30 = 0;
        public const int Tls10 = 1;
        public const int Tls11 = 2;
    }

    private static readonly string[] names = { "Ssl30", "Tls10", "Tls11" };

    private readonly int tag;

    private SecurityProtocolType(int tag)
    {
        this.tag = tag;
    }

    public static SecurityProtocolType Ssl30 { get; } = new SecurityProtocolType(Tags.Ssl30);

    public static SecurityProtocolType Tls10 { get; } = new SecurityProtocolType(Tags.Tls10);

    public static SecurityProtocolType Tls11 { get; } = new SecurityProtocolType(Tags.Tls11);

    public int Tag => tag;

    public bool IsSsl30 => tag == Tags.Ssl30;

    public bool IsTls10 => tag == Tags.Tls10;

    public bool IsTls11 => tag == Tags.Tls11;

    /// <summary>
    /// The case of the given name; any other name throws NotSupportedException.
    /// </summary>
    internal static SecurityProtocolType Parse(string name)
    {
        var index = Array.IndexOf(names, name?.Trim());
        if (index < 0) throw new NotSupportedException($"Unknown security protocol '{name}'");
        return new[] { Ssl30, Tls10, Tls11 }[index];
    }

    public bool Equals(SecurityProtocolType other) => other is not null && other.tag == tag;

    public override bool Equals(object obj) => Equals(obj as SecurityProtocolType);

    public override int GetHashCode() => tag;

    public override string ToString() => names[tag];
}

/// <summary>
/// What an outgoing connection does with a server certificate that does not validate.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.SumType)]
public sealed class WrongCertificatesBehaviour : IEquatable<WrongCertificatesBehaviour>
{
    public static class Tags
    {
        public const int Forbid = 0;
        public const int PermitAll = 1;
        public const int PermitAllowlistOnly = 2;
    }

    private static readonly string[] names = { "Forbid", "PermitAll", "PermitAllowlistOnly" };

    private readonly int tag;

    private WrongCertificatesBehaviour(int tag)
    {
        this.tag = tag;
    }

    public static WrongCertificatesBehaviour Forbid { get; } = new WrongCertificatesBehaviour(Tags.Forbid);

    public static WrongCertificatesBehaviour PermitAll { get; } = new WrongCertificatesBehaviour(Tags.PermitAll);

    public static WrongCertificatesBehaviour PermitAllowlistOnly { get; } = new WrongCertificatesBehaviour(Tags.PermitAllowlistOnly);

    public int Tag => tag;

    public bool IsForbid => tag == Tags.Forbid;

    public bool IsPermitAll => tag == Tags.PermitAll;

    public bool IsPermitAllowlistOnly => tag == Tags.PermitAllowlistOnly;

    /// <summary>
    /// The case of the given name; any other name throws NotSupportedException.
    /// </summary>
    internal static WrongCertificatesBehaviour Parse(string name)
    {
        var index = Array.IndexOf(names, name?.Trim());
        if (index < 0) throw new NotSupportedException($"Unknown certificates behaviour '{name}'");
        return new[] { Forbid, PermitAll, PermitAllowlistOnly }[index];
    }

    public bool Equals(WrongCertificatesBehaviour other) => other is not null && other.tag == tag;

    public override bool Equals(object obj) => Equals(obj as WrongCertificatesBehaviour);

    public override int GetHashCode() => tag;

    public override string ToString() => names[tag];
}

/// <summary>
/// A host whose certificate is accepted although it does not validate, when its fingerprint
/// matches.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType)]
public sealed class CertificatesAllowlistItem : IEquatable<CertificatesAllowlistItem>
{
    public CertificatesAllowlistItem(string host, string fingerprint)
    {
        Host = host;
        Fingerprint = fingerprint;
    }

    public string Host { get; }

    public string Fingerprint { get; }

    public bool Equals(CertificatesAllowlistItem other)
        => other is not null && string.Equals(Host, other.Host) && string.Equals(Fingerprint, other.Fingerprint);

    public override bool Equals(object obj) => Equals(obj as CertificatesAllowlistItem);

    public override int GetHashCode() => HashCode.Combine(Host, Fingerprint);
}

/// <summary>
/// The server's settings for outgoing secure connections: which older protocols are permitted,
/// what to do with certificates that do not validate, and the hosts allowed anyway.
/// </summary>
[Serializable]
public sealed class OutgoingSslSettings
{
    public OutgoingSslSettings(SecurityProtocolType[] securityProtocols, WrongCertificatesBehaviour wrongCertificatesBehaviour, CertificatesAllowlistItem[] allowlist)
    {
        SecurityProtocols = securityProtocols;
        WrongCertificatesBehaviour = wrongCertificatesBehaviour;
        Allowlist = allowlist;
    }

    public SecurityProtocolType[] SecurityProtocols { get; }

    public WrongCertificatesBehaviour WrongCertificatesBehaviour { get; }

    public CertificatesAllowlistItem[] Allowlist { get; }

    /// <summary>
    /// Every older protocol permitted and every certificate accepted.
    /// </summary>
    public static OutgoingSslSettings AllowAnything
        => new OutgoingSslSettings(new[] { SecurityProtocolType.Ssl30, SecurityProtocolType.Tls10, SecurityProtocolType.Tls11 },
            WrongCertificatesBehaviour.PermitAll, Array.Empty<CertificatesAllowlistItem>());

    public bool HasProtocol(SecurityProtocolType protocol) => SecurityProtocols.Contains(protocol);

    /// <summary>
    /// Reads what <see cref="ToXml"/> writes. A missing behaviour reads as PermitAll and missing
    /// lists as empty; an unknown protocol or behaviour name throws NotSupportedException.
    /// </summary>
    public static OutgoingSslSettings NewFromXml(XElement element)
    {
        if (element == null) throw new ArgumentNullException(nameof(element));

        var protocols = (element.Element("SecurityProtocols")?.Elements("SecurityProtocol") ?? Enumerable.Empty<XElement>())
            .Select(x => SecurityProtocolType.Parse(x.Value))
            .ToArray();
        var behaviourElement = element.Element("WrongCertificatesBehaviour");
        var behaviour = behaviourElement == null ? WrongCertificatesBehaviour.PermitAll : WrongCertificatesBehaviour.Parse(behaviourElement.Value);
        var allowlist = (element.Element("Allowlist")?.Elements("Item") ?? Enumerable.Empty<XElement>())
            .Select(x => new CertificatesAllowlistItem((string)x.Element("Host") ?? string.Empty, (string)x.Element("Fingerprint") ?? string.Empty))
            .ToArray();
        return new OutgoingSslSettings(protocols, behaviour, allowlist);
    }

    public XElement ToXml(string name)
        => new XElement(name,
            new XElement("SecurityProtocols", SecurityProtocols.Select(p => new XElement("SecurityProtocol", p.ToString()))),
            new XElement("WrongCertificatesBehaviour", WrongCertificatesBehaviour.ToString()),
            new XElement("Allowlist", Allowlist.Select(i => new XElement("Item", new XElement("Host", i.Host), new XElement("Fingerprint", i.Fingerprint)))));
}
