using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.WebHooks;
using Xunit;

namespace Morph.Tests.Server;

// The gateway connection settings: a new URL and tenant keep the primary key pair, a stored key pair becomes
// the primary one, an unknown one is refused, and each saved change is told on the event bus.
public class GatewayConnectionSettingsTests
{
    private sealed class Settings : IWebHookGatewaySettingResolver
    {
        public WebHookGatewayConfiguration WebHookGatewaySettings { get; private set; } =
            new(FSharpOption<Uri>.None, FSharpOption<string>.None, FSharpOption<string>.Some("OLD"));
        public ISystemCoreSettings SystemCoreSettings => null!;
        public void UpdateSettings() { }
        public void Update(SaveWebHookGatewaySettingsRequest r) =>
            WebHookGatewaySettings = new WebHookGatewayConfiguration(r.GatewayUri, r.TenantId, r.PublicKeyHash);
    }

    private sealed class Keystore : IWebhookGatewayKeystore
    {
        public List<GatewayKeyPairContainer> Pairs { get; } = new() { new GatewayKeyPairContainer("OLD", null), new GatewayKeyPairContainer("AB12", null) };
        public GatewayKeyPairContainer[] GetGatewayKeyPairContainers() => Pairs.ToArray();
        public void Remove(string keyPairId) => Pairs.RemoveAll(p => p.PublicKeyHash == keyPairId);
        public FSharpOption<WebhookGatewayKeyPair> TryGetKeyPairByPublicHash(string publicKeyHash) => throw new NotSupportedException();
        public WebhookGatewayKeyPair[] GetKeyPairs() => throw new NotSupportedException();
        public void Reload() { }
        public GatewayKeyPairContainer Upload(WebhookGatewayKeyPair keyPair) => throw new NotSupportedException();
        public GatewayKeyPairContainer GenerateNew() => throw new NotSupportedException();
        public FSharpResult<GatewayKeyPairTransportable, Exception> Export(string publicKeyHash) => throw new NotSupportedException();
        public FSharpResult<WebhookGatewayKeyPair, Exception> Import(MemoryStream stream) => throw new NotSupportedException();
    }

    public class Pipe : DispatchProxy
    {
        public static readonly List<object> Events = new();
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
        {
            if (targetMethod!.Name == "EnqueueEvent") lock (Events) Events.Add(args![0]!);
            return null;
        }
    }

    [Fact]
    public async Task Connection_and_primary_key_changes_are_saved_and_told()
    {
        var settings = new Settings();
        var keystore = new Keystore();
        var pipe = DispatchProxy.Create<IEventBusPipe<GatewayConnectionSettingsService>, Pipe>();
        var service = new GatewayConnectionSettingsService(settings, keystore, pipe);
        var told = Pipe.Events.Count;

        await service.ChangeGatewayConnectionAsync(null!, new ChangeGatewayConnectionRequest(FSharpOption<Uri>.Some(new Uri("https://gw.example")), FSharpOption<string>.Some("t-1")), CancellationToken.None);
        Assert.Equal("t-1", service.GetCurrentConfiguration().TenantId.Value);
        Assert.Equal("OLD", service.GetCurrentConfiguration().PublicKeyHash.Value);

        await service.ChangePrimaryKeyPairAsync(new ChangePrimaryKeyPairRequest("ab12"), CancellationToken.None);
        Assert.Equal("AB12", service.GetCurrentConfiguration().PublicKeyHash.Value);
        Assert.Equal("https://gw.example/", service.GetCurrentConfiguration().GatewayUri.Value.ToString());

        await Assert.ThrowsAsync<InvalidOperationException>(() => service.ChangePrimaryKeyPairAsync(new ChangePrimaryKeyPairRequest("zz"), CancellationToken.None));
        await service.RemoveKeyPairAsync(new RemoveKeyPairRequest("old"), CancellationToken.None);
        Assert.Single(keystore.Pairs);
        Assert.True(Pipe.Events.Count >= told + 2);
        Assert.IsType<GatewayConfigurationChanged>(Pipe.Events[^1]);
    }
}
