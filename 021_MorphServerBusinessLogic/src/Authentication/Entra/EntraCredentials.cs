/*
 * Entra-specific OAuth credentials that add a tenant id to the shared client id, secret and
 * redirect settings. The tenant id also takes part in validation and in the XML round trip.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Authentication.Entra;

public class EntraCredentials : OAuthCredentialsBase
{
    public EntraCredentials(IdPId id) : base(id)
    {
    }

    public override IdPType Type => IdPType.Entra;
    protected override int XmlVersion => 1;
    protected override string XmlName => "EntraCredentials";

    public Guid? TenantId { get; set; }

    /// <summary>
    /// The secret is taken over only when the tenant ids match (two nulls count as a match) and the
    /// base check on type and client id also passes.
    /// </summary>
    public bool TryUseSecretFrom(EntraCredentials credentials)
    {
        return 
            TenantId == credentials.TenantId
            && base.TryUseSecretFrom(credentials);
    }

    protected override IEnumerable<Exception> GetValidationErrors()
    {
        foreach (var exception in base.GetValidationErrors())
        {
            yield return exception;
        }

        // This is yielded after the base errors, so all missing fields are reported together.
        if (TenantId is null)
        {
            yield return new IdPNotConfiguredException("Tenant Id is missing from the provider configuration.");
        }
    }

    protected override void PopulateFromXml(XElement xElement)
    {
        base.PopulateFromXml(xElement);

        TenantId = XmlUtil.GetXElementNullableGuidValue(xElement, "TenantId");
    }

    protected override void PopulateToXml(XElement xElement)
    {
        base.PopulateToXml(xElement);

        // A null tenant writes no element, and that reads back as null.
        if (TenantId.HasValue)
        {
            xElement.Add(new XElement("TenantId", TenantId));
        }
    }

    public static EntraCredentials FromXml(XElement xElement)
    {
        if (xElement == null) throw new ArgumentNullException(nameof(xElement));

        // The id comes from the same element; the remaining fields are then filled in from it.
        var credentials = new EntraCredentials(IdPId.FromXml(xElement));
        credentials.PopulateFromXml(xElement);
        return credentials;
    }

    public static EntraCredentials FromXml(XDocument xDocument)
    {
        if (xDocument == null) throw new ArgumentNullException(nameof(xDocument));

        return FromXml(xDocument.Root);
    }
}
