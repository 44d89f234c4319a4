/*
 * Public key bytes with their hash; the subclass adds the private key bytes for holders that need
 * both.
 */
namespace Morph.WebHook.ApiModels
{
    public class EncryptionKey
    {
        public byte[] PublicKey { get; set; }
        public string PublicKeyHash { get; set; }
    }
    
    public class EncryptionKeyWithPrivateKey: EncryptionKey
    {
        public byte[] PrivateKey { get; set; }
    }
}
