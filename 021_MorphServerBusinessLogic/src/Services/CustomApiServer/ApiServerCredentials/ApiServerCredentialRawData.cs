/*
 * Pairs a credential's plaintext secret with the stored credential data derived from it, as the
 * generator returns them; both are required, and a null for either throws.
 */
using System;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiServerCredentials
{
    public class ApiServerCredentialRawData
    {
        public string RawValue { get; }
        public ApiServerCredentialData CredentialData { get; }
        public ApiServerCredentialRawData(string rawValue, ApiServerCredentialData credentialData)
        {
            RawValue = rawValue ?? throw new ArgumentNullException(nameof(rawValue));
            CredentialData = credentialData ?? throw new ArgumentNullException(nameof(credentialData));
        }
    }
}
