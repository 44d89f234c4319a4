/*
 * Builds API clients for the WebHook gateway. Every public Build method reads the current gateway
 * settings and gets a connection configuration for the gateway URL, reusing one cached
 * configuration while the URL stays the same. It then assembles client credentials from every key
 * pair in the key store plus the primary key pair named by the settings. Finally it constructs the
 * client with an HTTP client obtained for the credentials' client id. Most builders return that
 * client id with the client, while the tenant-scoped builders instead require the caller's tenant
 * id to match it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.WebHook.ApiModels;
using Morph.WebHook.Client;
using System.Net.Http;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Morph.Server.FSLogic.WebHooks
{
  [Serializable]
  public partial class WebHookApiClientFactory : IWebHookApiClientFactory
  {
    /// <summary>
    /// Read afresh on every build, so a settings change applies to the next client built.
    /// </summary>
    internal IWebHookGatewaySettingResolver settingsResolver;
    internal IWebhookGatewayKeystore keyStore;
    /// <summary>
    /// Single-entry cache of the last connection configuration and the gateway Uri it was built
    /// for; a null value is F# None, meaning nothing cached yet.
    /// </summary>
    internal FSharpOption<CachedConnectionConfiguration<ConnectionConfiguration, Uri>> _cachednfiguration;

    /// <summary>
    /// Returns None (null in C#) when the settings hold no primary public-key hash; otherwise
    /// returns the key store's lookup for that hash, which may itself be None.
    /// </summary>
    internal FSharpOption<WebhookGatewayKeyPair> TryGetPrimaryKeyPair()
    {
      FSharpOption<string> primaryKeyHash = settingsResolver.WebHookGatewaySettings.publicKeyHash;
      return primaryKeyHash == null ? null : keyStore.TryGetKeyPairByPublicHash(primaryKeyHash.Value);
    }

    /// <summary>
    /// Throws unless the settings are configured and carry a gateway URL, so no client can be built
    /// without one. Example: two calls with the same Uri return the same cached object, while a
    /// call with a different Uri builds a new configuration and overwrites the cache.
    /// </summary>
    internal ConnectionConfiguration _BuildConnectionConfiguration(WebHookGatewayConfiguration config)
    {
      if (!config.IsConfigured()) { throw new Exception("Gateway not configured"); }

      FSharpOption<Uri> gatewayUrlOrNull = config.gatewayUri;
      if (gatewayUrlOrNull == null) { throw new Exception("Gateway url not set"); }

      Uri gatewayUri = gatewayUrlOrNull.Value;
      FSharpOption<CachedConnectionConfiguration<ConnectionConfiguration, Uri>> cachedConfigurationOrNull = _cachednfiguration;
      if (cachedConfigurationOrNull != null)
      {
        CachedConnectionConfiguration<ConnectionConfiguration, Uri> cachedConfiguration = cachedConfigurationOrNull.Value;
        // Compared with the Uri equality operator, not by reference.
        if (cachedConfiguration.Url == gatewayUri)
        {
          return cachedConfiguration.ConnectionConfiguration;
        }
      }

      // The base URL is the Uri's string form; the user agent is derived from this assembly with
      // the server name passed alongside it.
      var connectionConfiguration =
        new ConnectionConfiguration()
        .WithBaseUrl(gatewayUri.ToString())
        .WithServerUserAgent(typeof(WebHookApiClientFactory).Assembly, "EMServer");

      _cachednfiguration = FSharpOption<CachedConnectionConfiguration<ConnectionConfiguration, Uri>>.Some(
        new CachedConnectionConfiguration<ConnectionConfiguration, Uri>(connectionConfiguration, gatewayUri));
      return connectionConfiguration;
    }

    /// <summary>
    /// Collects every key pair in the key store, keyed by public-key hash, and hands them to
    /// _BuildClientCredentials together with the current settings and the primary key pair, which
    /// may be None.
    /// </summary>
    internal ClientCredentials _BuildCurrentClientCredentials()
    {
      var additionalKeys = new ConcurrentDictionary<string, EncryptionKeyWithPrivateKey>();

      // Add all additional keys
      foreach (WebhookGatewayKeyPair x in keyStore.GetKeyPairs())
      {
        // TryAdd keeps the first pair for a hash; if a later pair has the same hash, it is dropped
        // without error.
        bool success = additionalKeys.TryAdd(x.publicKeyHash, WebhookGatewayKeyPairExt.ToEncryptionKeyWithPrivateKey(x));
      }

      FSharpOption<WebhookGatewayKeyPair> primaryKey = TryGetPrimaryKeyPair();
      WebHookGatewayConfiguration config = settingsResolver.WebHookGatewaySettings;
      return this._BuildClientCredentials(config, primaryKey, additionalKeys);
    }

    /// <summary>
    /// The string in the tuple is the client id of the credentials the client was built with.
    /// </summary>
    public Tuple<IWebHookClient, string> BuildWebHookApiClient()
    {
      WebHookGatewayConfiguration gatewayConfiguration = settingsResolver.WebHookGatewaySettings;
      ConnectionConfiguration connectionConfiguration = this._BuildConnectionConfiguration(gatewayConfiguration);
      ClientCredentials clientCredentials = this._BuildCurrentClientCredentials();
      var webHookClient = new WebHookClient(connectionConfiguration, clientCredentials, getHttpClient(clientCredentials.ClientId));
      return new Tuple<IWebHookClient, string>(webHookClient, clientCredentials.ClientId);
    }

    public Tuple<IMessageClient, string> BuildMessagesApiClient()
    {
      WebHookGatewayConfiguration gatewayConfiguration = settingsResolver.WebHookGatewaySettings;
      ConnectionConfiguration connectionConfiguration = this._BuildConnectionConfiguration(gatewayConfiguration);
      ClientCredentials clientCredentials = this._BuildCurrentClientCredentials();
      var webHookClient = new MessageClient(connectionConfiguration, clientCredentials, getHttpClient(clientCredentials.ClientId));
      return new Tuple<IMessageClient, string>(webHookClient, clientCredentials.ClientId);
    }

    public Tuple<IWebSpaceClient, string> BuildWebSpacesApiClient()
    {
      WebHookGatewayConfiguration gatewayConfiguration = settingsResolver.WebHookGatewaySettings;
      ConnectionConfiguration connectionConfiguration = this._BuildConnectionConfiguration(gatewayConfiguration);
      ClientCredentials clientCredentials = this._BuildCurrentClientCredentials();
      var webHookClient = new WebSpaceClient(connectionConfiguration, clientCredentials, getHttpClient(clientCredentials.ClientId));
      return new Tuple<IWebSpaceClient, string>(webHookClient, clientCredentials.ClientId);
    }

    /// <summary>
    /// Rejects null, empty or whitespace tenant ids before any configuration or credentials are
    /// built.
    /// </summary>
    public IWebTaskClient BuildWebTasksApiClient(string tenantId)
    {
      if (string.IsNullOrWhiteSpace(tenantId))
      {
        throw new ArgumentException("TenantId is not set", nameof(tenantId));
      }

      WebHookGatewayConfiguration gatewayConfiguration = settingsResolver.WebHookGatewaySettings;
      ConnectionConfiguration connectionConfiguration = this._BuildConnectionConfiguration(gatewayConfiguration);
      ClientCredentials clientCredentials = this._BuildCurrentClientCredentials();
      // Case-insensitive: tenant "Abc" is accepted for client id "ABC". Any other value means the
      // current credentials belong to a different tenant, so an exception is thrown instead of a
      // client being returned.
      if (string.Equals(tenantId, clientCredentials.ClientId, StringComparison.InvariantCultureIgnoreCase))
      {
        return new WebTaskClient(connectionConfiguration, clientCredentials, getHttpClient(clientCredentials.ClientId));
      }

      throw new Exception("TenantId changed");
    }
    /// <summary>
    /// Same tenant checks as BuildWebTasksApiClient, producing a user client instead.
    /// </summary>
    public IWebSpaceUserClient BuildWebUsersClient(string tenantId)
    {
      if (string.IsNullOrWhiteSpace(tenantId))
      {
        throw new ArgumentException("TenantId is not set", nameof(tenantId));
      }

      WebHookGatewayConfiguration gatewayConfiguration = settingsResolver.WebHookGatewaySettings;
      ConnectionConfiguration connectionConfiguration = this._BuildConnectionConfiguration(gatewayConfiguration);
      ClientCredentials clientCredentials = this._BuildCurrentClientCredentials();
      if (string.Equals(tenantId, clientCredentials.ClientId, StringComparison.InvariantCultureIgnoreCase))
      {
        return new WebSpaceUserClient(connectionConfiguration, clientCredentials, getHttpClient(clientCredentials.ClientId));
      }

      throw new Exception("TenantId changed");
    }

    public Tuple<IWebTaskExecutionClient, string> BuildWebTaskExecutionClient()
    {
      WebHookGatewayConfiguration gatewayConfiguration = settingsResolver.WebHookGatewaySettings;
      ConnectionConfiguration connectionConfiguration = this._BuildConnectionConfiguration(gatewayConfiguration);
      ClientCredentials clientCredentials = this._BuildCurrentClientCredentials();
      var webHookClient = new WebTaskExecutionClient(connectionConfiguration, clientCredentials, getHttpClient(clientCredentials.ClientId));
      return new Tuple<IWebTaskExecutionClient, string>(webHookClient, clientCredentials.ClientId);
    }

    /// <summary>
    /// Unlike the other tuple builders, this also returns the connection configuration used, which
    /// may be the shared cached instance.
    /// </summary>
    public Tuple<IClientClient, string, ConnectionConfiguration> BuildTenantApiClient()
    {
      WebHookGatewayConfiguration gatewayConfiguration = settingsResolver.WebHookGatewaySettings;
      ConnectionConfiguration connectionConfiguration = this._BuildConnectionConfiguration(gatewayConfiguration);
      ClientCredentials clientCredentials = this._BuildCurrentClientCredentials();
      var webHookClient = new ClientClient(connectionConfiguration, clientCredentials, getHttpClient(clientCredentials.ClientId));
      return new Tuple<IClientClient, string, ConnectionConfiguration>(webHookClient, clientCredentials.ClientId, connectionConfiguration);
    }
  }

}
