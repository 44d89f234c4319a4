using Morph.CSContracts.Documentation;
using System;
using System.Collections.Specialized;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Util;
using Morph.CSContracts.RateLimiting;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.OAuth2;

namespace Morph.CSContracts.DataConnectors
{
	/// <summary>
	/// A ServiceNow data connector.
	/// 
	/// Supports both OAuth2 authentication and Basic authentication.
	/// 
	/// Authentication:
	/// - OAuth2 Authorization Code: Uses standard OAuth2 flow with /oauth_auth.do and /oauth_token.do endpoints
	/// - Basic Auth: Direct username/password authentication
	/// </summary>
	[DisplayName(ClassName), DataConnectorClass(ClassName, "ServiceNow connector", "", true)]
	[Capabilities.System(KnownSystem.ServiceNow)]
	public partial class ServiceNowDataConnector : DataConnectorBase, IOAuth2DataConnector
	{
		public const string ClassName = "ServiceNow";

		private OAuth2SessionToken _oauth2Token;
		private bool _wasAuthorized;
		private DateTime? _accessDate;

		private readonly Lazy<IThrottle> _throttle = new Lazy<IThrottle>(() => new NullThrottle());
		
		private string _instanceUrl = string.Empty;
		private ServiceNowAuthenticationType _authenticationType = ServiceNowAuthenticationType.Basic;
		private string _username = string.Empty;
		private string _userPassword = string.Empty;
		private string _clientId = string.Empty;
		private string _clientSecret = string.Empty;
		private StringCollection _scopes = new StringCollection();
		private string _redirectUri = DefaultConfigurationValues.DefaultRedirectUri;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ServiceNowDataConnector() : base()
		{
			// Mutable state is turned on so session tokens can be kept between invocations through
			// the helper used in GetSessionToken and SaveSessionTokenAsync.
			UseMutableState = true;
		}

		public Lazy<IThrottle> Throttle => _throttle;

		/// <summary>
		/// The ServiceNow instance URL (e.g., https://dev12345.service-now.com).
		/// </summary>
		[DisplayName("InstanceUrl", "Instance URL")]
		public string InstanceUrl
		{
			get => _instanceUrl;
			set => _instanceUrl = value;
		}

		/// <summary>
		/// The type of authentication to use.
		/// </summary>
		[DisplayName(XmlConstants.AuthenticationTypeAttrib, "Authentication Type", "OAuth2 for Production, Basic for Test instances")]
		public ServiceNowAuthenticationType AuthenticationType
		{
			get => _authenticationType;
			set => _authenticationType = value;
		}

		/// <summary>
		/// The username for Basic authentication.
		/// </summary>
		[DisplayName("Username", "Username (for Basic Authentication)")]
		public string Username
		{
			get => _username;
			set => _username = value;
		}

		/// <summary>
		/// The user password for Basic authentication.
		/// </summary>
		[DisplayName("UserPassword", [PropertyControlTypes.Password], hideTypedText: true, "Password (for Basic Authentication)")]
		public string UserPassword
		{
			get => _userPassword;
			set => _userPassword = value;
		}

		/// <summary>
		/// The OAuth client id.
		/// </summary>
		[DisplayName(XmlConstants.ClientIdAttrib, "Client Id (for OAuth-based auth types)")]
		public string ClientId
		{
			get => _clientId;
			set => _clientId = value;
		}

		/// <summary>
		/// The OAuth client secret.
		/// </summary>
		[DisplayName(XmlConstants.ClientSecretAttrib, [PropertyControlTypes.Password], hideTypedText: true, "Client Secret (for OAuth-based auth types)")]
		public string ClientSecret
		{
			get => _clientSecret;
			set => _clientSecret = value;
		}

		/// <summary>
		/// The OAuth scopes.
		/// </summary>
		[DisplayName(XmlConstants.ScopesCollection, "Scopes (for OAuth-based auth types)")]
		public StringCollection Scopes
		{
			get => _scopes;
			set => _scopes = value;
		}

		/// <summary>
		/// The OAuth redirect URL.
		/// </summary>
		[DisplayName(XmlConstants.RedirectUriAttrib, "Redirect URI (for ServiceNow Authorization Code flow)")]
		public string RedirectUri
		{
			get => _redirectUri;
			set => _redirectUri = value;
		}

		/// <summary>
		/// The most recently saved OAuth session token.
		/// </summary>
		[DisplayName("OAuth2Session", "OAuth Session Token")]
		public OAuth2SessionToken OAuth2Session
		{
			get => _oauth2Token;
			set => _oauth2Token = value;
		}

		/// <summary>
		/// Do not use! Legacy flag maintained for backward compatability reasons.
		/// Is true if an interactive OAuth user login was already performed in the past.
		/// </summary>
		[DisplayName(XmlConstants.WasAuthorizedAttrib, "Access Token Was Authorized (Legacy, not used!)", hideInUi: true)]
		public bool WasAuthorized
		{
			get => _wasAuthorized;
			set => _wasAuthorized = value;
		}

		/// <summary>
		/// Do not use! Legacy flag maintained for backward compatability reasons.
		/// Specifies the date of last OAuth access token request.
		/// </summary>
		[DisplayName(XmlConstants.AccessDateAttrib, "Access Token Date (Legacy, not used!)")]
		public DateTime? AccessDate
		{
			get => _accessDate;
			set => _accessDate = value;
		}

		/// <summary>
		/// Every type other than Basic counts as OAuth2, so a new enum member would be treated as
		/// OAuth2 when reading and saving.
		/// </summary>
		public bool IsOAuth2AuthType => AuthenticationType != ServiceNowAuthenticationType.Basic;

		public bool IsInteractiveOAuth2AuthType => AuthenticationType == ServiceNowAuthenticationType.OAuth2AuthorizationCode;

		//
		// IOAuth2DataConnector
		//

		/// <summary>
		/// Returns an OAuth2 configuration which may be used in an OAuth2
		/// user authorization and token request flow. Only the authorization
		/// code flow is supported.
		/// </summary>
		public OAuth2Configuration OAuth2Configuration => GetOAuth2Configuration();

		private OAuth2Configuration GetOAuth2Configuration()
		{
			// ServiceNow OAuth2 endpoints
			string baseUrl = InstanceUrl.TrimEnd('/');
			string authorizationUrl = $"{baseUrl}/oauth_auth.do";
			string tokenUrl = $"{baseUrl}/oauth_token.do";

			var config = new OAuth2Configuration
			{
				AuthorizationUrl = authorizationUrl,
				TokenUrl = tokenUrl,
				RedirectUri = IsInteractiveOAuth2AuthType ? RedirectUri : string.Empty,
				ClientId = ClientId,
				ClientSecret = ClientSecret,
				DontUsePkce = false,
				Scopes = Scopes ?? new StringCollection(),
				OAuth2ResponseType = OAuth2ResponseType.Code,
				OAuth2ResponseMode = OAuth2ResponseMode.Query
			};

			// Only the authorization code flow maps to a flow type; any other non-Basic value
			// throws here, so adding an enum member needs a case in this switch.
			config.OAuth2FlowType = AuthenticationType switch
			{
				ServiceNowAuthenticationType.OAuth2AuthorizationCode => OAuth2FlowType.AuthorizationCode,
				_ => throw new InvalidOperationException("Unsupported OAuth2 flow type.")
			};

			return config;
		}

		/// <summary>
		/// Returns the most recently saved OAuth2 session token, allowing access
		/// tokens to be cached between invocations if needed.
		/// </summary>
		/// <param name="allowCache">
		/// Indicates whether near/mid term caching, which could results in a
		/// faster response, is okay. If not specified, caching is not allowed.
		/// </param>
		/// <param name="token">The cancellation token.</param>
		public Task<OAuth2SessionToken> GetSessionToken(bool allowCache, CancellationToken token)
		{
			// The cached decision is left to the helper, which receives both whether mutable state
			// is available and whether this connector wants it.
			return OAuth2SessionTokenHelper.GetMostRecentSessionToken(this, IsMutableStateAvailable, UseMutableState, allowCache, OAuth2Session, token);
		}

		/// <summary>
		/// Builds the OAuth2 client configuration.
		/// This isn't used for interactive OAuth2 authorization.
		/// In this case, OAuth2Configuration.BuildOAuth2ClientConfiguration
		/// is used.
		/// </summary>
		/// <returns>The OAuth2 client configuration.</returns>
		public OAuth2ClientConfiguration BuildOAuth2ClientConfiguration()
		{
			return new OAuth2ClientConfiguration();
		}

		/// <summary>
		/// Saves the OAuth2 session token.
		/// </summary>
		/// <param name="token">The OAuth2 session token to save.</param>
		public void SaveSessionToken(OAuth2SessionToken token)
		{
			// Waits for the save, so a failed save reaches the caller.
			SaveSessionTokenAsync(token, CancellationToken.None).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Saves the OAuth2 session token.
		/// </summary>
		/// <param name="token">The OAuth2 session token to save.</param>
		public Task SaveSessionTokenAsync(OAuth2SessionToken token, CancellationToken cancellationToken)
		{
			// The in-memory token is set before the asynchronous save, so it is updated even if
			// the save later fails or is cancelled.
			OAuth2Session = token;

			return OAuth2SessionTokenHelper.SaveOAuth2SessionStateAsync(this, token, cancellationToken);
		}

		/// <summary>
		/// This connector never reports a default client id.
		/// </summary>
		public bool IsDefaultClientId => false;

		/// <summary>
		/// Reads the object state from an xml node.
		/// </summary>
		/// <param name="data">The xml containing the state to be read.</param>
		public override void Read(XElement data)
		{
			base.Read(data);

			// A missing attribute reads as OAuth2AuthorizationCode, while a freshly constructed
			// connector starts as Basic, so saved XML without the attribute loads as OAuth2 rather
			// than Basic.
			AuthenticationType = data.GetXAttributeEnumValue(XmlConstants.AuthenticationTypeAttrib, ServiceNowAuthenticationType.OAuth2AuthorizationCode);
			InstanceUrl = data.GetXAttributeValue(XmlConstants.InstanceUrlAttrib, true);

			// Only fields belonging to the stored authentication type are read; fields of the
			// other type keep their current values, which are the empty defaults on a new
			// instance.
			if (AuthenticationType == ServiceNowAuthenticationType.Basic)
			{
				Username = data.GetXAttributeValue(XmlConstants.UsernameAttrib, true);
				UserPassword = data.GetXAttributeValueAndDecryptIt(XmlConstants.UserPasswordAttrib, XmlConstants.UserPasswordEncryptionPassword);
			}

			if (IsOAuth2AuthType)
			{
				ClientId = data.GetXAttributeValue(XmlConstants.ClientIdAttrib, true);
				ClientSecret = data.GetXAttributeValueAndDecryptIt(XmlConstants.ClientSecretAttrib, XmlConstants.ClientSecretEncryptionPassword);
				WasAuthorized = data.GetXAttributeBoolValue(XmlConstants.WasAuthorizedAttrib, false);
				AccessDate = data.GetXAttributeNullableDateTimeValue(XmlConstants.AccessDateAttrib);

				// Scopes are read into the existing collection rather than a new one, so a
				// connector that already holds scopes gets the stored ones added through
				// Scopes.Read.
				if (data.Element(XmlConstants.Scopes) is not null)
				{
					Scopes.Read(data.Element(XmlConstants.Scopes));
				}

				// The session token is replaced only when the element is present; without it any
				// token already held stays in place.
				if (data.Element(XmlConstants.OAuth2SessionTokenCollection) is XElement node)
				{
					OAuth2Session = new OAuth2SessionToken();
					OAuth2Session.Read(node);
				}
			}

			// The redirect URI is read only for the interactive flow; other types keep the default
			// redirect URI.
			if (AuthenticationType == ServiceNowAuthenticationType.OAuth2AuthorizationCode)
			{
				RedirectUri = data.GetXAttributeValue(XmlConstants.RedirectUriAttrib, true);
			}
		}

		/// <summary>
		/// Saves the objects state to Xml.
		/// </summary>
		/// <param name="name">The name of the root Xml node.</param>
		/// <returns>The object state in Xml form.</returns>
		public override XElement Save(string name)
		{
			var node = base.Save(name);

			// The authentication type is always written so reading it back never falls to the
			// OAuth2 default used in Read.
			node.Add(XmlUtil.CreateAttribute(XmlConstants.AuthenticationTypeAttrib, AuthenticationType));
			node.AddStringAttributeIfNotEmpty(XmlConstants.InstanceUrlAttrib, InstanceUrl);

			// Save writes the same per-type subsets that Read reads; keeping the two in step means
			// a value written here can be read back.
			if (AuthenticationType == ServiceNowAuthenticationType.Basic)
			{
				node.AddStringAttributeIfNotEmpty(XmlConstants.UsernameAttrib, Username);
				// The password is stored encrypted with its own key and Read decrypts it with the
				// same key; changing either side alone breaks loading.
				node.AddStringAttributeIfNotEmpty_EncryptIt(XmlConstants.UserPasswordAttrib, UserPassword, XmlConstants.UserPasswordEncryptionPassword);
			}

			if (IsOAuth2AuthType)
			{
				node.AddStringAttributeIfNotEmpty(XmlConstants.ClientIdAttrib, ClientId);
				node.AddStringAttributeIfNotEmpty_EncryptIt(XmlConstants.ClientSecretAttrib, ClientSecret, XmlConstants.ClientSecretEncryptionPassword);
				// WasAuthorized is always written for OAuth2 types, even when false, while
				// AccessDate is written only when it has a value.
				node.Add(XmlUtil.CreateAttribute(XmlConstants.WasAuthorizedAttrib, WasAuthorized));

				if (AccessDate is not null)
				{
					node.AddDateAttribute(XmlConstants.AccessDateAttrib, AccessDate.Value);
				}

				// Empty scope lists are not written, and Read then leaves Scopes unchanged when
				// the element is missing.
				if (!CollectionUtil.IsListNullOrEmpty(Scopes))
				{
					node.Add(Scopes.Save(XmlConstants.Scopes));
				}

				if (OAuth2Session is not null)
				{
					node.Add(OAuth2Session.Save(XmlConstants.OAuth2SessionTokenCollection));
				}
			}

			if (AuthenticationType == ServiceNowAuthenticationType.OAuth2AuthorizationCode)
			{
				node.AddStringAttributeIfNotEmpty(XmlConstants.RedirectUriAttrib, RedirectUri);
			}

			return node;
		}

		/// <summary>
		/// Clone the data connector.
		/// </summary>
		/// <returns>The cloned data connector.</returns>
		public override DataConnectorBase Clone()
		{
			var dest = Clone<ServiceNowDataConnector>();

			dest.InstanceUrl = InstanceUrl;
			dest.AuthenticationType = AuthenticationType;
			dest.Username = Username;
			dest.UserPassword = UserPassword;
			// Scopes and the session token are cloned so the copy does not share mutable
			// collections or tokens with the source.
			dest.Scopes = Scopes.Clone();
			dest.ClientId = ClientId;
			dest.ClientSecret = ClientSecret;
			dest.RedirectUri = RedirectUri;
			// A null session token stays null in the copy.
			dest.OAuth2Session = OAuth2Session?.Clone();
			dest.WasAuthorized = WasAuthorized;
			dest.AccessDate = AccessDate;

			return dest;
		}

		/// <summary>
		/// Generate the documentation for the connector.
		/// </summary>
		protected override void GenerateDocumentationOverride(Subsection subsection)
		{
			var table = new Documentation.Table(2);
			subsection.Items.Add(table);
			table.AddRow(Res.PropertyName, Res.PropertyValue);

			table.AddRow(Res.ServiceNowInstanceUrl, InstanceUrl);
			table.AddRow(Res.ServiceNowAuthenticationType, AuthenticationType.GetEnumDescription());

			// Only the client id is documented for OAuth2; the secret and password are left out.
			if (IsOAuth2AuthType)
			{
				table.AddRow(Res.ClientId, ClientId);
			}

			// Scopes are listed whenever non-empty, even for Basic, since they are not cleared
			// when the type changes.
			if (!CollectionUtil.IsListNullOrEmpty(Scopes))
			{
				subsection.AddParagraph(Res.Scopes);
				subsection.Items.Add(new List(ListType.Unordered, Scopes));
			}
		}
	}
}
