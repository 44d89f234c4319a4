using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication
{
    public partial class ApiServerCredentialData
    {
        public ApiServerCredentialData(string keyPrefix, byte[] hashedValue)
        {
            this.keyPrefix = keyPrefix;
            this.hashedValue = hashedValue;
        }

        public string KeyPrefix => keyPrefix;

        public byte[] HashedBytes => hashedValue;

        public string HashedBase64 => Convert.ToBase64String(hashedValue);
    }
}
