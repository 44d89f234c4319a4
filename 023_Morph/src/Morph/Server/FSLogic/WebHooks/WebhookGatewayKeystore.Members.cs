using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Xml.Linq;
using App.Connectors;
using Morph.CSContracts.Encryption;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.WebHooks
{
    /// <summary>
    /// The key pairs of the webhook gateway, kept in the server vault (one XML document per public key hash) and read
    /// into memory by Reload: the containers (a pair or the error that kept it from being read), the pairs, and the
    /// pairs by hash.
    /// </summary>
    public partial class WebhookGatewayKeystore
    {
        internal Dictionary<string, WebhookGatewayKeyPair> _keyPairsByPublicKeyHash = new Dictionary<string, WebhookGatewayKeyPair>();

        public WebhookGatewayKeystore(IEventBusPipe<WebhookGatewayKeystore> pipe, IFileSystem fileSystem, IServerCredentialVault credentialsVault,
            ISystemPathResolver applicationPathMappingService)
        {
            this.pipe = pipe;
            this.fileSystem = fileSystem;
            this.credentialsVault = credentialsVault;
            this.applicationPathMappingService = applicationPathMappingService;
            this._gatewayKeyPairContainers = Array.Empty<GatewayKeyPairContainer>();
            this._keyPairContents = Array.Empty<WebhookGatewayKeyPair>();
            this._lock = new object();
        }

        public WebhookGatewayKeyPair[] GetKeyPairs() => this._keyPairContents;

        public GatewayKeyPairContainer[] GetGatewayKeyPairContainers() => this._gatewayKeyPairContainers;

        public void Reload()
        {
            lock (this._lock)
            {
                var pairs = this.credentialsVault.ReadAllGatewayKeys().ToDictionary(kv => kv.Key, kv => kv.Value);
                var containers = pairs.Keys.Select(publicHashId => this.constructVaultKeyPair(pairs, publicHashId)).ToArray();
                this._keyPairsByPublicKeyHash = this.buildKeyPairsDict(containers);
                this._keyPairContents = this.getKeyPairsContent(containers);
                this._gatewayKeyPairContainers = containers;
            }
        }

        public void Remove(string keyPairId)
        {
            this.credentialsVault.DeleteGatewayKey(keyPairId);
            this.Reload();
            this.pipe.LogWarn($"Gateway key '{keyPairId}' removed");
        }

        public GatewayKeyPairContainer Upload(WebhookGatewayKeyPair keyPair)
        {
            this.credentialsVault.SaveGatewayKey(keyPair.publicKeyHash, new XDocument(keyPair.ToXml("KeyPair")));
            this.Reload();
            return this._gatewayKeyPairContainers.First(container => container.publicKeyHash == keyPair.publicKeyHash);
        }

        public GatewayKeyPairContainer GenerateNew() => this.Upload(WebhookGatewayKeyPair.Generate());
    }
}
