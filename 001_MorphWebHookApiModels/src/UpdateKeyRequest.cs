/*
 * A new encryption key submitted together with a test message and a signature.
 */
namespace Morph.WebHook.ApiModels
{
    public class UpdateKeyRequest
    {
        public EncryptionKey Key { get; set; }
        public string TestMessage { get; set; }
        public string TestSignature { get; set; }
    }
}
