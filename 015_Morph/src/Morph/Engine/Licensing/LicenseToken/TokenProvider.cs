/*
 * Builds a desktop license provider from a server address and the process environment, then serves
 * license requests through it. The two-argument create makes the API client, takes the desktop
 * details from the environment and opens a token cache at the desktop's cache path. Each license,
 * refresh and token call wraps this provider and the cancellation token in a task object and runs
 * it through TplPrimitives.runAsTask. Disposing the provider disposes the API client.
 */
namespace Morph.Engine.Licensing.LicenseToken
{
  using System;
  using System.Threading;
  using System.Threading.Tasks;
  using Morph.DataDrivers.ExtendedMorphSdk;
  using Morph.Engine.Licensing.Types;
  using Morph.FSContracts;
  using Morph.FSContracts.LicensingTypes;
  using Morph.Server.Sdk.Model;
  using Ply;
  
  [System.Serializable()]
  internal sealed partial class TokenProvider :
    global::Morph.Engine.Licensing.Types.IRefreshableLicenseProvider,
    global::System.IDisposable
  {
    /// <summary>
    /// Set only through the constructor called by create; the task objects reach these fields
    /// through the provider passed to them.
    /// </summary>
    internal ITokenCache tokenCache;
    internal IExtendedMorphServerApiClient serverApiClient;
    internal DesktopEnvironmentInfo desktopEnvInfo;
    internal static IExtendedMorphServerApiClient create(Uri uri)
    {
      var apiClientConfig = new ClientConfiguration();
      apiClientConfig.ApiUri = uri;
      // Each API operation is limited to 10 seconds.
      apiClientConfig.OperationTimeout = global::System.TimeSpan.FromSeconds(10d);
      return new ExtendedMorphServerApiClient(apiClientConfig, null);
    }
    
    internal static global::Morph.Engine.Licensing.Types.ILicenseProvider create(Uri uri, EnvironmentInfo processEnvInfo)
    {
      var apiClient = create(uri);
      DesktopEnvironmentInfo desktopInfo;
      var input = processEnvInfo;
      var commandLineInfo = input as EnvironmentInfo.CommandLine;
      DesktopEnvironmentInfo outerResult;
      // Command-line and server environments get no desktop details; both go to Helper.systemfail
      // with the same message.
      if (commandLineInfo != null)
      {
        outerResult = Helper.systemfail<DesktopEnvironmentInfo>("システム エラー. コマンドライン アプリケーションまたはサーバーのトークン プロバイダーが実装されていない場合.  > パターン一致が失敗しました 'processEnvInfo'");
      }
      else
      {
        var serverInfo = input as EnvironmentInfo.Server;
        DesktopEnvironmentInfo innerResult;
        if (serverInfo != null)
        {
          innerResult = Helper.systemfail<DesktopEnvironmentInfo>("システム エラー. コマンドライン アプリケーションまたはサーバーのトークン プロバイダーが実装されていない場合.  > パターン一致が失敗しました 'processEnvInfo'");
        }
        else
        {
          // Any other EnvironmentInfo case is cast to Desktop here. A null environment passes both
          // type checks and fails when Item is read.
          var desktopItem = ((EnvironmentInfo.Desktop)input).Item;
          innerResult = desktopItem;
        }
        outerResult = innerResult;
      }
      
      desktopInfo = outerResult;
      // The cache location comes from the desktop details, so those must be resolved first.
      var cache = new TokenCache(desktopInfo.TokenCachePath);
      return new TokenProvider(apiClient, cache, desktopInfo);
    }
    
    /// <summary>
    /// The provider's own Dispose casts the API client to IDisposable and disposes it.
    /// </summary>
    void global::System.IDisposable.Dispose()
    {
      ((IDisposable)serverApiClient).Dispose();
    }
    
    Task<LicenseSource> global::Morph.Engine.Licensing.Types.IRefreshableLicenseProvider.ObtainRefreshedLicenseSourceAsync(CancellationToken cancellationToken)
    {
      return TplPrimitives.runAsTask(new ObtainRefreshedLicenseSourceTask(this, cancellationToken));
    }
    
    Task<LicenseSource> global::Morph.Engine.Licensing.Types.ILicenseProvider.ObtainLicenseSourceAsync(CancellationToken cancellationToken)
    {
      return TplPrimitives.runAsTask(new ObtainLicenseSourceTask(this, cancellationToken));
    }
    
    internal Task<TokenResult> obtainTokenResponseAsync(CancellationToken cancellationToken)
    {
      return TplPrimitives.runAsTask(new ObtainTokenResponseTask(this, cancellationToken));
    }
    
    internal Task<TokenResult> refreshInternalAsync(CancellationToken cancellationToken)
    {
      return TplPrimitives.runAsTask(new RefreshInternalTask(this, cancellationToken));
    }
  }
}
