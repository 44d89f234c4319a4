/*
 * Immutable pair holding one credential hash in two forms: a Base64 string used as a lookup key
 * and raw bytes compared after lookup.
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiServerCredentials
{
    public sealed class ApiCredentialHash
    {
        public string Base64Hash { get; }
        public byte[] ByteArrayHash { get; }

        public ApiCredentialHash(string base64Hash, byte[] byteArrayHash)
        {
            Base64Hash = base64Hash;
            ByteArrayHash = byteArrayHash;
        }
    }
}
