using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors;

/// <summary>
/// Represents a connector for Power BI, for publishing Data Services to Microsoft Power BI.</summary>
[DisplayName("Power BI")]
[DataConnectorClass(ClassName, "Power BI connector", CategoryName, true)]
[SystemAttribute(KnownSystem.PowerBi)]
public class PowerBiDataConnector : DataConnectorBase, IMsalDataConnector
{
    public const string ClassName = "Power BI";
    public const string CategoryName = "Microsoft";

    public const string DefaultClientId = "YOUR_POWERBI_CLIENT_ID";
    /// <summary>
    /// Interactive sign-in asks for named delegated permissions. The application flow uses
    /// .default, which requests the permissions already granted to the app registration.
    /// </summary>
    public static readonly string[] DefaultInteractiveScopes = { "https://analysis.windows.net/powerbi/api/Dataset.ReadWrite.All" };
    public static readonly string[] DefaultClientflowScopes = { "https://analysis.windows.net/powerbi/api/.default" };

    private string _clientId = DefaultClientId;
    /// <summary>
    /// This field has no initializer, so the secret starts null while the other strings start
    /// empty. The checks below use IsNullOrWhiteSpace, which accepts both.
    /// </summary>
    private string _clientSecret;
    private string _tenant = String.Empty;

    private string _accessToken = String.Empty;
    private PowerBiAuthFlow _authorizationFlow;

    /// <summary>
    /// Always true: this value is never read from or written to saved data, and Clone cannot set
    /// it.
    /// </summary>
    private readonly bool _datasetReadWriteAll = true;
    private bool _workspaceReadAll;
    private bool _dataflowReadWriteAll;
    private bool _reportReadAll;
    private bool _dashboardReadAll;

    private string _msal = string.Empty;
    private string _upn = string.Empty;
    private DateTime? _issueDateUtc;

    public PowerBiDataConnector()
    {
        // all access to state has to use property accessors in this class,
        // because the state will be restored from the "new" instance of this class,
        // stored in DsProcessState.TaskConfiguration:

        this.UseMutableState = true;
    }

    /// <summary>
    /// Gets or sets the Application (client) ID, issued by the Azure AD when the app was registered in the Azure Portal.
    /// </summary>
    public string ClientId
    {
        get => _clientId;
        set => _clientId = value;
    }

    /// <summary>
    /// Gets or sets the client secret of the app, issued by the Azure AD when the app was registered in the Azure Portal.
    /// </summary>
    public string ClientSecret
    {
        get => _clientSecret;
        set => _clientSecret = value;
    }

    /// <summary>
    /// Gets or sets the Azure AD tenant ID.
    /// </summary>
    public string Tenant
    {
        get => _tenant;
        set => _tenant = value;
    }

    /// <summary>
    /// Gets or sets the access token. Used for ad-hoc testing with an access token copied from the Azure Portal.
    /// </summary>
    public string AccessToken
    {
        get => _accessToken;
        set => _accessToken = value;
    }

    /// <summary>
    /// Gets or sets the authorization flow to use for acquiring an access token.
    /// Can be either Interactive (user is prompted to interactively login to their Microsoft account, aka user flow) 
    /// or Application (flow using an application secret, no user interactions).
    /// </summary>
    public PowerBiAuthFlow AuthorizationFlow
    {
        get => _authorizationFlow; set => _authorizationFlow = value;
    }

    /// <summary>
    /// Gets whether datasets in workspaces can be read/written to. This permission flag is always true.
    /// </summary>
    public bool DatasetReadWriteAll
    {
        get { return _datasetReadWriteAll; }
    }

    /// <summary>
    /// Gets or sets whether workspaces can be read.
    /// </summary>
    public bool WorkspaceReadAll
    {
        get => _workspaceReadAll; set => _workspaceReadAll = value;
    }

    /// <summary>
    /// Gets or sets whether dataflows can be read/written to.
    /// </summary>
    public bool DataflowReadWriteAll
    {
        get => _dataflowReadWriteAll; set => _dataflowReadWriteAll = value;
    }

    /// <summary>
    /// Gets or sets whether reports can be read.
    /// </summary>
    public bool ReportReadAll
    {
        get => _reportReadAll; set => _reportReadAll = value;
    }


    /// <summary>
    /// Gets or sets whether dashboards can be read.
    /// </summary>
    public bool DashboardReadAll
    {
        get => _dashboardReadAll; set => _dashboardReadAll = value;
    }

    /// <summary>
    /// Gets or sets the state of the MSAL (Microsoft Authentication Library) authentication manager,
    /// used during interactive authentication.
    /// </summary>
    public string MsalString
    {
        get => _msal; set => _msal = value;
    }

    /// <summary>
    /// Gets or sets the user principal name (UPN) of the last time the user authenticated interactively.
    /// </summary>
    public string UserPrincipalName
    {
        get => _upn; set => _upn = value;
    }

    /// <summary>
    /// Gets or sets the date of the last successful interactive authentication, in UTC.
    /// </summary>
    public DateTime? IssueDate { get => _issueDateUtc; set => _issueDateUtc = value; }

    /// <summary>
    /// Resets the stored authentication state MSAL string, UPN, issue date, and access token.
    /// </summary>
    public void Reset()
    {
        // Only the signed-in state is cleared; client id, secret, tenant, flow and permission
        // flags stay as set.
        this.MsalString = string.Empty;
        this.UserPrincipalName = string.Empty;
        this.AccessToken = string.Empty;
        this.IssueDate = null;
    }

    /// <summary>
    /// Gets whether a given authorization flow can be used based on available settings.
    /// Which parameters must be configured depends on the flow used.
    /// </summary>
    public bool WasAuthorizedForFlow(PowerBiAuthFlow flow)
    {
        // This only checks that the needed values are present, not that they work. DefaultClientId
        // is non-blank, so it passes the ApplicationSecret check. Any other flow value gives
        // false.
        switch (flow)
        {
            case PowerBiAuthFlow.Interactive:
                return !String.IsNullOrWhiteSpace(MsalString); // check for interactive flow before recommending

            case PowerBiAuthFlow.ApplicationSecret:
                return !string.IsNullOrWhiteSpace(ClientId)
                       && !string.IsNullOrWhiteSpace(ClientSecret)
                       && !string.IsNullOrWhiteSpace(Tenant);

            default:
                return false;
        }
    }

    /// <summary>
    /// Gets true if all parameters required for the authorization flow to work are available.
    /// </summary>
    public bool WasAuthorized => this.WasAuthorizedForFlow(AuthorizationFlow);

    /// <summary>
    /// Gets whether the connector is using the default ClientId value.
    /// </summary>
    public bool IsDefaultClientId => StringUtil.AreStringsEqualCaseInsensitive(ClientId, DefaultClientId);

    /// <summary>
    /// Gets the OAuth 2.0 scopes to request for a user for this connector.
    /// </summary>
    public string[] Scopes
    {
        get
        {
            // The application flow ignores the permission flags and returns the shared static
            // array, which callers must not modify.
            if (this.AuthorizationFlow == PowerBiAuthFlow.ApplicationSecret)
            {
                return DefaultClientflowScopes;
            }
            else
            {
                // A new list is built on each call, always starting with Dataset.ReadWrite.All to
                // match DatasetReadWriteAll. E.g. with WorkspaceReadAll and ReportReadAll set, the
                // result holds three scopes in that order.
                List<string> scopes = new List<string>() { DefaultInteractiveScopes[0] };
                if (this.WorkspaceReadAll)
                {
                    scopes.Add(@"https://analysis.windows.net/powerbi/api/Workspace.Read.All");
                }

                if (this.DataflowReadWriteAll)
                {
                    scopes.Add(@"https://analysis.windows.net/powerbi/api/Dataflow.ReadWrite.All");
                }

                if (this.ReportReadAll)
                {
                    scopes.Add(@"https://analysis.windows.net/powerbi/api/Report.Read.All");
                }

                if (this.DashboardReadAll)
                {
                    scopes.Add(@"https://analysis.windows.net/powerbi/api/Dashboard.Read.All");
                }

                return scopes.ToArray();
            }
        }
    }

    #region I/O

    /// <inheritdoc />
    public override void Read(XElement data)
    {
        base.Read(data);

        // A missing ClientId attribute yields DefaultClientId.
        this.ClientId = XmlUtil.GetXAttributeValue(data, "ClientId", DefaultClientId);
        // ClientSecret and MsalString use the legacy-aware pair of methods in both Read and Save.
        // Each value has to be read the same way it is written.
        this.ClientSecret = XmlUtil.GetDecryptedOrLegacyString(data, "ClientSecret", String.Empty);
        this.Tenant = XmlUtil.GetXAttributeValue(data, "Tenant", true);

        // Data without a flow attribute is treated as interactive sign-in.
        this.AuthorizationFlow = XmlUtil.GetXAttributeEnumValue<PowerBiAuthFlow>(data, "AuthorizationFlow", PowerBiAuthFlow.Interactive);
        this.WorkspaceReadAll = XmlUtil.GetXAttributeBoolValue(data, "WorkspaceReadAll", false);
        this.DataflowReadWriteAll = XmlUtil.GetXAttributeBoolValue(data, "DataflowReadWriteAll", false);
        this.ReportReadAll = XmlUtil.GetXAttributeBoolValue(data, "ReportReadAll", false);
        this.DashboardReadAll = XmlUtil.GetXAttributeBoolValue(data, "DashboardReadAll", false);

        this.MsalString = XmlUtil.GetDecryptedOrLegacyString(data, "MsalString", String.Empty);
        this.UserPrincipalName = XmlUtil.GetDecryptedString(data, "UserPrincipalName", String.Empty);
        this.AccessToken = XmlUtil.GetDecryptedString(data, "AccessToken", String.Empty);
        // Save writes this in the round-trip "o" format, which keeps the UTC kind when the value
        // is UTC.
        this.IssueDate = XmlUtil.GetXAttributeNullableDateTimeValue(data, "IssueDate");
    }

    /// <inheritdoc />
    public override XElement Save(string name)
    {
        XElement result = base.Save(name);

        XmlUtil.AddStringAttributeIfNotEmpty(result, "ClientId", this.ClientId);
        XmlUtil.AddStringAttributeIfNotEmpty(result, "Tenant", this.Tenant);

        result.Add(XmlUtil.CreateAttribute("WorkspaceReadAll", this.WorkspaceReadAll),
            XmlUtil.CreateAttribute("DataflowReadWriteAll", this.DataflowReadWriteAll),
            XmlUtil.CreateAttribute("ReportReadAll", this.ReportReadAll),
            XmlUtil.CreateAttribute("DashboardReadAll", this.DashboardReadAll));

        result.Add(XmlUtil.CreateAttribute("AuthorizationFlow", this.AuthorizationFlow));

        XmlUtil.AddEncryptedOrLegacyStringElement(result, "MsalString", this.MsalString, String.Empty);
        XmlUtil.AddEncryptedStringElement(result, "UserPrincipalName", this.UserPrincipalName, String.Empty);
        XmlUtil.AddEncryptedStringElement(result, "AccessToken", this.AccessToken, String.Empty);
        XmlUtil.AddEncryptedOrLegacyStringElement(result, "ClientSecret", this.ClientSecret, String.Empty);
        if (this.IssueDate.HasValue)
            result.Add(XmlUtil.CreateAttribute("IssueDate", this.IssueDate.Value.ToString("o")));

        return result;
    }

    /// <inheritdoc />
    public override DataConnectorBase Clone()
    {
        // DatasetReadWriteAll is not copied because it is read-only and always true. Every other
        // setting must be copied, or the copy loses it.
        PowerBiDataConnector result = base.Clone<PowerBiDataConnector>();
        result.ClientId = this.ClientId;
        result.ClientSecret = this.ClientSecret;
        result.Tenant = this.Tenant;
        result.WorkspaceReadAll = this.WorkspaceReadAll;
        result.DataflowReadWriteAll = this.DataflowReadWriteAll;
        result.ReportReadAll = this.ReportReadAll;
        result.DashboardReadAll = this.DashboardReadAll;
        result.MsalString = this.MsalString;
        result.UserPrincipalName = this.UserPrincipalName;
        result.IssueDate = this.IssueDate;
        result.AccessToken = this.AccessToken;
        result.AuthorizationFlow = this.AuthorizationFlow;
        return result;
    }

    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
        Documentation.Table table = new Documentation.Table(2);
        subsection.Items.Add(table);

        table.AddRow("Setting", "Value");

        // The secret, access token and MSAL state never appear in the table.
        string clientId = this.ClientId;
        if (this.IsDefaultClientId)
        {
            clientId += " (default connector Client Id)";
        }

        table.AddRow("Client Id", clientId);
        table.AddRow("Tenant", this.Tenant);

        // The permission names listed here mirror the scopes built by Scopes, so a new flag must
        // be added to both.
        if (this.AuthorizationFlow == PowerBiAuthFlow.Interactive)
        {
            string s = "Dataset.ReadWrite.All";

            if (this.WorkspaceReadAll)
                s += ", Workspace.Read.All";
            if (this.DataflowReadWriteAll)
                s += ", Dataflow.ReadWrite.All";
            if (this.ReportReadAll)
                s += ", Report.Read.All";
            if (this.DashboardReadAll)
                s += ", Dashboard.Read.All";

            table.AddRow("Permissions", s);
        }
        else
        {
            table.AddRow("Permissions", "User-based authorization");
        }
    }

    #endregion
}
