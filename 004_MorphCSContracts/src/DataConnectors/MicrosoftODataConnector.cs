/*
 * Holds the settings of an OData connector that signs in with a client ID, tenant and scopes, plus
 * the sign-in state it keeps afterwards: MsalString, UserPrincipalName and IssueDate. Read and
 * Save move these values between the object and an XML element, storing MsalString and
 * UserPrincipalName through salted attributes, and Clone copies them to a new instance.
 * WasAuthorized depends only on MsalString, and Reset clears all three sign-in values together so
 * the connector reads as not authorized. A lazily built throttle limits how often calls through
 * this connector may run.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.RateLimiting;
using Morph.CSContracts.Util;
using System;
using System.Xml.Linq;
using Oops = Morph.CSContracts.Constants.Oops;

namespace Morph.CSContracts.DataConnectors
{
    [DisplayName("Microsoft Graph OData")]
    [DataConnectorClass(ClassName, "Microsoft OData connector", CategoryName, isEditable: true)]
    [SystemAttribute(KnownSystem.OData)]
    [UiOwner(CodeOwners.Eugene_Zaltezo)]
    [LogicOwner(CodeOwners.Eugene_Zaltezo)]
    public class MicrosoftODataConnector : DataConnectorBase, IMsalDataConnector
    {
        public const string ClassName = "Microsoft OData";

        public const string CategoryName = "Microsoft";

        public const string DefaultClientId = "00000000-0000-0000-0000-000000000000";

        /// <summary>
        /// Starts at the same constant that Read falls back to and IsDefaultClientId compares
        /// against, so a new connector counts as using the default client ID.
        /// </summary>
        private string _clientId = Oops._14895839acf8445817033ff0592a1c33;
        private string _tenant = string.Empty;
        
        private string msalString = string.Empty;
        private string userPrincipalName = string.Empty;
        private DateTime? issueDate;

        /// <summary>
        /// The client ID associated with this connector. Client IDs are used to identify the application using the OAuth API.
        /// Example: The OAuth consent screen might say CLIENT_NAME wants to access your account.
        /// This would be the header above the permissions that the client requests.
        /// </summary>
        public string ClientId
        {
            get => _clientId;
            set
            {
                _clientId = value;
            }
        }

        public string Tenant
        {
            get => _tenant;
            set => _tenant = value;
        }

        /// <summary>
        /// The base URL for the service that the connector uses to connect to the API.
        /// </summary>
        public string BaseUrl => Oops._14895882093e6a6ada1fe2ee6a4b30b8;

        public string MsalString
        {
            get => msalString;
            set => msalString = value;
        }

        public string UserPrincipalName
        {
            get { return userPrincipalName; }
            set { userPrincipalName = value; }
        }

        public DateTime? IssueDate
        {
            get { return issueDate; }
            set { issueDate = value; }
        }

        public const int RateLimit = 4;
        public const int RateLimitingPeriod = 1000;

        /// <summary>
        /// Built on first access to Value and reused after that; ExecutionAndPublication lets only
        /// one thread run the factory, so concurrent first callers all get the same throttle, sized
        /// from RateLimitingPeriod and RateLimit.
        /// </summary>
        private readonly Lazy<IThrottle> _throttle = new Lazy<IThrottle>(() =>
            new SlidingWindowThrottle(RateLimitingPeriod, RateLimit), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
        public Lazy<IThrottle> Throttle => _throttle;

        /// <summary>
        /// Clears the sign-in state but keeps ClientId and Tenant, so WasAuthorized becomes false
        /// and a new sign-in is needed; a whitespace-only MsalString also counts as not authorized.
        /// </summary>
        public void Reset()
        {
            MsalString = string.Empty;
            UserPrincipalName = string.Empty;
            IssueDate = null;
        }

        public bool WasAuthorized => !string.IsNullOrWhiteSpace(MsalString);
        /// <summary>
        /// The comparison ignores case, so the default value in other letter casing still counts as
        /// the default.
        /// </summary>
        public bool IsDefaultClientId => StringUtil.AreStringsEqualCaseInsensitive(ClientId, Oops._14895839acf8445817033ff0592a1c33);

        public string[] Scopes => new[] { Oops._1471456116ff47c31707684a87361ec };

        public MicrosoftODataConnector()
        {
            UseMutableState = true;
        }

        public override void Read(XElement data)
        {
            base.Read(data);

            // A missing client ID attribute yields the default constant, while Tenant is read with
            // no fallback given. The salted reads take the same salt constants that Save passes,
            // so the two must change together or stored values will not read back.
            ClientId = XmlUtil.GetXAttributeValue(data, Oops._14719034ba3e41bd236beae8f2dd79e8, Oops._14895839acf8445817033ff0592a1c33);
            Tenant = XmlUtil.GetXAttributeValue(data, Oops._147189855b92214a31813336e11bcd4);
            MsalString = XmlUtil.GetXAttributeLongSaltValue(data, Oops._1471908098893426165f2d579360398, Oops._14895985ba616079c36f13e64b639d34);
            UserPrincipalName = XmlUtil.GetXAttributeSaltValue(data, Oops._14719140d4d44ba71e169340e51a99ce, Oops._14895964be0e2438168d13d1bde6362f);
            IssueDate = XmlUtil.GetXAttributeNullableDateTimeValue(data, Oops._147192079020d169b67c69725677c1ce);
        }

        public override XElement Save(string name)
        {
            var element = base.Save(name);

            XmlUtil.AddStringAttributeIfNotEmpty(element, Oops._14719034ba3e41bd236beae8f2dd79e8, ClientId);
            XmlUtil.AddStringAttributeIfNotEmpty(element, Oops._147189855b92214a31813336e11bcd4, Tenant);

            // Empty values are skipped rather than written as empty attributes, and MsalString
            // goes through the long-string variant of the salted writer.
            XmlUtil.AddLongStringAttributeSaltIfNotEmpty(element, Oops._1471908098893426165f2d579360398, MsalString, Oops._14895985ba616079c36f13e64b639d34);
            XmlUtil.AddStringAttributeSaltIfNotEmpty(element, Oops._14719140d4d44ba71e169340e51a99ce, UserPrincipalName, Oops._14895964be0e2438168d13d1bde6362f);

            // IssueDate is written only when it has a value, formatted with a fixed format string.
            if (IssueDate != null)
                element.Add(XmlUtil.CreateAttribute(Oops._147192079020d169b67c69725677c1ce, IssueDate.Value.ToString(Oops._1478977697ff54e53299342eee471a76)));

            return element;
        }

        public override DataConnectorBase Clone()
        {
            var result = Clone<MicrosoftODataConnector>();

            result.ClientId = ClientId;
            result.Tenant = Tenant;
            result.MsalString = MsalString;
            result.UserPrincipalName = UserPrincipalName;
            result.IssueDate = IssueDate;

            return result;
        }

        protected override void GenerateDocumentationOverride(Subsection subsection)
        {
            var table = new Documentation.Table(2);
            subsection.Items.Add(table);

            table.AddRow(Oops._1471348759a471d26fb9535aa4b6b3, Oops._1476976701f49397d24b337a291cb75);

            // Works on a local copy so the suffix added for the default client ID shows up only in
            // the documentation row, never in ClientId itself.
            var clientId = ClientId;
            if (IsDefaultClientId)
                clientId += Oops._14719279d062b0e7500de210b595e677;
            table.AddRow(Oops._147194174f8ec947f7fc80791df9b72b, clientId);
            table.AddRow(Oops._147189855b92214a31813336e11bcd4, Tenant);
            table.AddRow(Oops._1471938387cd113e9b0006513e4ac1e7, String.Join(" ", Scopes));
        }
    }
}
