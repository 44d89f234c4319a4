/*
 * Holds OAuth2 client credentials and the current session token for one bot connection, and builds
 * a fresh OAuth2Configuration from them each time it is asked. Read and Save move the credentials,
 * authorization flag, access date and session token to and from XML under matching keys, and Clone
 * copies them. SaveSessionToken installs a newly issued token but keeps the previous refresh token
 * and sets a one-hour expiry when the new token lacks them. Calls made through this connector are
 * throttled by one shared, lazily built throttle per instance.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.RateLimiting;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors
{
    [DisplayName(ClassName)]
    [DataConnectorClass(ClassName, "Slack Bot connector", "", true)]
    [SystemAttribute(KnownSystem.Slack)]
    [UiOwner(global::Morph.CSContracts.CodeOwners.Prileren_Zaltezo)]
    [LogicOwner(global::Morph.CSContracts.CodeOwners.Prileren_Zaltezo)]
    public class SlackBotDataConnector : DataConnectorBase, IOAuth2DataConnector
    {
        public const string DefaultClientId = "<SLACK_CLIENT_ID>";
        public const string DefaultClientSecret = "<SLACK_CLIENT_SECRET>";
        public const string ClassName = "Slack Bot";

        public const int RateLimit = 1;
        public const int RateLimitingPeriod = 1000;
        private readonly bool m_CanAccessData = true;
        /// <summary>
        /// The throttle is built on first access to Value; ExecutionAndPublication makes concurrent
        /// first callers share one SimpleThrottle instead of each building their own.
        /// </summary>
        private readonly Lazy<IThrottle> m_Throttle = new Lazy<IThrottle>(() => new SimpleThrottle(RateLimit, RateLimitingPeriod), LazyThreadSafetyMode.ExecutionAndPublication);
        private OAuth2SessionToken m_OAuth2Session;
        private bool m_WasAuthorized;
        private DateTime? m_AccessDate;
        /// <summary>
        /// Starts from the same value IsDefaultClientId compares against, so a new connector
        /// reports the default client id until ClientId is changed or read from XML.
        /// </summary>
        private string m_ClientId = dw.alr(14897844);
        private string m_ClientSecret = dw.alr(14897814);

        public SlackBotDataConnector()
        {
        }

        public bool CanAccessData => m_CanAccessData;
        public Lazy<IThrottle> Throttle => m_Throttle;

        public bool IsOAuth2AuthType => true;

        public string ClientId { get => m_ClientId; set => m_ClientId = value; }
        public string ClientSecret { get => m_ClientSecret; set => m_ClientSecret = value; }

        public OAuth2SessionToken OAuth2Session { get => m_OAuth2Session; set => m_OAuth2Session = value; }
        public bool WasAuthorized { get => m_WasAuthorized; set => m_WasAuthorized = value; }
        public DateTime? AccessDate { get => m_AccessDate; set => m_AccessDate = value; }

        /// <summary>
        /// A new object is built on every get, so it always reflects the current ClientId and
        /// ClientSecret; the Scopes initializer adds three entries to the collection the new
        /// configuration already holds.
        /// </summary>
        public OAuth2Configuration OAuth2Configuration => new OAuth2Configuration
        {
            AuthorizationUrl = dw.alr(14897917),
            TokenUrl = dw.alr(14897960),
            ClientId = ClientId,
            ClientSecret = ClientSecret,
            DontUsePkce = false,
            RedirectUri = dw.alr(14897940),
            Scopes = { 
                dw.alr(14898039),
                dw.alr(14897995),
                dw.alr(14898012)
            }
        };

        /// <summary>
        /// Neither allowCache nor the cancellation token is used; the stored session is returned as
        /// is and is null until one is saved or read.
        /// </summary>
        public Task<OAuth2SessionToken> GetSessionToken(bool allowCache, CancellationToken token)
        {
            return Task.FromResult(this.OAuth2Session);
        }

        public OAuth2ClientConfiguration BuildOAuth2ClientConfiguration()
        {
            return new OAuth2ClientConfiguration();
        }

        /// <summary>
        /// token must not be null. The old refresh token is read before OAuth2Session is replaced,
        /// since it would be lost afterwards. Example: the stored session has refresh "R1" and the
        /// new token has none, so the new session keeps "R1"; with no expiration it gets UtcNow
        /// plus 60 minutes. The passed token object itself is modified, not a copy.
        /// </summary>
        public void SaveSessionToken(OAuth2SessionToken token)
        {
            var refreshToken = token.RefreshToken ?? this.OAuth2Session?.RefreshToken;
            this.OAuth2Session = token;
            this.OAuth2Session.RefreshToken = refreshToken;
            this.OAuth2Session.AccessTokenExpiration = token.AccessTokenExpiration ?? DateTime.UtcNow.AddMinutes(60);
        }

        public bool IsDefaultClientId => StringUtil.AreStringsEqualCaseInsensitive(ClientId, dw.alr(14897844));

        /// <summary>
        /// The base state is read first. The session is replaced only when its child element
        /// exists; otherwise any OAuth2Session already on this instance is kept.
        /// </summary>
        public override void Read(XElement data)
        {
            base.Read(data);
            ClientId = data.GetXAttributeValue(dw.alr(14719034), true);
            ClientSecret = data.GetXmlTextSecurely(dw.alr(14722214), dw.alr(14727016));
            WasAuthorized = data.GetXAttributeBoolValue(dw.alr(14722276), false);
            AccessDate = data.GetXAttributeNullableDateTimeValue(dw.alr(14722249));
            if (data.Element(dw.alr(14722266)) != null)
            {
                OAuth2Session = new OAuth2SessionToken();
                OAuth2Session.Read(data.Element(dw.alr(14722266)));
            }
        }

        /// <summary>
        /// Mirrors Read: an empty ClientId, a null AccessDate or a null session is simply omitted,
        /// which Read tolerates.
        /// </summary>
        public override XElement Save(string name)
        {
            var res = base.Save(name);
            res.AddStringAttributeIfNotEmpty(dw.alr(14719034), this.ClientId);
            res.AddXmlTextSecurely(dw.alr(14722214), this.ClientSecret, dw.alr(14727016));
            res.Add(XmlUtil.CreateAttribute(dw.alr(14722276), this.WasAuthorized));
            if (this.AccessDate.HasValue)
            {
                res.AddDateAttribute(dw.alr(14722249), this.AccessDate.Value);
            }

            if (this.OAuth2Session != null)
            {
                res.Add(this.OAuth2Session.Save(dw.alr(14722266)));
            }

            return res;
        }

        public override DataConnectorBase Clone()
        {
            // The session is cloned, so refreshing a token on the copy does not change this
            // instance's session.
            var res = base.Clone<SlackBotDataConnector>();
            res.ClientId = ClientId;
            res.ClientSecret = ClientSecret;
            res.OAuth2Session = OAuth2Session?.Clone();
            res.WasAuthorized = WasAuthorized;
            res.AccessDate = AccessDate;
            return res;
        }

        /// <summary>
        /// The client id is listed only when it differs from the default, case-insensitively.
        /// </summary>
        protected override void GenerateDocumentationOverride(Subsection subsection)
        {
            var contextTable = new Documentation.Table(2);
            subsection.Items.Add(contextTable);
            contextTable.AddRow(dw.alr(14713487), dw.alr(14769767));
            contextTable.AddRow(dw.alr(14898094), CanAccessData.BoolToYesNo());
            contextTable.AddRow(dw.alr(14725325), (!IsDefaultClientId).BoolToYesNo());
            if (!this.IsDefaultClientId)
            {
                contextTable.AddRow(dw.alr(14725416), ClientId);
            }
        }
    }
}
