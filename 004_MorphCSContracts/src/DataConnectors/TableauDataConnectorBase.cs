/*
 * Shared base for Tableau connectors. It keeps the account, password, site ID and sign-in method,
 * persists them to XML, and manages the TableauAuthData used for signed-in calls. That auth data
 * lives in a private field and can also be stored in a TableauServerMutableState. GetAuthData
 * reads from the mutable state when it is available and enabled and from the field otherwise,
 * while UpdateState writes to both.
 */
using System.Xml.Linq;
using System;
using System.Threading.Tasks;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.Util;
using System.Threading;

namespace Morph.CSContracts.DataConnectors
{
    [SystemAttribute(KnownSystem.Tableau)]
	public abstract class TableauDataConnectorBase : DataConnectorBase
	{
		/// <summary>
		/// A constructor that initializes an initial state of an instance of the Tableau data connector.
		/// </summary>
		protected TableauDataConnectorBase()
		{
			// Mutable state is on by default, and Read sets the flag again after loading.
			this.UseMutableState = true;
        }

        public const string ClassName = "Tableau";

        /// <summary>
		/// A Tableau API URL (starts with https<b></b>://) or a FQDN (Fully Qualified Domain Name) address of a Tableau Server,
		/// e.g.<br />
		/// https://10ax.online.tableau.com/api/3.19
		/// </summary>
		public virtual string Host
		{
			get { return _host; }
			set { _host = value; }
		}
		private string _host = string.Empty;

		/// <summary>
        /// Gets <see cref="System.Uri"/> object corresponding to host address parameter.
        /// Host parameter can be in form like: "demo.tableau.com" (without root url) or "https://online.tableau.com/api/3.21" (an URL with suffix)
        /// </summary>
		public Uri HostAsUri => NetworkUtil.CreateUriFromHost(Host);

        public string Account
		{
			get { return _account; }
			set { _account = value; }
		}
		private string _account = string.Empty;

		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}
		private string _password = string.Empty;

		public string SiteID
		{
			get { return _siteID; }
			set { _siteID = value; }
		}
		private string _siteID = string.Empty;

		public TableauSignInMethod SignInMethod
		{
			get { return _signInMethod; }
			set { _signInMethod = value; }
		}

		private TableauSignInMethod _signInMethod;

		/// <summary>
		/// Changed only through SetAuthDate, which Clone and UpdateState call.
		/// </summary>
		private TableauAuthData? _authData;
        public TableauAuthData? AuthData => _authData;

        private void SetAuthDate(TableauAuthData? authData) => _authData = authData;

        public override void Read(XElement data)
		{
			base.Read(data);
            // The account and password are read with the same FTP-named and Tableau-named constant
            // pairs that Save writes with.
            this.Account = XmlUtil.ReadLargeUnicodeString(data, Consts_DataConnectorFtp.AttrName_Account, Consts_DataConnectorTableau.AttrName_Account);
            this.Password = XmlUtil.ReadLargeUnicodeString(data, Consts_DataConnectorFtp.AttrName_Password, Consts_DataConnectorTableau.AttrName_Password);

            this.SiteID = XmlUtil.GetXAttributeValue(data, Consts_DataConnectors.AttrName_SiteID, true);
            // A missing attribute means UsernamePassword.
            this.SignInMethod = XmlUtil.GetXAttributeEnumValue<TableauSignInMethod>(data, Consts_DataConnectorTableau.AttrName_SignInMethod, TableauSignInMethod.UsernamePassword);
            // Set again after base.Read, so the flag ends up true whatever the base read did with
            // it.
            UseMutableState = true;
        }

		public override XElement Save(string name) 
		{
			var main = base.Save(name);
			// An empty site ID writes no attribute.
			XmlUtil.AddStringAttributeIfNotEmpty(main, Consts_DataConnectors.AttrName_SiteID, this.SiteID);
            XmlUtil.WriteLargeUnicodeString(main, Consts_DataConnectorFtp.AttrName_Account, this.Account, Consts_DataConnectorTableau.AttrName_Account);
            XmlUtil.WriteLargeUnicodeString(main, Consts_DataConnectorFtp.AttrName_Password, this.Password, Consts_DataConnectorTableau.AttrName_Password);
            main.Add(XmlUtil.CreateAttribute(Consts_DataConnectorTableau.AttrName_SignInMethod, this.SignInMethod));
			return main;
        }

		/// <summary>
		/// Generic clone used by derived connectors. It copies the fields this class owns, and
		/// callers copy Host and their own additions afterward.
		/// </summary>
		public T Clone<T>() where T: TableauDataConnectorBase, new()
		{
			var result = base.Clone<T>();
			result.Account = this.Account;
			result.Password = this.Password;
			result.SiteID = this.SiteID;
			result.SignInMethod = this.SignInMethod;
			// The auth data is cloned rather than shared, and TableauAuthData.Clone keeps the
			// original issue time, so the copy's token expires at the same moment.
			result.SetAuthDate(this.AuthData?.Clone());
			return result;
        }

		public async Task<TableauAuthData?> GetAuthData(bool allowCache, CancellationToken token)
        {
			// Mutable state is consulted only when it is both available and enabled; otherwise the
			// in-memory field is returned as is.
			var useMutableState = this.IsMutableStateAvailable && this.UseMutableState;
			var authData = useMutableState
				? (await GetMutableStateAsync<TableauServerMutableState>(allowCache, token))?.AuthData
				: this.AuthData;
			Loggers.Connectors.Verbose("AuthData returned. [Id: {0}] [Allow cache: {1}] [Mutable state: {2}] [AuthToken: {3}]", LogTools.ObfuscateIfVerbose(Id), allowCache, useMutableState, LogTools.ObfuscateIfVerbose(authData?.AuthToken));
			return authData;
		}

		public async Task UpdateState(TableauAuthData? authData, CancellationToken token)
		{
			// The local field is updated first and unconditionally, so a later GetAuthData without
			// mutable state sees the new value.
			this.SetAuthDate(authData);
			// Writes the state with UpdateStrategy.OnlyIfNewer, and this call is made whether or
			// not UseMutableState is set.
			await SetMutableStateAsync(TableauServerMutableState.FromAuthData(authData), token, UpdateStrategy.OnlyIfNewer);
			var useMutableState = this.IsMutableStateAvailable && this.UseMutableState;
            Loggers.Connectors.Verbose("Data connector [Id: {0}] state changed. [Mutable state: {1}] [AuthToken: {2}]", LogTools.ObfuscateIfVerbose(Id), useMutableState, LogTools.ObfuscateIfVerbose(authData?.AuthToken));
        }
	}
}
