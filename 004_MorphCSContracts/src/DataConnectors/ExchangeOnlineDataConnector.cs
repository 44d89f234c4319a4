/*
 * Configures an Exchange Online email connector that defaults to OAuth against the Office 365 EWS
 * endpoint and tracks whether its stored authorization follows the current or a legacy schema. The
 * authorization version, the authentication type and the presence of a stored MSAL string combine
 * into the UsesLegacyEws, HasCurrentAuthorization and HasUsableAuthorization checks.
 * EnsureAuthorizedOAuth and IsAuthorizedAsync rely on those checks. Read, Save and Clone handle
 * the same settings and touch the OAuth-only fields only when the type is OAuth. DeauthorizeAsync
 * deletes stored state and then calls Reset, which clears the token data and marks the
 * authorization current.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Morph.CSContracts.DataConnectors
{
    [DisplayName("Microsoft Exchange Online")]
    [DataConnectorClass("Email", "Email server connector", "", true)]
    [UiOwner(CodeOwners.Prileren_Zaltezo)]
    [LogicOwner(CodeOwners.Prileren_Zaltezo)]
    public class ExchangeOnlineDataConnector : ExchangeDataConnector, IMsalDataConnector
    {
        public const string DefaultClientId = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// Starts at 2, the current schema. Read replaces it with the saved value, or with 1 when
        /// the attribute is missing, so saves without the attribute count as legacy.
        /// </summary>
        private int _authorizationVersion = 2;

        public ExchangeOnlineDataConnector()
        {
            AuthenticationType = ExchangeOnlineAuthenticationType.OAuth;
            AutoDetectServerAddress = false;
            ServerAddress = "https://outlook.office365.com/EWS/Exchange.ASMX";
            Version = Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2016;
            MaxAttachmentSize = 150;
            // Read sets this again after BaseRead, so loaded connectors keep the flag on as well.
            UseMutableState = true;
        }

        public int AuthorizationVersion => _authorizationVersion;
        private void SetAuthorizationVersion(int authorizationVersion) => _authorizationVersion = authorizationVersion;

        /// <summary>
        /// Sets the version to 2 without touching the stored token, so an OAuth connector that
        /// already holds an MSAL string then reports HasCurrentAuthorization.
        /// </summary>
        public void MarkAuthorizationCurrent()
        {
            SetAuthorizationVersion(2);
        }

        private ExchangeOnlineAuthenticationType _authenticationType;
        public ExchangeOnlineAuthenticationType AuthenticationType { get => _authenticationType; set => _authenticationType = value; }

        private bool HasLegacyAuthorizationSchema => AuthorizationVersion < 2;

        /// <summary>
        /// Legacy EWS needs a version below 2 and then either Windows authentication or a stored
        /// token. For example, version 1 with OAuth and an empty MsalString gives false, so that
        /// connector is neither legacy nor current.
        /// </summary>
        public bool UsesLegacyEws => HasLegacyAuthorizationSchema && (AuthenticationType == ExchangeOnlineAuthenticationType.WindowsIntegrated || WasAuthorized);

        public bool RequiresReauthorization => UsesLegacyEws;
        /// <summary>
        /// All three must hold: version 2, OAuth and a non-blank MsalString, so a
        /// Windows-integrated connector is never current.
        /// </summary>
        public bool HasCurrentAuthorization => AuthorizationVersion == 2 && AuthenticationType == ExchangeOnlineAuthenticationType.OAuth && WasAuthorized;
        public bool HasUsableAuthorization => UsesLegacyEws || HasCurrentAuthorization;


        private bool _useEwsIdOverGraphId = false;
        public bool UseEwsIdOverGraphId { get => _useEwsIdOverGraphId; set => _useEwsIdOverGraphId = value; }

        /// <summary>
        /// The getter is derived from AuthenticationType, and any assignment throws, so callers
        /// must change AuthenticationType instead.
        /// </summary>
        public override bool UseWindowsCredentials { get => AuthenticationType == ExchangeOnlineAuthenticationType.WindowsIntegrated; set => throw new System.InvalidOperationException("To use Integrated Windows Authentication set AuthenticationType = ExchangeOnlineAuthenticationType.WindowsIntegrated"); }

        /// <summary>
        /// New instances start with SharedClientId. Read may replace it with LegacyDefaultClientId
        /// for version-1 saves.
        /// </summary>
        private string _clientId = SharedClientId;
        public string ClientId { get => _clientId; set => _clientId = value; }

        private string _tenant = string.Empty;
        public string Tenant { get => _tenant; set => _tenant = value; }

        private string _msalString = string.Empty;
        public string MsalString { get => _msalString; set => _msalString = value; }

        private string _userPrincipalName = string.Empty;
        public string UserPrincipalName { get => _userPrincipalName; set => _userPrincipalName = value; }

        private System.DateTime? _issueDate;
        public System.DateTime? IssueDate { get => _issueDate; set => _issueDate = value; }

        public bool IsDefaultClientId
        {
            // A case-insensitive match against either built-in id, so both the shared and the
            // legacy id are labelled default in the documentation.
            get => _clientId.AreStringsEqualCaseInsensitive(SharedClientId) || _clientId.AreStringsEqualCaseInsensitive(LegacyDefaultClientId);
        }

        // "Mail" group
        private bool _mailReadWrite = true;
        /// <summary>
        /// Read-write and send start on and the shared-mailbox scopes start off. Read instead
        /// defaults the shared ones to UseCustomMailbox.
        /// </summary>
        public bool ScopeMailReadWrite { get => _mailReadWrite; set => _mailReadWrite = value; }

        private bool _mailSend = true;
        public bool ScopeMailSend { get => _mailSend; set => _mailSend = value; }

        private bool _mailReadWriteShared = false;
        public bool ScopeMailReadWriteShared { get => _mailReadWriteShared; set => _mailReadWriteShared = value; }

        private bool _mailSendShared = false;
        public bool ScopeMailSendShared { get => _mailSendShared; set => _mailSendShared = value; }

        public void Reset()
        {
            // Captured before the clearing below, because an empty MsalString and forced OAuth
            // would make UsesLegacyEws false afterwards.
            bool usedLegacyEws = UsesLegacyEws;
            MsalString = string.Empty;
            UserPrincipalName = string.Empty;
            IssueDate = null;
            AuthenticationType = ExchangeOnlineAuthenticationType.OAuth;

            // Only the legacy default is swapped for the shared id; any other client id survives
            // the reset.
            if (_clientId.AreStringsEqualCaseInsensitive(LegacyDefaultClientId))
            {
                _clientId = SharedClientId;
            }

            SetAuthorizationVersion(2);
            if (usedLegacyEws)
            {
                // A connector that used legacy EWS switches to EWS item ids after the reset;
                // otherwise the flag keeps its value.
                UseEwsIdOverGraphId = true;
            }
        }

        public bool WasAuthorized => !string.IsNullOrWhiteSpace(MsalString);

        /// <summary>
        /// The checks run in order, so the first failure decides the message: Windows
        /// authentication, then legacy EWS, then a missing token. With version 2 and OAuth,
        /// RequiresReauthorization is false, so only the token check can fail.
        /// </summary>
        public void EnsureAuthorizedOAuth()
        {
            if (AuthenticationType != ExchangeOnlineAuthenticationType.OAuth)
            {
                throw new System.Exception("Exchange connector authentication type is \"Windows Integrated Authentication\".");
            }

            if (RequiresReauthorization)
            {
                throw new System.Exception("This Exchange connector uses a legacy EWS authorization. Please re-authorize it (Authorize) first to use Microsoft Graph Model API.");
            }

            if (WasAuthorized == false)
            {
                throw new System.Exception("Exchange connector isn't authorized. Please Authorize first.");
            }
        }

        public string[] Scopes
        {
            get
            {
                // The two base scopes are always present and each enabled mail flag appends one
                // more. A new connector therefore yields four entries: two base plus read-write
                // and send.
                List<string> result = new List<string>() { GraphScopeMicrosoftGraph, GraphScopeEmail };
                if (ScopeMailReadWrite)
                {
                    result.Add(GraphScopeMailReadWrite);
                }
                if (ScopeMailSend)
                {
                    result.Add(GraphScopeMailSend);
                }
                if (ScopeMailReadWriteShared)
                {
                    result.Add(GraphScopeMailReadWriteShared);
                }
                if (ScopeMailSendShared)
                {
                    result.Add(GraphScopeMailSendShared);
                }

                return result.ToArray();
            }
        }

        public override void Read(XElement data)
        {
            BaseRead(data);

            UseMutableState = true;
            // A missing attribute yields 1, and the client id fallback below depends on this
            // value, so the version must be read first.
            SetAuthorizationVersion(data.GetXAttributeIntValue($"AuthorizationVersion", 1));
            AuthenticationType = data.GetXAttributeEnumValue("auth", ExchangeOnlineAuthenticationType.OAuth);
            // The OAuth fields are read only for OAuth, matching Save, which writes them only
            // then. Otherwise they keep their current values.
            if (AuthenticationType == ExchangeOnlineAuthenticationType.OAuth)
            {
                // With no msal_app attribute, a version-1 save falls back to the legacy default id
                // and a version-2 save to the shared id.
                string defaultClientIdValue = AuthorizationVersion < 2
                    ? LegacyDefaultClientId
                    : SharedClientId;
                ClientId = data.GetXAttributeValue("msal_app", defaultClientIdValue);
                Tenant = data.GetXAttributeValue("tenantV2", dft: true, dbNull: false);
                MsalString = data.trs("t", "17.10");
                UserPrincipalName = data.trs3("nm", "266.1");
                IssueDate = data.GetXAttributeNullableDateTimeValue("dt");
            }

            UseCustomMailbox = data.GetXAttributeBoolValue("custombx", false);
            if (UseCustomMailbox)
            {
                Mailbox = data.GetXAttributeValue("mailbox", dft: true, dbNull: false);
            }

            UseEwsIdOverGraphId = data.GetXAttributeBoolValue("useewsid", false);
            ScopeMailReadWrite = data.GetXAttributeBoolValue("scmr", true); ;
            ScopeMailSend = data.GetXAttributeBoolValue("scms", true);
            // For saves without these attributes, the shared scopes are enabled exactly when a
            // custom mailbox is configured.
            ScopeMailReadWriteShared = data.GetXAttributeBoolValue("scmrs", UseCustomMailbox);
            ScopeMailSendShared = data.GetXAttributeBoolValue("scmss", UseCustomMailbox);
        }

        public override XElement Save(string name)
        {
            XElement elem = BaseSave(name);

            // The version is always written, so a reload keeps this schema rather than falling
            // back to 1.
            elem.Add(XmlUtil.CreateAttribute("AuthorizationVersion", AuthorizationVersion));
            elem.Add(XmlUtil.CreateAttribute("auth", AuthenticationType));
            if (AuthenticationType == ExchangeOnlineAuthenticationType.OAuth)
            {
                elem.AddStringAttributeIfNotEmpty("msal_app", ClientId, false);
                elem.AddStringAttributeIfNotEmpty("tenantV2", Tenant, false);
                elem.trs("t", MsalString, "17.255");
                elem.trs3("nm", UserPrincipalName, "266.255");
                if (IssueDate != null)
                {
                    // Written with the "u" universal sortable format string, and skipped entirely
                    // when null, so Read gets no dt attribute.
                    elem.Add(XmlUtil.CreateAttribute("dt", IssueDate.Value.ToString("u")));
                }
            }

            elem.Add(XmlUtil.CreateAttribute("custombx", UseCustomMailbox));
            // The mailbox is written only with custombx true, mirroring Read, which reads it only
            // in that case.
            if (UseCustomMailbox)
            {
                elem.AddStringAttributeIfNotEmpty("mailbox", Mailbox, false);
            }

            elem.Add(XmlUtil.CreateAttribute("useewsid", UseEwsIdOverGraphId));

            elem.Add(
                XmlUtil.CreateAttribute("scmr", ScopeMailReadWrite),
                XmlUtil.CreateAttribute("scms", ScopeMailSend),
                XmlUtil.CreateAttribute("scmrs", ScopeMailReadWriteShared),
                XmlUtil.CreateAttribute("scmss", ScopeMailSendShared));

            return elem;
        }

        public override DataConnectorBase Clone()
        {
            // Clone<T> is followed by explicit copies of the settings this class adds. The token
            // fields are copied here only for OAuth.
            var dupe = Clone<ExchangeOnlineDataConnector>();

            dupe.SetAuthorizationVersion(AuthorizationVersion);
            dupe.AuthenticationType = AuthenticationType;
            if (AuthenticationType == ExchangeOnlineAuthenticationType.OAuth)
            {
                dupe.ClientId = ClientId;
                dupe.Tenant = Tenant;
                dupe.MsalString = MsalString;
                dupe.UserPrincipalName = UserPrincipalName;
                dupe.IssueDate = IssueDate;
            }

            dupe.UseCustomMailbox = UseCustomMailbox;
            dupe.UseEwsIdOverGraphId = UseEwsIdOverGraphId;
            dupe.Mailbox = Mailbox;
            dupe.MaxAttachmentSize = MaxAttachmentSize;
            dupe.ScopeMailReadWrite = ScopeMailReadWrite;
            dupe.ScopeMailSend = ScopeMailSend;
            dupe.ScopeMailReadWriteShared = ScopeMailReadWriteShared;
            dupe.ScopeMailSendShared = ScopeMailSendShared;

            return dupe;
        }

        /// <summary>
        /// True only for OAuth, so DeauthorizeAsync does nothing for Windows authentication.
        /// </summary>
        public override bool ShouldDeauthOnClone => AuthenticationType == ExchangeOnlineAuthenticationType.OAuth;

        public override async Task DeauthorizeAsync(CancellationToken token)
        {
            if (ShouldDeauthOnClone == true)
            {
                // Reset runs only after the state deletion completes. A cancellation or exception
                // in that await leaves the token fields untouched.
                await DeleteStateAsync(token).ConfigureAwait(false);

                Reset();
            }
        }

        public override Task<bool> IsAuthorizedAsync(CancellationToken token)
        {
            // Answered from the stored fields alone, with no call to the server, so an expired
            // token still counts as usable.
            return Task.FromResult(HasUsableAuthorization);
        }

        protected override void GenerateDocumentationOverride(Documentation.Subsection subsection)
        {
            Documentation.Table table = new Documentation.Table(2);
            subsection.Items.Add(table);

            table.AddRow("Connector", "Microsoft Exchange Online");
            table.AddRow("Authentication Type", EnumUtil.GetEnumDescription(AuthenticationType));
            if (AuthenticationType == ExchangeOnlineAuthenticationType.OAuth)
            {
                string clientId = ClientId;
                // Built-in ids get the suffix so readers can tell them apart from a custom
                // registration.
                if (IsDefaultClientId)
                {
                    clientId += " (default)";
                }
                table.AddRow("Client ID", clientId);
                table.AddRow("tenantV2", Tenant);
                table.AddRow("API Scopes (Permissions)", string.Join(", ", Scopes));
            }
            else
            {
                table.AddRow("Authentication Type", "Current user (Windows Authentication)");
            }
            // Without a custom mailbox, the documentation shows the current user.
            table.AddRow("mailbox", UseCustomMailbox ? Mailbox : "(current user)");
        }
    }
}
