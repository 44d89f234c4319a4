/*
 * Copies a gateway key pair into a new EncryptionKeyWithPrivateKey API DTO on each call.
 */
namespace Morph.Server.FSLogic.WebHooks
{
    using Morph.Server.FSLogic.Models.WebHookGateway;
    using Morph.WebHook.ApiModels;

    public class WebhookGatewayKeyPairExt
    {
        public static EncryptionKeyWithPrivateKey ToEncryptionKeyWithPrivateKey(WebhookGatewayKeyPair keyPair)
        {
            var dto = new EncryptionKeyWithPrivateKey();
            // The pair's fullKey fills PrivateKey, while the public key and its hash pass through
            // unchanged.
            dto.PrivateKey = keyPair.fullKey;
            dto.PublicKey = keyPair.publicKey;
            dto.PublicKeyHash = keyPair.publicKeyHash;

            return dto;
        }
    }
}
