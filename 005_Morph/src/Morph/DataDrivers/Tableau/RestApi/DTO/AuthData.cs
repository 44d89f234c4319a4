/*
 * Holds the authentication token, site id and user id from a Tableau REST sign-in response, read
 * from XML. Parse takes the first matching attribute under the credentials, site and user
 * elements, and the constructor enforces that none of the three values is null or empty.
 */
using Morph.DataDrivers.Tableau.RestApi.Json;
using System;
using System.Linq;
using System.Xml.Linq;

namespace Morph.DataDrivers.Tableau.RestApi.DTO
{

    public struct AuthData
    {
        private readonly string _authToken, _siteId, _userId;

        public string AuthToken
        {
            get { return this._authToken; }
        }

        public string SiteId
        {
            get { return this._siteId; }
        }

        public string UserId
        {
            get { return this._userId; }
        }

        /// <summary>
        /// Checks run in the order token, site, user, so only the first null or empty value is
        /// reported as an ArgumentException.
        /// </summary>
        public AuthData(string authToken, string siteId, string userId)
        {
            if (String.IsNullOrEmpty(authToken))
                throw new ArgumentException(ServerTableauApiRequestWriter.AuthTokenCAnnotBeEmpty);

            if (String.IsNullOrEmpty(siteId))
                throw new ArgumentException(ServerTableauApiRequestWriter.SiteIdCAnnotBeEmpty);

            if (String.IsNullOrEmpty(userId))
                throw new ArgumentException(ServerTableauApiRequestWriter.UserIdCAnnotBeEmpty_);

            this._authToken = authToken;
            this._siteId = siteId;
            this._userId = userId;
        }

        public static AuthData Parse(XDocument doc)
        {
            // Element names are qualified with the root's default namespace so they match
            // namespaced response elements. A document with no root would fail here.
            XNamespace ns = doc.Root.GetDefaultNamespace();

            // First() throws InvalidOperationException when no matching element has the attribute.
            // A present but empty value passes through and is rejected by the constructor.
            return new AuthData(
                authToken: doc.Descendants(ns + JsonProperties.Credentials)
                    .Attributes(JsonProperties.Token).First().Value,
                siteId: doc.Descendants(ns + JsonProperties.Site)
                    .Attributes(JsonProperties.Id).First().Value,
                userId: doc.Descendants(ns + JsonProperties.User)
                    .Attributes(JsonProperties.Id).First().Value);
        }
    }

}
