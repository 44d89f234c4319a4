namespace Morph.Server.FSLogic.Models.ServerSettings;

using System;
using System.Xml.Linq;
using Microsoft.FSharp.Core;

/// <summary>
/// The connection of the server to the webhook gateway: the gateway's address, the tenant the server
/// is registered as and the hash of the public key of the key pair it signs with. Each may be None.
/// </summary>
[Serializable]
public sealed class WebHookGatewayConfiguration : IEquatable<WebHookGatewayConfiguration>
{
    public readonly FSharpOption<Uri> gatewayUri;
    public readonly FSharpOption<string> tenantId;
    public readonly FSharpOption<string> publicKeyHash;

    /// <summary>Nothing configured.</summary>
    public WebHookGatewayConfiguration() : this(null, null, null)
    {
    }

    public WebHookGatewayConfiguration(FSharpOption<Uri> gatewayUri, FSharpOption<string> tenantId, FSharpOption<string> publicKeyHash)
    {
        this.gatewayUri = gatewayUri;
        this.tenantId = tenantId;
        this.publicKeyHash = publicKeyHash;
    }

    public FSharpOption<Uri> GatewayUri => gatewayUri;

    public FSharpOption<string> TenantId => tenantId;

    public FSharpOption<string> PublicKeyHash => publicKeyHash;

    /// <summary>
    /// Whether the server is registered with the gateway, that is, has a tenant id. The gateway
    /// address is checked on its own where a connection is built.
    /// </summary>
    public bool IsConfigured() => tenantId != null && !string.IsNullOrWhiteSpace(tenantId.Value);

    /// <summary>The tenant id while the gateway is configured, None otherwise.</summary>
    public FSharpOption<string> GetConfiguredTenantId() => IsConfigured() ? tenantId : null;

    /// <summary>
    /// Reads what <see cref="ToXml"/> writes; a missing or blank value reads as None.
    /// </summary>
    public static WebHookGatewayConfiguration NewFromXml(XElement element)
    {
        if (element == null) throw new ArgumentNullException(nameof(element));

        FSharpOption<string> optional(string name)
        {
            var value = ((string)element.Element(name))?.Trim();
            return string.IsNullOrEmpty(value) ? null : FSharpOption<string>.Some(value);
        }

        var uri = optional("GatewayUri");
        return new WebHookGatewayConfiguration(
            uri == null ? null : FSharpOption<Uri>.Some(new Uri(uri.Value, UriKind.Absolute)),
            optional("TenantId"),
            optional("PublicKeyHash"));
    }

    public XElement ToXml(string name)
    {
        var element = new XElement(name);
        if (gatewayUri != null) element.Add(new XElement("GatewayUri", gatewayUri.Value.ToString()));
        if (tenantId != null) element.Add(new XElement("TenantId", tenantId.Value));
        if (publicKeyHash != null) element.Add(new XElement("PublicKeyHash", publicKeyHash.Value));
        return element;
    }

    public bool Equals(WebHookGatewayConfiguration other) =>
        other is not null && Equals(gatewayUri, other.gatewayUri) && Equals(tenantId, other.tenantId) && Equals(publicKeyHash, other.publicKeyHash);

    public override bool Equals(object obj) => Equals(obj as WebHookGatewayConfiguration);

    public override int GetHashCode() => HashCode.Combine(gatewayUri, tenantId, publicKeyHash);
}
