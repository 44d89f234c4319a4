using System;
using System.Security.Cryptography;
using Morph.Server.FSLogic.Exceptions;
using Morph.Server.FSLogic.Utils;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// The local key pair of the current Morph server that is created on the first connection.
    /// </summary>
    [Serializable]
    public partial class WebhookGatewayKeyPair
    {
        #pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

        /// <summary>
        /// This is how the key pair is identified without sending the key.
        /// </summary>
        internal string publicKeyHash;
        internal byte[] publicKey;
        internal DateTime generationDate;

        /// <summary>
        /// The full key includes the private part, and is stored only encrypted, as in
        /// GatewayKeyPairContainer.
        /// </summary>
        internal byte[] fullKey;

        public string PublicKeyHash => this.publicKeyHash;

        public byte[] PublicKey => this.publicKey;

        public DateTime GenerationDate => this.generationDate;
        #pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
    }
}
