/*
 * Holds what an Azure AD sign-in produces: the MSAL cache string, an access token, the user
 * principal name, and the client ID, tenant and scopes that were used. Every property is a plain
 * get/set over a backing field. The fields start as empty strings, an empty array and
 * DateTime.MinValue, so a newly built result contains no nulls until a setter assigns one.
 */
using System;
using System.Runtime.CompilerServices;

namespace Morph.DataDrivers.Common.Azure.Model
{
    public sealed class AzureAdAuthenticationResult
    {
        private string msalString = string.Empty;
        private string accessToken = string.Empty;
        private string userPrinicpalName = string.Empty;
        private string clientId = string.Empty;
        private string tenant = string.Empty;
        private string[] scopes = new string[0];
        private DateTime issueDate = DateTime.MinValue;

        public AzureAdAuthenticationResult()
        {
        }

        public string MsalString
        {
            get => msalString;
            set => msalString = value;
        }

        public string AccessToken
        {
            get => accessToken;
            set => accessToken = value;
        }

        public string UserPrincipalName
        {
            get => userPrinicpalName;
            set => userPrinicpalName = value;
        }

        public string ClientId
        {
            get => clientId;
            set => clientId = value;
        }

        public string Tenant
        {
            get => tenant;
            set => tenant = value;
        }

        public string[] Scopes
        {
            get => scopes;
            set => scopes = value;
        }

        public DateTime IssueDate
        {
            get => issueDate;
            set => issueDate = value;
        }
    }
}
