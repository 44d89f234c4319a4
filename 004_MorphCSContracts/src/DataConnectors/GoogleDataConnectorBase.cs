/*
 * Provides the shared base for data connectors that get access to Google APIs through OAuth. Token
 * data lives in a GoogleConnectorDataStore, which is stored encrypted in the connector's XML, next
 * to the WasAuthorized flag, the AccessDate and optional custom client credentials. Access is
 * requested with GoogleWebAuthorizationBroker against a clone of the store, and the clone is
 * swapped in only once authorization succeeds. Later operations require WasAuthorized and lazily
 * build a cached UserCredential. StatusCheck reconciles the flag with whether a TokenResponse for
 * user id "user" is actually stored.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Requests;
using Google.Apis.Auth.OAuth2.Responses;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Morph.CSContracts.DataConnectors
{
    public abstract class GoogleDataConnectorBase : DataConnectorBase
    {

        #region ctor

        public GoogleDataConnectorBase() : base()
        {

        }


        /// <summary>
        /// Authorization is inferred from the store being non-empty, not from checking for a token
        /// entry specifically.
        /// </summary>
        internal GoogleDataConnectorBase(GoogleConnectorDataStore store) : base()
        {

            this.setstore(store);

            this.WasAuthorized = store.HasEntries;

        }

        #endregion


        #region fields

        private global::Google.Apis.Auth.OAuth2.UserCredential _Credential;

        /// <summary>
        /// Starts with an empty store, so the store is never null before Read, setstore or a
        /// successful access request replaces it.
        /// </summary>
        private GoogleConnectorDataStore _ConnectorDataStore = new GoogleConnectorDataStore(new KeyValuePairCollection());

        #endregion


        #region properties

        /// <summary>
        /// Used whenever UseCustomOAuthApp is false, whatever ClientId and ClientSecret hold.
        /// </summary>
        protected static readonly global::Google.Apis.Auth.OAuth2.ClientSecrets _DefaultClientSecrets = new global::Google.Apis.Auth.OAuth2.ClientSecrets()
        {
            ClientId = "YOUR_GOOGLE_CLIENT_ID",
            ClientSecret = "YOUR_GOOGLE_CLIENT_SECRET"
        };

        private bool _WasAuthorized;
        /// <summary>
        /// Used to track if access was ever authorised.
        /// </summary>
        public bool WasAuthorized
        {
            get
            {
                return _WasAuthorized;
            }
            protected set
            {
                _WasAuthorized = value;
            }
        }

        private DateTime? _AccessDate;
        /// <summary>
        /// Used to track when the authorization was granted.
        /// </summary>
        public DateTime? AccessDate
        {
            get
            {
                return _AccessDate;
            }
            set
            {
                _AccessDate = value;
            }
        }

        private bool _UseCustomOAuthApp;
        public bool UseCustomOAuthApp
        {
            get
            {
                return _UseCustomOAuthApp;
            }
            set
            {
                _UseCustomOAuthApp = value;
            }
        }

        private string _ClientId = String.Empty;
        public string ClientId
        {
            get
            {
                return _ClientId;
            }
            set
            {
                _ClientId = value;
            }
        }

        private string _ClientSecret = String.Empty;
        public string ClientSecret
        {
            get
            {
                return _ClientSecret;
            }
            set
            {
                _ClientSecret = value;
            }
        }

        public virtual string AuthVersion
        {
            get
            {

                // The hash input changes whenever the client credentials, the cached refresh token
                // or the access day changes; with no cached credential the token slot is "", and
                // with no AccessDate that slot is null.
                return DataConnectorHelpers.ComputeAuthHash(new string[] { ClientId, ClientSecret, _Credential?.Token?.RefreshToken ?? "", AccessDate?.ToString("yyyy-MM-dd") });
            }
        }
        #endregion

        #region methods


        /// <summary>
        /// Returns the live store rather than a clone, so anything written through it takes effect
        /// on the connector at once.
        /// </summary>
        protected global::Google.Apis.Util.Store.IDataStore _GetDataStore()
        {
            return _ConnectorDataStore;
        }

        internal void setstore(GoogleConnectorDataStore store)
        {
            if (store == null)
            {
                throw new ArgumentNullException(nameof(store));
            }
            this._ConnectorDataStore = store;
        }

        /// <summary>
        /// Brokered flows write into this copy, which keeps the connector's own store unchanged
        /// until the caller decides to commit.
        /// </summary>
        private GoogleConnectorDataStore _GetDataStoreClone()
        {
            return this._ConnectorDataStore.Clone();
        }

        private global::Google.Apis.Auth.OAuth2.ClientSecrets _GetClientSecrets()
        {
            if (this.UseCustomOAuthApp)
            {
                return new global::Google.Apis.Auth.OAuth2.ClientSecrets()
                {
                    ClientId = this.ClientId,
                    ClientSecret = this.ClientSecret
                };
            }
            return _DefaultClientSecrets;
        }

        protected async Task _RequestAccessAsync(string[] scopes, CancellationToken cancellationToken)
        {
            var store = _GetDataStoreClone();

            // The user id "user" passed here is the same key that ClearAccess and
            // CredentialsMatchAuthStatus look up with TokenResponse.
            var userCredential = await GoogleWebAuthorizationBroker.AuthorizeAsync(
                                  _GetClientSecrets(),
                                  scopes,
                                  "user",
                                  cancellationToken, store);


            this._Credential = userCredential;


            this.WasAuthorized = true;
            // Only the local calendar day is kept, which is also the precision AuthVersion hashes.
            this.AccessDate = DateTime.Now.Date;

            // IF we got this far ie NO exceptions we now commit/swap the storage to the connector, this allows the user to cancel the operation cleanly
            this._ConnectorDataStore = store;


        }


        public async Task RemoveAccessAsync(CancellationToken cancellationToken)
        {
            // Reconciling first can clear a stale authorization, and the following check then
            // makes the call a no-op.
            this.StatusCheck();

            if (!this.WasAuthorized)
            {
                return;
            }

            try
            {

                // An empty scope list is passed; a credential already cached is reused regardless
                // of scopes.
                var credential = await _ResolveCredentialsAsync(new string[] { }, cancellationToken);

                // The token is revoked only after a successful refresh, and local access is
                // cleared only if the revoke reports success; if either step returns false,
                // nothing changes.
                var refreshTokenOk = await credential.RefreshTokenAsync(cancellationToken);

                if (refreshTokenOk)
                {
                    var revolk = await credential.RevokeTokenAsync(cancellationToken);
                    if (revolk)
                    {
                        this.ClearAccess();
                    }
                }
            }
            catch (System.OperationCanceledException)
            {
                // Cancellation is rethrown here so that the general catch below cannot swallow it.
                throw;
            }
            catch (TokenResponseException except)
            {
                // If reconciliation cleared access, or access was already clear, the token error
                // is swallowed and the method returns normally; otherwise it is wrapped as
                // OAuthRefreshUnauthorised.
                this.StatusCheck();
                // We expect this but ONLY if we previously authorised otherwise its another problem
                if (this.WasAuthorized)
                {
                    throw new OAuthRefreshUnauthorised(except);
                }
            }
            catch (Exception)
            {
                // The same rule applies to any other failure: it is rethrown only while the
                // connector still counts as authorized.
                this.StatusCheck();
                // if we ever DID get a valid credential (indicated by WasAuthorised) then this should not happen
                if (this.WasAuthorized)
                {
                    throw;
                }
            }
        }

        protected async Task<global::Google.Apis.Auth.OAuth2.UserCredential> _ResolveCredentialsAsync(string[] scopes,
          CancellationToken cancellationToken)
        {
            // Throws ApplicationNotAuthorisedException before any network work if access was never
            // granted.
            this.AssureAuthorized();

            if (this._Credential == null)
            {
                // This clone is not assigned back to _ConnectorDataStore, so tokens the broker
                // writes here are not persisted by Save.
                var store = _GetDataStoreClone();
                var userCredential = await GoogleWebAuthorizationBroker.AuthorizeAsync(_GetClientSecrets(),
                    scopes,
                    "user",
                    cancellationToken, store);


                try
                {
                    // Forces an access token fetch so that a broken credential fails here; only a
                    // credential that passes is cached for later calls.
                    await userCredential.GetAccessTokenForRequestAsync(null, cancellationToken);
                    this._Credential = userCredential;
                }
                catch (TokenResponseException ex)
                {
                    // When the fetch fails, _Credential stays null, and the next call runs the
                    // broker again.
                    throw new GoogleOAuthError(ex);
                }

            }


            return this._Credential;
        }


        private void AssureAuthorized()
        {
            if (!this.WasAuthorized)
            {
                throw new ApplicationNotAuthorisedException();
            }

        }


        private void ClearAccess()
        {
            this.WasAuthorized = false;
            this._Credential = null;
            this.AccessDate = null;
            // Removes only the token entry for "user"; any other entries in the store are kept.
            this._ConnectorDataStore.Delete<TokenResponse>("user");

        }

        /// <summary>
        /// If the data store says we have a valid token we have to unless the authorisation an refresh fails.
        /// </summary>
        private bool CredentialsMatchAuthStatus()
        {
            // For example, WasAuthorized true with no stored token gives false, and StatusCheck
            // then clears access.
            var status = this._ConnectorDataStore.Contains<TokenResponse>("user");
            var localCredential = this._Credential != null;

            if (this.WasAuthorized != status)
            {
                return false;
            }


            // Reached only when the flag equals the stored status, so this rejects just a cached
            // credential left over while not authorized.
            if (localCredential && !this.WasAuthorized)
            {
                return false;
            }

            return true;

        }

        private void StatusCheck()
        {
            if (!this.CredentialsMatchAuthStatus())
            {
                this.ClearAccess();
            }
        }

        protected async Task _TestAsync(string[] scopes, CancellationToken cancellationToken)
        {
            // Checked outside the try so that ApplicationNotAuthorisedException reaches the caller
            // unwrapped.
            this.AssureAuthorized();

            try
            {
                var credential = await this._ResolveCredentialsAsync(scopes, cancellationToken);

                // Refreshing makes a real token round trip, which is what makes this a live test;
                // a false result becomes SystemFailureException.
                var refreshTokenOk = await credential.RefreshTokenAsync(cancellationToken);

                if (!refreshTokenOk)
                {
                    throw new SystemFailureException("Failed to refresh Google token");
                }

            }
            catch (TokenResponseException ex)
            {
                throw new GoogleOAuthError(ex);
            }

        }

        #endregion

        #region xml

        public override void Read(XElement data)
        {
            base.Read(data);

            // A missing attribute reads as not authorized.
            this.WasAuthorized = XmlUtil.GetXAttributeBoolValue(data, "WasAuthorized", false);
            this.AccessDate = XmlUtil.GetXAttributeNullableDateTimeValue(data, "AccessDate");

            KeyValuePairCollection decryptedmecoll = new KeyValuePairCollection();

            decryptedmecoll.Read(data.Element("GoogleData"));


            var enumer1 = decryptedmecoll.GetEnumerator();

            while (enumer1.MoveNext())
            {
                KeyValuePair csdi = enumer1.Current;

                // Each non-empty value is decrypted with the "Cloudservicedata" purpose, the same
                // one Save uses to encrypt.
                if (!String.IsNullOrEmpty(csdi.Value))
                {
                    csdi.Value = Util.StringProtector.Decrypt(csdi.Value, "Cloudservicedata");
                }
            }

            // Replaces the store wholesale; a credential cached from earlier is left as it was.
            this._ConnectorDataStore = new GoogleConnectorDataStore(decryptedmecoll);


            this.UseCustomOAuthApp = XmlUtil.GetXAttributeBoolValue(data, "UseCustomOAuthApp", false);
            // Custom client values are read only when the flag is set, otherwise the current
            // ClientId and ClientSecret stay.
            if (this.UseCustomOAuthApp)
            {
                this.ClientId = XmlUtil.GetXAttributeValue(data, "ClientId", true, false);
                this.ClientSecret = XmlUtil.GetDecryptedXAttributeStringValue(data, "ClientSecret", "Cloudservicedata");
            }

        }


        public override XElement Save(string name)
        {


            var xml = base.Save(name);
            xml.Add(XmlUtil.CreateAttribute("WasAuthorized", (this.WasAuthorized)));
            // With no AccessDate the attribute is left out, and Read then yields null.
            if (this.AccessDate.HasValue)
            {
                XmlUtil.AddDateAttribute(xml, "AccessDate", this.AccessDate.Value);
            }


            // Encrypting these exported copies leaves the live dictionary holding plain JSON.
            var secretStore = _ConnectorDataStore.ToKeyValuePairCollection();


            var enumer = secretStore.GetEnumerator();

            while (enumer.MoveNext())
            {
                KeyValuePair csdi = enumer.Current;

                if (!String.IsNullOrEmpty(csdi.Value))
                {
                    csdi.Value = Util.StringProtector.Encrypt(csdi.Value, "Cloudservicedata");
                }
            }

            xml.Add(secretStore.Save("GoogleData"));

            xml.Add(XmlUtil.CreateAttribute("UseCustomOAuthApp", _UseCustomOAuthApp));
            // ClientId and ClientSecret are written only for a custom app, and then only when
            // non-empty; the secret is encrypted.
            if (this.UseCustomOAuthApp)
            {
                XmlUtil.AddStringAttributeIfNotEmpty(xml, "ClientId", this.ClientId, false);
                XmlUtil.AddEncryptedStringAttributeIfNotEmpty(xml, "ClientSecret", this.ClientSecret, "Cloudservicedata");
            }


            return xml;

        }

        #endregion

        #region etc

        /// <summary>
        /// Copies the authorization state with an independent store clone, but not the cached
        /// credential, so the copy resolves its own credential on first use.
        /// </summary>
        public T Clone<T>() where T : GoogleDataConnectorBase, new()
        {
            var clone = base.Clone<T>();

            clone.WasAuthorized = this.WasAuthorized;
            clone.AccessDate = this.AccessDate;
            clone.setstore(this._GetDataStoreClone());

            clone.UseCustomOAuthApp = this.UseCustomOAuthApp;
            clone.ClientId = this.ClientId;
            clone.ClientSecret = this.ClientSecret;

            return clone;
        }

        #endregion
    }
}
