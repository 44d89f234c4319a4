using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    // The requests of the web hook gateway connection settings, as the admin API controllers build them and the
    // key pair matchers read them (a key pair is found by its public key hash, case ignored).

    /// <summary>Connect the server to a gateway: its URL and the tenant on it (None leaves each unset).</summary>
    [Serializable]
    public sealed class ChangeGatewayConnectionRequest
    {
        public ChangeGatewayConnectionRequest(FSharpOption<Uri> gatewayUrl, FSharpOption<string> tenantId)
        {
            this.GatewayUrl = gatewayUrl;
            this.TenantId = tenantId;
        }

        public FSharpOption<Uri> GatewayUrl { get; }

        public FSharpOption<string> TenantId { get; }
    }

    /// <summary>
    /// Make a stored key pair the primary one. The key pair id the console shows is the public key hash of the
    /// pair, so a caller that gives both gives the same value twice; the hash is what is matched.
    /// </summary>
    [Serializable]
    public sealed class ChangePrimaryKeyPairRequest
    {
        public ChangePrimaryKeyPairRequest(string publicKeyHash, string keyPairId = null)
        {
            this.PublicKeyHash = publicKeyHash;
            this.KeyPairId = keyPairId ?? publicKeyHash;
        }

        public string PublicKeyHash { get; }

        public string KeyPairId { get; }

        /// <summary>Whether the stored pair is the one asked for (hash compared ignoring case).</summary>
        public bool Matches(GatewayKeyPairContainer keyPair)
            => keyPair != null && string.Equals(keyPair.PublicKeyHash, this.PublicKeyHash, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Remove a stored key pair, named by its id (its public key hash).</summary>
    [Serializable]
    public sealed class RemoveKeyPairRequest
    {
        public RemoveKeyPairRequest(string keyPairId)
        {
            this.KeyPairId = keyPairId;
        }

        public string KeyPairId { get; }

        /// <summary>Whether the stored pair is the one to remove (hash compared ignoring case).</summary>
        public bool Matches(GatewayKeyPairContainer keyPair)
            => keyPair != null && string.Equals(keyPair.PublicKeyHash, this.KeyPairId, StringComparison.OrdinalIgnoreCase);
    }
}
