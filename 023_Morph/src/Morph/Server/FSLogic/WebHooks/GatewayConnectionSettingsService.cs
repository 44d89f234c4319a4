using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.WebHooks
{
    /// <summary>
    /// How the server connects to the web hook gateway, kept in the server settings (gateway URL, tenant, the
    /// hash of the primary key pair) with the key pairs in the gateway keystore. Each change of the settings is
    /// told on the event bus (<see cref="GatewayConfigurationChanged"/>), on which the web hook hub restarts its
    /// gateway listener. The two versions of WebHookGatewayConnectionConfigurationService in the tree are out
    /// (another version); this one is written from the callers of the interface.
    /// </summary>
    public sealed class GatewayConnectionSettingsService : IWebHookGatewayConnectionConfigurationService
    {
        private readonly IWebHookGatewaySettingResolver settings;
        private readonly IWebhookGatewayKeystore keystore;
        private readonly IEventBusPipe<GatewayConnectionSettingsService> pipe;

        public GatewayConnectionSettingsService(IWebHookGatewaySettingResolver settings, IWebhookGatewayKeystore keystore, IEventBusPipe<GatewayConnectionSettingsService> pipe)
        {
            this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
            this.keystore = keystore ?? throw new ArgumentNullException(nameof(keystore));
            this.pipe = pipe ?? throw new ArgumentNullException(nameof(pipe));
        }

        public WebHookGatewayConfiguration GetCurrentConfiguration() => this.settings.WebHookGatewaySettings ?? new WebHookGatewayConfiguration();

        /// <summary>A new gateway URL and tenant; the primary key pair stays.</summary>
        public Task ChangeGatewayConnectionAsync(InitiatorContext initiator, ChangeGatewayConnectionRequest r, CancellationToken cancellationToken)
        {
            if (r == null) throw new ArgumentNullException(nameof(r));
            cancellationToken.ThrowIfCancellationRequested();
            var current = this.GetCurrentConfiguration();
            this.Save(new SaveWebHookGatewaySettingsRequest(r.GatewayUrl, r.TenantId, current.PublicKeyHash));
            return Task.CompletedTask;
        }

        /// <summary>Makes a stored key pair the primary one; a key pair the keystore has not is refused.</summary>
        public Task ChangePrimaryKeyPairAsync(ChangePrimaryKeyPairRequest r, CancellationToken cancellationToken)
        {
            if (r == null) throw new ArgumentNullException(nameof(r));
            cancellationToken.ThrowIfCancellationRequested();
            var chosen = this.keystore.GetGatewayKeyPairContainers().FirstOrDefault(r.Matches)
                ?? throw new InvalidOperationException($"Key pair '{r.PublicKeyHash}' not found");
            var current = this.GetCurrentConfiguration();
            this.Save(new SaveWebHookGatewaySettingsRequest(current.GatewayUri, current.TenantId, FSharpOption<string>.Some(chosen.PublicKeyHash)));
            return Task.CompletedTask;
        }

        /// <summary>Removes a stored key pair; a key pair the keystore has not is refused.</summary>
        public Task RemoveKeyPairAsync(RemoveKeyPairRequest r, CancellationToken cancellationToken)
        {
            if (r == null) throw new ArgumentNullException(nameof(r));
            cancellationToken.ThrowIfCancellationRequested();
            var found = this.keystore.GetGatewayKeyPairContainers().FirstOrDefault(r.Matches)
                ?? throw new InvalidOperationException($"Key pair '{r.KeyPairId}' not found");
            this.keystore.Remove(found.PublicKeyHash);
            return Task.CompletedTask;
        }

        public Task<GatewayKeyPairContainer> GenerateNewKeyPairAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(this.keystore.GenerateNew());
        }

        private void Save(SaveWebHookGatewaySettingsRequest request)
        {
            this.settings.Update(request);
            this.pipe.EnqueueEvent(new GatewayConfigurationChanged());
        }
    }
}
