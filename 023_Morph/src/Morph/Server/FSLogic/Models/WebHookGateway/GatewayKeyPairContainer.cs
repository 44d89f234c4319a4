/*
 * Pairs a public key hash with a content object, both set once in the constructor and exposed
 * read-only.
 */
using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// <see cref="WebhookGatewayKeyPair"/> but with encrypted <see cref="WebhookGatewayKeyPair.fullKey"/>.
    /// </summary>
    [Serializable]
    public class GatewayKeyPairContainer
    {
        // ReSharper disable InconsistentNaming

        internal string publicKeyHash;

        internal GatewayKeyPairContainerContent content;

        /// <summary>
        /// Neither argument is checked, so a null hash or content is stored as given.
        /// </summary>
        public GatewayKeyPairContainer(string publicKeyHash, GatewayKeyPairContainerContent content)
        {
            this.publicKeyHash = publicKeyHash;
            this.content = content;
        }

        public string PublicKeyHash => this.publicKeyHash;

        public GatewayKeyPairContainerContent Content => this.content;


        // ReSharper restore InconsistentNaming
    }
}
