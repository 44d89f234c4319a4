/*
 * Converts a stored gateway key pair container into a KeyPairItemDto. The item is marked primary
 * when its public key hash equals the given primary hash. It is then filled with either key
 * details or an error message, depending on the container's content.
 */
using Morph.Server.Dto.V1.Admin.WebHookGateway;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class GatewayKeychainDtoBuilder
    {
        public static KeyPairItemDto ToDto(
            GatewayKeyPairContainer gatewayKeypair,
            FSharpOption<string> primaryPublicKeyHash)
        {
            if (gatewayKeypair == null) throw new System.ArgumentNullException(nameof(gatewayKeypair));
            
            var dto = new KeyPairItemDto
            {
                KeyPairId = gatewayKeypair.PublicKeyHash,
                IsPrimary = primaryPublicKeyHash.Match(x => gatewayKeypair.PublicKeyHash == x, () => false),
            };
            switch (gatewayKeypair.Content)
            {
                case GatewayKeyPairContainerContent.KeyPair withKeyPair:
                {
                    dto.GeneratedOn = withKeyPair.keyPair.GenerationDate;
                    dto.PublicKey = withKeyPair.keyPair.PublicKey;
                    dto.PublicKeyHash = withKeyPair.keyPair.PublicKeyHash;
                    return dto;
                }

                // A key pair that failed to load still yields a DTO with its id and primary flag,
                // with ErrorMessage set instead of the key fields.
                case GatewayKeyPairContainerContent.Error withError:
                {
                    dto.ErrorMessage = withError.ex.Message;
                    return dto;
                }

                default:
                    throw new System.NotSupportedException(
                        "Passed WebHookKeyPairState is not supported by WebHookGatewayDtoBuilder");
            }
        }
    }
}
