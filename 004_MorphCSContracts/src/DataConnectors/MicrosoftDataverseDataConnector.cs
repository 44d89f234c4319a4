/*
 * Holds the settings for a Microsoft Dataverse web service connection signed in through MSAL:
 * environment URL, client ID, tenant, and the cached MSAL string with its user principal name and
 * issue date. Read and Save round-trip these through XML, storing the MSAL string and principal
 * name as protected values. Reset clears only the sign-in state, and WasAuthorized is derived from
 * the MSAL string, so clearing it marks the connector as not authorized. Scopes is derived from
 * Url and feeds the documentation table.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using static Morph.CSContracts.Constants;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.RateLimiting;
using Morph.CSContracts.Util;
using System;
using System.Xml.Linq;

namespace Morph.CSContracts.DataConnectors;

[DataConnectorClass(ClassName, "Microsoft Dataverse connector", CategoryName)]
[DisplayName(ClassName)]
[SystemAttribute(KnownSystem.Dataverse)]
[UiOwner(CodeOwners.Prileren_Zaltezo)]
[LogicOwner(CodeOwners.Prileren_Zaltezo)]
public class MicrosoftDataverseDataConnector : DataConnectorBase, IMsalDataConnector
{
    public const string ClassName = "Microsoft Dataverse";
    public const string CategoryName = "Microsoft";

    public MicrosoftDataverseDataConnector()
    {
        // Enabled for every instance of this connector.
        UseMutableState = true;
    }

    public const string DefaultClientId = "YOUR_DATAVERSE_CLIENT_ID";

    string clientId = DefaultClientId;
    public string ClientId { get => clientId; set => clientId = value; }

    string tenant = string.Empty;
    public string Tenant { get => tenant; set => tenant = value; }

    string msalString = string.Empty;
    public string MsalString { get => msalString; set => msalString = value; }

    string userPrincipalName = string.Empty;
    public string UserPrincipalName { get => userPrincipalName; set => userPrincipalName = value; }

    DateTime? issueDate;
    public DateTime? IssueDate { get => issueDate; set => issueDate = value; }

    string? url;
    public string? Url { get => url; set => url = value; }

    /// <summary>
    /// Passed with RateLimitingPeriod to LambdaThrottle as its limit and period.
    /// </summary>
    public const int RateLimit = 4;
    public const int RateLimitingPeriod = 1000;

    /// <summary>
    /// The throttle is built on the first access to Value and then shared by all calls on this
    /// instance.
    /// </summary>
    readonly Lazy<IThrottle> throttle = new(() => new LambdaThrottle(RateLimit, RateLimitingPeriod));
    public Lazy<IThrottle> Throttle => throttle;

    /// <summary>
    /// Clears the sign-in state so WasAuthorized becomes false; Url, ClientId and Tenant stay as
    /// they are.
    /// </summary>
    public void Reset()
    {
        MsalString = string.Empty;
        UserPrincipalName = string.Empty;
        IssueDate = null;
    }

    /// <summary>
    /// Whitespace-only counts as not authorized, the same as empty.
    /// </summary>
    public bool WasAuthorized => !string.IsNullOrWhiteSpace(MsalString);

    public bool IsDefaultClientId => StringUtil.AreStringsEqualCaseInsensitive(ClientId, DefaultClientId);

    /// <summary>
    /// Url must be set before this is read; documentation leaves the scopes empty without it.
    /// Relative resolution keeps the path only up to its last slash: a base path of /api/ gives
    /// /api/user_impersonation, while /api gives /user_impersonation.
    /// </summary>
    public string[] Scopes => [$"{new Uri(new Uri(Url!), "user_impersonation").ToString()}"];

    public override void Read(XElement data)
    {
        base.Read(data);

        Url = XmlUtil.GetXAttributeValue(data, "url", true);
        // A missing attribute falls back to DefaultClientId rather than empty, so
        // IsDefaultClientId is true for such settings.
        ClientId = XmlUtil.GetXAttributeValue(data, ConstantsXml.ClientIdAtt, DefaultClientId);
        Tenant = XmlUtil.GetXAttributeValue(data, "Tenant", true);
        // The MSAL string goes through the long-value variant of the protected helper, unlike the
        // principal name.
        MsalString = data.ProtectedLongValue("MsalString", ConstantsXml.MicrosoftDataverseMsalStringAttribute);
        UserPrincipalName = data.ProtectedValue("UserPrincipalName", ConstantsXml.MicrosoftDataverseUpnAttribute);
        IssueDate = XmlUtil.GetXAttributeNullableDateTimeValue(data, ConstantsXml.MicrosoftDataverseIssueDateAttribute);
    }

    public override XElement Save(string name)
    {
        var res = base.Save(name);

        res.AddStringAttributeIfNotEmpty("url", Url);
        res.AddStringAttributeIfNotEmpty(ConstantsXml.ClientIdAtt, ClientId);
        res.AddStringAttributeIfNotEmpty("Tenant", Tenant);
        res.ProtectedLongValue("MsalString", MsalString, ConstantsXml.MicrosoftDataverseMsalStringAttribute);
        res.ProtectedValue("UserPrincipalName", UserPrincipalName, ConstantsXml.MicrosoftDataverseUpnAttribute);
        // The issue date is written only when set, as a string in
        // CommonsConstants.DefaultDateFormat; when absent, Read leaves it null.
        if (IssueDate.HasValue)
        {
            res.Add(XmlUtil.CreateAttribute(ConstantsXml.MicrosoftDataverseIssueDateAttribute, IssueDate.Value.ToString(CommonsConstants.DefaultDateFormat)));
        }
        return res;
    }

    public override DataConnectorBase Clone()
    {
        // Every setting, including the sign-in state, is copied, so a clone of an authorized
        // connector also reports WasAuthorized.
        var clone = base.Clone<MicrosoftDataverseDataConnector>();
        clone.Url = Url;
        clone.ClientId = ClientId;
        clone.Tenant = Tenant;
        clone.MsalString = MsalString;
        clone.UserPrincipalName = UserPrincipalName;
        clone.IssueDate = IssueDate;
        return clone;
    }

    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
        var table = new Documentation.Table(2);
        subsection.Items.Add(table);
        table.AddRow("Connection", "Web service");

        var clientId = ClientId;
        // The suffix is appended only to the local copy shown in the table; ClientId is left
        // unchanged.
        if (IsDefaultClientId) { clientId += CommonsConstants.CommonsArguments.DefaultAppSuffix; }
        table.AddRow("Client ID", clientId);
        table.AddRow("Tenant", Tenant);
        table.AddRow("Scopes", string.IsNullOrEmpty(Url) ? string.Empty : string.Join(", ", Scopes));
    }
}
