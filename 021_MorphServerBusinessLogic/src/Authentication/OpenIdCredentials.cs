/*
 * OpenID Connect credentials that extend the shared OAuth settings with an authority URL, a graph
 * type and a PKCE method. The authority is added to validation and to secret reuse, and all three
 * values are saved to XML.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Authentication;

public class OpenIdCredentials : OAuthCredentialsBase, IOpenIdCredentials
{
    /// <summary>
    /// New instances default to the Azure graph type and S256 PKCE, but reading XML that lacks
    /// these elements gives Standard and None instead.
    /// </summary>
    public OpenIdGraphType GraphType { get; set; } = OpenIdGraphType.Azure;

    public PkceMethod PkceMethod { get; set; } = PkceMethod.S256;

    public OpenIdCredentials(IdPId idPId) : base(idPId)
    {
    }

    public Uri AuthorityUrl { get; set; }

    public override IdPType Type => IdPType.OpenId;

    protected override string XmlName => "OpenIdCredentials";

    protected override int XmlVersion => 1;

    protected override IEnumerable<Exception> GetValidationErrors()
    {
        foreach (var error in base.GetValidationErrors())
        {
            yield return error;
        }

        if (AuthorityUrl == null)
        {
            yield return new IdPNotConfiguredException("Authority url is missing from the provider configuration.");
        }
    }

    public bool TryUseSecretFrom(OpenIdCredentials credentials)
    {
        // Uri equality compares values, so two null authorities count as equal, as do two equal
        // URLs. On a mismatch the secret is not taken over.
        if (AuthorityUrl != credentials.AuthorityUrl)
        {
            return false;
        }

        return base.TryUseSecretFrom(credentials);
    }

    protected override void PopulateFromXml(XElement xElement)
    {
        base.PopulateFromXml(xElement);

        var authorityUrl = XmlUtil.GetXElementValue(xElement, "AuthorityUrl", "");
        // A missing or empty element gives null. Any other text goes to the Uri constructor, which
        // throws on text it cannot parse as an absolute URI.
        AuthorityUrl = authorityUrl is { Length: > 0 } ? new Uri(authorityUrl) : null;
        GraphType = XmlUtil.GetXElementEnumValue(xElement, "GraphType", OpenIdGraphType.Standard);
        PkceMethod = XmlUtil.GetXElementEnumValue(xElement, "PkceMethod", PkceMethod.None);
    }

    protected override void PopulateToXml(XElement xElement)
    {
        base.PopulateToXml(xElement);

        if (AuthorityUrl != null)
        {
            xElement.Add(new XElement("AuthorityUrl", AuthorityUrl.ToString()));
        }

        // Graph type and PKCE method are always written, so a round trip keeps them even when they
        // hold the new-instance defaults.
        xElement.Add(new XElement("GraphType", GraphType));
        xElement.Add(new XElement("PkceMethod", PkceMethod));
    }

    public static OpenIdCredentials FromXml(XElement xElement)
    {
        if (xElement == null) throw new ArgumentNullException(nameof(xElement));

        var credentials = new OpenIdCredentials(IdPId.FromXml(xElement));
        credentials.PopulateFromXml(xElement);

        return credentials;
    }

    public static OpenIdCredentials FromXml(XDocument xDocument)
    {
        if (xDocument == null) throw new ArgumentNullException(nameof(xDocument));

        return FromXml(xDocument.Root);
    }
}
