/*
 * Common base for OAuth provider credentials. It holds the client id, the secret, a display mask
 * of the secret, and the redirect host, port and scheme; it builds the callback URL, lists missing
 * settings, and reads and writes these values to XML. The mask is cached and cleared whenever the
 * secret is set, so it is recomputed on the next read unless a mask was loaded from XML.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Authentication;

public abstract class OAuthCredentialsBase : ConfigurableCredentialsBase, IOAuthCredentials
{
    /// <summary>
    /// Path appended to the redirect host by GetRedirectUrl.
    /// </summary>
    public const string RedirectUrl = "/externalauth/callback";

    private string _clientSecret;

    private string _clientSecretMask;

    public override IdPId IdPId { get; }

    public string ClientId { get; set; }

    public string ClientSecret
    {
        get => _clientSecret;
        set
        {
            _clientSecret = value;
            // Clearing the cached mask makes ClientSecretMask rebuild it from the new secret on
            // its next read.
            _clientSecretMask = null;
        }
    }

    public string ClientSecretMask
    {
        get => _clientSecretMask ??= MaskSecret();
        private set => _clientSecretMask = value;
    }

    public string RedirectHost { get; set; }

    public FSharpOption<int> RedirectPort { get; set; }

    public bool RedirectUseSSL { get; set; }

    protected OAuthCredentialsBase(IdPId idPId)
    {
        IdPId = idPId;
    }

    /// <summary>
    /// Returns null when there is no host. A missing port becomes -1, which UriBuilder treats as
    /// the scheme's default and leaves out of the URL. With SSL on and no port, the result is an
    /// https URL on the host with the path externalauth/callback.
    /// </summary>
    public string GetRedirectUrl()
    {
        if (string.IsNullOrEmpty(RedirectHost))
        {
            return null;
        }

        var builder = new UriBuilder
        {
            Scheme = RedirectUseSSL ? Uri.UriSchemeHttps : Uri.UriSchemeHttp,
            Host = RedirectHost,
            Port = OptionExt.DefaultValue(RedirectPort, -1),
            Path = RedirectUrl.TrimStart('/')
        };

        return builder.Uri.ToString();
    }

    /// <summary>
    /// Every missing setting is yielded, rather than stopping at the first.
    /// </summary>
    protected override IEnumerable<Exception> GetValidationErrors()
    {
        if (string.IsNullOrEmpty(ClientId))
        {
            yield return new IdPNotConfiguredException("Client Id is missing from the provider configuration.");
        }

        if (string.IsNullOrEmpty(ClientSecret))
        {
            yield return new IdPNotConfiguredException("Client Secret is missing from the provider configuration.");
        }

        if (string.IsNullOrEmpty(RedirectHost))
        {
            yield return new IdPNotConfiguredException("Redirect Host is missing from the provider configuration.");
        }
    }

    protected bool TryUseSecretFrom(OAuthCredentialsBase credentials)
    {
        // The source must be of this instance's type or derived from it, and the client ids must
        // match exactly, with case counting, before the secret is copied. Copying the secret also
        // resets the mask.
        if (!GetType().IsInstanceOfType(credentials))
        {
            return false;
        }

        if (!string.Equals(ClientId, credentials.ClientId, StringComparison.Ordinal))
        {
            return false;
        }

        ClientSecret = credentials.ClientSecret;

        return true;
    }

    protected virtual string MaskSecret()
    {
        var secret = ClientSecret;
        if (secret is null)
            return null;
        
        // Reveal the first 3 letters of the secret
        if (secret.Length >= 3 * 3)
        {
            return secret[..3] + new string('*', secret.Length - 3);
        }

        return new string('*', secret.Length);
    }

    protected override void PopulateFromXml(XElement xElement)
    {
        base.PopulateFromXml(xElement);

        ClientId = XmlUtil.GetXElementValue(xElement, "ClientId");
        // The secret must be set before the mask, because the secret setter clears the mask and
        // the stored mask would otherwise be lost.
        ClientSecret = XmlUtil.GetXElementValue(xElement, "ClientSecret");
        ClientSecretMask = XmlUtil.GetXElementValue(xElement, "ClientSecretMask");
        RedirectHost = XmlUtil.GetXElementValue(xElement, "RedirectHost");
        var redirectPort = XmlUtil.GetXElementNullableIntValue(xElement, "RedirectPort");
        // A missing port becomes null, which is the None value of the F# option.
        RedirectPort = redirectPort.HasValue ? (FSharpOption<int>)redirectPort.Value : null;
        RedirectUseSSL = XmlUtil.GetXElementBoolValue(xElement, "RedirectUseSSL");
    }

    protected override void PopulateToXml(XElement xElement)
    {
        base.PopulateToXml(xElement);

        if (ClientId != null)
        {
            xElement.Add(new XElement("ClientId", ClientId));
        }

        if (ClientSecret != null)
        {
            xElement.Add(new XElement("ClientSecret", ClientSecret));
        }

        // Reading the property computes the mask if none is cached, so a mask is written whenever
        // a secret exists.
        if (ClientSecretMask != null)
        {
            xElement.Add(new XElement("ClientSecretMask", ClientSecretMask));
        }

        if (RedirectHost != null)
        {
            xElement.Add(new XElement("RedirectHost", RedirectHost));
        }

        if (OptionExt.IsSome(RedirectPort))
        {
            xElement.Add(new XElement("RedirectPort", RedirectPort.Value));
        }

        // RedirectUseSSL is always written, even when false.
        xElement.Add(new XElement("RedirectUseSSL", RedirectUseSSL));
    }
}
