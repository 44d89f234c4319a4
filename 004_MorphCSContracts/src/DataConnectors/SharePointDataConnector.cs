/*
 * Holds the settings for a SharePoint connection: the site location, the authentication flow,
 * Basic credentials, the client ID and secret, cached MSAL login state and the permission scopes
 * to request. Read loads these values from XML attributes, Save writes them back, and Clone copies
 * them to a new instance, so all three must cover the same members. Scopes and
 * GetClientCredFlowDefaultScopes build scope strings from SiteUrl. Reset clears the cached login
 * state, and AuthVersion hashes the identity fields so that any change to them gives a different
 * value. GenerateDocumentationOverride shows the settings as a table.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors
{
	/// <summary>
	///     SharePoint data connector
	/// </summary>
	[DisplayName("Microsoft SharePoint")]
	[DataConnectorClass(ClassName, "Microsoft SharePoint connector", CategoryName, true)]
	[SystemAttribute(KnownSystem.SharePoint)]
	[UiOwner(CodeOwners.Prileren_Zaltezo)]
	[LogicOwner(CodeOwners.Prileren_Zaltezo)]
	public partial class SharePointDataConnector: DataConnectorBase, IMsalDataConnector, IRequiresPartition, IHasDefaultPartition, IHasAuthVersion
	{
		/// <summary>
		///     Name of the data connector class - used in XML deserialization code
		/// </summary>
		public const string ClassName = "Microsoft SharePoint";

		/// <summary>
		///     Category name
		/// </summary>
		public const string CategoryName = "Microsoft";

		/// <summary>
		/// Used as the initial clientId, as Read's fallback when the "clientid" attribute is
		/// missing, and as the value IsDefaultClientId compares against.
		/// </summary>
		public const string DefaultSharepointClientId = "YOUR_CLIENT_ID";
		public const string DefaultTenant = "common";

		private bool                  useChunkedUpload;
		private string                defaultPartition;
		private string                clientSecret;
		private DateTime?             issueDate;
		private bool                  useSharePointTimezoneOnImport;
		private string                siteUrl                     = string.Empty;
		private string                subsite                     = string.Empty;
		/// <summary>
		/// A new instance starts with MFA, but a loaded one does not: Read falls back to Basic when
		/// "authFlow" is missing, and to WindowsCredentials when "useWindows" is missing.
		/// </summary>
		private SharePointAuthFlow    authFlow                    = SharePointAuthFlow.MFA;
		private string                userName                    = string.Empty;
		private string                password                    = string.Empty;
		private string                clientId                    = DefaultSharepointClientId;
		private string                tenant                      = string.Empty;
		private string                accessToken                 = string.Empty;
		private string                msalString                  = string.Empty;
		private string                userPrincipalName           = string.Empty;
		/// <summary>
		/// New instances request every scope, but Read treats missing scope attributes as false, so
		/// an XML element without them asks only for AllSitesRead.
		/// </summary>
		private bool                  scopeAllSitesWrite          = true;
		private bool                  scopeAllSitesFull           = true;
		private bool                  scopeMyFilesWrite           = true;
		private bool                  scopeMyFilesRead            = true;

		public SharePointDataConnector()
		{
			UseMutableState = true;
		}


		/// <summary>
		///     Gets or sets site URL.
		/// </summary>
		public string SiteUrl
		{
			get => siteUrl;
			set => siteUrl = value;
		}

		/// <summary>
		///     Gets or sets subsite.
		/// </summary>
		public string Subsite
		{
			get => subsite;
			set => subsite = value;
		}

		public bool UseChunkedUpload
		{
			get => useChunkedUpload;
			set => useChunkedUpload = value;
		}


		public SharePointAuthFlow AuthFlow
		{
			get => authFlow;
			set => authFlow = value;
		}

		/// <summary>
		///     Gets or sets user name.
		/// </summary>
		public string UserName
		{
			get => userName;
			set => userName = value;
		}

		/// <summary>
		///     Gets or sets password.
		/// </summary>
		public string Password
		{
			get => password;
			set => password = value;
		}


		/// <summary>
		///     Name of the default partition.
		/// </summary>
		public string DefaultPartition
		{
			get => defaultPartition;
			set => defaultPartition = value;
		}

		public string ClientId
		{
			get => clientId;
			set => clientId = value;
		}

		public string ClientSecret
		{
			get => clientSecret;
			set => clientSecret = value;
		}

		public string Tenant
		{
			get => tenant;
			set => tenant = value;
		}

		public string AccessToken
		{
			get => accessToken;
			set => accessToken = value;
		}

		public string MsalString
		{
			get => msalString;
			set => msalString = value;
		}

		public string UserPrincipalName
		{
			get => userPrincipalName;
			set => userPrincipalName = value;
		}

		
		/// <summary>
		/// Fixed at true and never saved, so Scopes always contains at least the AllSitesRead
		/// entry.
		/// </summary>
		public bool ScopeAllSitesRead => true;

		public bool ScopeAllSitesWrite
		{
			get => scopeAllSitesWrite;
			set => scopeAllSitesWrite = value;
		}

		public bool ScopeAllSitesFull
		{
			get => scopeAllSitesFull;
			set => scopeAllSitesFull = value;
		}

		public bool ScopeMyFilesWrite
		{
			get => scopeMyFilesWrite;
			set => scopeMyFilesWrite = value;
		}

		public bool ScopeMyFilesRead
		{
			get => scopeMyFilesRead;
			set => scopeMyFilesRead = value;
		}

		/// <summary>
		/// The client-credentials flow ignores the scope flags and asks only for full control,
		/// mapped through SiteUrl.
		/// </summary>
		public string[] GetClientCredFlowDefaultScopes()
		{
			return new[] { AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, AzureAdConstants.Scopes.SharePoint.AllSitesFullControl) };
		}
		
		/// <summary>
		/// Rebuilt on each get, in a fixed order: AllSitesRead, AllSitesWrite, AllSitesFull,
		/// MyFilesRead, MyFilesWrite. With all flags true it returns five entries; with all
		/// settable flags false it returns one, the AllSitesRead entry.
		/// </summary>
		public string[] Scopes
		{
			get
			{
				var list = new List<string>();

				if (ScopeAllSitesRead)
					list.Add(AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, AzureAdConstants.Scopes.SharePoint.AllSitesRead));

				if (ScopeAllSitesWrite)
					list.Add(AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, AzureAdConstants.Scopes.SharePoint.AllSitesWrite));

				if (ScopeAllSitesFull)
					list.Add(AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, AzureAdConstants.Scopes.SharePoint.AllSitesFullControl));

				if (ScopeMyFilesRead)
					list.Add(AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, AzureAdConstants.Scopes.SharePoint.MyFilesRead));

				if (ScopeMyFilesWrite)
					list.Add(AzureAdConstants.Scopes.SharePoint.CalculatePerSiteScopes(SiteUrl, AzureAdConstants.Scopes.SharePoint.MyFilesWrite));

				return list.ToArray();
			}
		}

		public DateTime? IssueDate
		{
			get => issueDate;
			set => issueDate = value;
		}

		public bool UseSharePointTimezoneOnImport
		{
			get => useSharePointTimezoneOnImport;
			set => useSharePointTimezoneOnImport = value;
		}
		/// <summary>
		/// Always the inverse of the import flag: when import uses the SharePoint timezone, export
		/// does not convert.
		/// </summary>
		public bool ConvertDateTimeToSharePointOnExport => !UseSharePointTimezoneOnImport;

		public bool WasAuthorized
		{
			get
			{
				// Only the MFA flow with a non-blank MsalString counts as authorized. Basic and
				// WindowsCredentials always give false, whatever the stored tokens.
				SharePointAuthFlow authFlow = AuthFlow;
				return authFlow switch
				{
					SharePointAuthFlow.MFA when !string.IsNullOrWhiteSpace(MsalString) => true
				,
					_ => false
				};
			}
		}

		/// <summary>
		/// Basic and WindowsCredentials always count as using the default client ID. For any other
		/// flow, this is true only when ClientId matches the default, ignoring case.
		/// </summary>
		public bool IsDefaultClientId => AuthFlow == SharePointAuthFlow.Basic || AuthFlow == SharePointAuthFlow.WindowsCredentials || StringUtil.AreStringsEqualCaseInsensitive(ClientId, DefaultSharepointClientId);

		/// <summary>
		/// IssueDate is formatted in round-trip "o" form, or empty when null. Clearing or changing
		/// the issue date, user, tenant or client ID therefore changes the hash.
		/// </summary>
		public string AuthVersion => DataConnectorHelpers.ComputeAuthHash(ClientId, Tenant, UserPrincipalName, IssueDate?.ToString("o") ?? string.Empty);

		/// <summary>
		/// Clears only the cached login state. ClientId, Tenant, ClientSecret, the credentials and
		/// the scope flags stay as they are. Because UserPrincipalName and IssueDate are reset,
		/// AuthVersion changes after this call.
		/// </summary>
		public void Reset()
		{
			MsalString = string.Empty;
			UserPrincipalName = string.Empty;
			AccessToken = string.Empty;
			IssueDate = null;
		}

		/// <inheritdoc />
		public override void Read(XElement data)
		{
			// The base attributes are read first, then this connector's own attributes.
			base.Read(data);

			SiteUrl = data.GetXAttributeValue("sPath", true);
			Subsite = data.GetXAttributeValue("sSubsite", true);

			UseChunkedUpload = data.GetXAttributeBoolValue("useChunkedUpload", false);
			UseSharePointTimezoneOnImport = data.GetXAttributeBoolValue("convertDateTimeToSharePoint", false);

			// The "authFlow" attribute falls back to Basic, but "useWindows" falls back to true.
			// An element missing "useWindows" therefore ends up as WindowsCredentials, whatever
			// its authFlow says.
			AuthFlow = data.GetXAttributeEnumValue("authFlow", SharePointAuthFlow.Basic);
			var useWindows = data.GetXAttributeBoolValue("useWindows", true);
			if (useWindows)
				AuthFlow = SharePointAuthFlow.WindowsCredentials;

			// User and password are read only for Basic. Other flows keep whatever values the
			// instance already holds.
			if (AuthFlow == SharePointAuthFlow.Basic)
			{
				UserName = data.GetXAttributeEncodedStringValue("user", StringUtil.Empty);
				Password = data.GetXAttributeEncodedStringValue("password", StringUtil.Empty);
			}

			DefaultPartition = data.GetXAttributeValue("sDefaultPartition", true);

			ClientId = data.GetXAttributeValue("clientid", DefaultSharepointClientId);
			// The secret and the MSAL string use the crypted accessors, while the principal name
			// and access token use the encoded ones. Save must write each with the matching
			// variant.
			ClientSecret = data.GetXAttributeCryptedStringValue("clientsecret", StringUtil.Empty);
			Tenant = data.GetXAttributeValue("tenant", true);
			MsalString = data.GetXAttributeCryptedStringValue("msalString", StringUtil.Empty);
			UserPrincipalName = data.GetXAttributeEncodedStringValue("userPrincipalName", StringUtil.Empty);
			AccessToken = data.GetXAttributeEncodedStringValue("accessToken", StringUtil.Empty);
			IssueDate = data.GetXAttributeRoundtripDateTimeValue("issueDate");

			// A missing scope attribute means false, unlike the constructor's true defaults.
			ScopeAllSitesWrite = data.GetXAttributeBoolValue("scopeAllSitesWrite", false);
			ScopeAllSitesFull = data.GetXAttributeBoolValue("scopeAllSitesFull", false);
			ScopeMyFilesWrite = data.GetXAttributeBoolValue("scopeMyFilesWrite", false);
			ScopeMyFilesRead = data.GetXAttributeBoolValue("scopeMyFilesRead", false);
		}

		/// <inheritdoc />
		public override XElement Save(string name)
		{
			XElement element = base.Save(name);

			element.AddStringAttributeIfNotEmpty("sPath", SiteUrl);
			element.AddStringAttributeIfNotEmpty("sSubsite", Subsite);

			// Basic is not written, because Read restores it as the fallback when the attribute is
			// missing.
			element.AddEnumAttributeIfNotDefault("authFlow", AuthFlow, SharePointAuthFlow.Basic);
			element.Add(XmlUtil.CreateAttribute("useChunkedUpload", UseChunkedUpload));

			// Always written, so a saved element round-trips without hitting Read's true fallback.
			// It is true only for WindowsCredentials.
			element.Add(XmlUtil.CreateAttribute("useWindows", AuthFlow == SharePointAuthFlow.WindowsCredentials));

			// The XML name "convertDateTimeToSharePoint" stores UseSharePointTimezoneOnImport.
			// Read maps the same name back to that property.
			element.Add(XmlUtil.CreateAttribute("convertDateTimeToSharePoint", UseSharePointTimezoneOnImport));

			// Credentials are persisted only for Basic, matching the condition in Read.
			if (AuthFlow == SharePointAuthFlow.Basic)
			{
				element.AddEncodedStringAttributeIfNotEmpty("user", UserName);
				element.AddEncodedStringAttributeIfNotEmpty("password", Password);
			}

			// All four flags are always written, so Read's false fallbacks apply only to elements
			// saved without them. ScopeAllSitesRead is fixed and is not stored.
			element.Add(
				XmlUtil.CreateAttribute("scopeAllSitesWrite", ScopeAllSitesWrite),
				XmlUtil.CreateAttribute("scopeAllSitesFull", ScopeAllSitesFull),
				XmlUtil.CreateAttribute("scopeMyFilesWrite", ScopeMyFilesWrite),
				XmlUtil.CreateAttribute("scopeMyFilesRead", ScopeMyFilesRead)
			);

			element.AddStringAttributeIfNotEmpty("clientid", ClientId);
			element.AddStringAttributeIfNotEmpty("tenant", Tenant);
			element.AddStringAttributeIfNotEmpty("sDefaultPartition", DefaultPartition);

			element.AddCryptedStringAttributeIfNotEmpty("msalString", MsalString);
			element.AddEncodedStringAttributeIfNotEmpty("userPrincipalName", UserPrincipalName);
			element.AddEncodedStringAttributeIfNotEmpty("accessToken", AccessToken);

			element.AddCryptedStringAttributeIfNotEmpty("clientsecret", ClientSecret);

			element.AddRoundtripDateAttribute("issueDate", IssueDate);

			return element;
		}

		/// <inheritdoc />
		public override DataConnectorBase Clone()
		{
			// Clone<T> from the base creates the instance, and each field here is then copied by
			// hand. A new setting must be added here as well as in Read and Save.
			SharePointDataConnector clone = Clone<SharePointDataConnector>();

			clone.SiteUrl = SiteUrl;
			clone.Subsite = Subsite;
			clone.UseSharePointTimezoneOnImport = UseSharePointTimezoneOnImport;
			clone.UserName = UserName;
			clone.Password = Password;
			clone.DefaultPartition = DefaultPartition;
			clone.UseChunkedUpload = UseChunkedUpload;
			clone.AuthFlow = AuthFlow;

			clone.ClientId = ClientId;
			clone.ClientSecret = ClientSecret;
			clone.Tenant = Tenant;
			clone.MsalString = MsalString;
			clone.UserPrincipalName = UserPrincipalName;
			clone.AccessToken = AccessToken;
			clone.IssueDate = IssueDate;

			clone.ScopeAllSitesWrite = ScopeAllSitesWrite;
			clone.ScopeAllSitesFull = ScopeAllSitesFull;
			clone.ScopeMyFilesWrite = ScopeMyFilesWrite;
			clone.ScopeMyFilesRead = ScopeMyFilesRead;

			return clone;
		}

		protected override void GenerateDocumentationOverride(Subsection subsection)
		{
			// A two-column table whose first row is the header.
			var table = new Documentation.Table(2);
			subsection.Items.Add(table);

			table.AddRow("Setting", "Value");

			table.AddRow("SharePoint site URI", SiteUrl);
			if(!string.IsNullOrEmpty(Subsite))
				table.AddRow("Subsite", Subsite);
			if (!string.IsNullOrEmpty(DefaultPartition))
				table.AddRow("Default partition", DefaultPartition);

			// These two rows are derived from AuthFlow. For Basic, both show no.
			table.AddRow("Use Windows credentials", (AuthFlow == SharePointAuthFlow.WindowsCredentials).BoolToYesNo());
			table.AddRow("Authenticate by user login", (AuthFlow == SharePointAuthFlow.MFA).BoolToYesNo());
			table.AddRow("Use chunked file upload", UseChunkedUpload.BoolToYesNo());

			// The user name is shown only for Basic and only when it is non-empty. The password is
			// never shown.
			if(AuthFlow == SharePointAuthFlow.Basic)
				if(!string.IsNullOrEmpty(UserName))
					table.AddRow("User name", UserName);

			// The label describes the import flag, and the value is UseSharePointTimezoneOnImport.
			table.AddRow("Convert date/time to imported system timezone", UseSharePointTimezoneOnImport.BoolToYesNo());
		}
	}
}
