using System;
using System.Collections.Concurrent;
using System.Net.Http;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.WebHook.ApiModels;
using Morph.WebHook.Client;

namespace Morph.Server.FSLogic.WebHooks
{
  /// <summary>
  /// A connection configuration kept with the gateway URL it was built for (the factory rebuilds it when the URL changes).
  /// </summary>
  [Serializable]
  public sealed class CachedConnectionConfiguration<TConfiguration, TUrl>
  {
    public CachedConnectionConfiguration(TConfiguration connectionConfiguration, TUrl url)
    {
      ConnectionConfiguration = connectionConfiguration;
      Url = url;
    }

    public TConfiguration ConnectionConfiguration { get; }

    public TUrl Url { get; }
  }

  public partial class WebHookApiClientFactory
  {
    /// <summary>One HTTP client per gateway client id, shared by every API client built for that id.</summary>
    internal readonly ConcurrentDictionary<string, HttpClient> _httpClients = new ConcurrentDictionary<string, HttpClient>();

    public WebHookApiClientFactory(IWebHookGatewaySettingResolver settingsResolver, IWebhookGatewayKeystore keyStore)
    {
      this.settingsResolver = settingsResolver;
      this.keyStore = keyStore;
    }

    internal HttpClient getHttpClient(string clientId) => _httpClients.GetOrAdd(clientId ?? string.Empty, _ => new HttpClient());

    /// <summary>
    /// The gateway knows this server by its tenant id (the client id the web task and web user clients are checked
    /// against); the primary key pair signs the calls, and every key pair of the keystore can open what the gateway
    /// sends.
    /// </summary>
    internal ClientCredentials _BuildClientCredentials(WebHookGatewayConfiguration config, FSharpOption<WebhookGatewayKeyPair> primaryKey,
      ConcurrentDictionary<string, EncryptionKeyWithPrivateKey> additionalKeys)
    {
      FSharpOption<string> tenantId = config.GetConfiguredTenantId();
      if (tenantId == null) { throw new Exception("Gateway not configured"); }

      EncryptionKeyWithPrivateKey primary = primaryKey == null ? null : WebhookGatewayKeyPairExt.ToEncryptionKeyWithPrivateKey(primaryKey.Value);
      return new ClientCredentials(tenantId.Value, primary, additionalKeys);
    }
  }
}
