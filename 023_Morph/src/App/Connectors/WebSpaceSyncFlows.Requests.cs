using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks;
using Morph.Server.FSLogic.WebHooks.Executors;
using Morph.WebHook.ApiModels.WebTask;
using Morph.WebHook.Client;
using Ply;

namespace App.Connectors;

// The steps of the web space flows that reach the gateway: each builds the gateway web spaces client, sends its
// request and goes on with its continuation once the answer is there; the runners, error handlers and continuations
// get the constructors their callers use.
static partial class WebSpaceSyncFlows
{
  /// <summary>Awaits the gateway answer, then runs the continuation that holds its awaiter.</summary>
  private static Ply<T> Await<TAwaiter, TResult, T>(ref TAwaiter awaiter, FSharpFunc<Unit, Ply<T>> continuation) where TAwaiter : ICriticalNotifyCompletion
  {
    return TplPrimitives.Binder<T>.Await<TAwaiter, TResult>(ref awaiter, continuation);
  }

  /// <summary>The web space the create and update commands send (the gateway answers with the web space it keeps).</summary>
  private static WebSpaceDto ToWebSpaceDto(string id, string name, string slug, WebSpaceIdentityProvider[] authenticationProviders, WebSpaceDomainRestrictions acceptedDomains)
  {
    var domains = WebSpaceDomainRestrictionDtoMapper.ToDto(acceptedDomains);
    return new WebSpaceDto
    {
      Id = id,
      Name = name,
      Slug = slug,
      State = WebSpaceState.Enabled,
      AuthenticationProviders = WebSpaceIdentityProviderDtoMapper.ToDto(authenticationProviders),
      DomanRestrictionMode = domains.mode,
      WhiteListDomains = domains.whiteListDomains,
      BlackListDomains = domains.blackListDomains
    };
  }

  internal sealed partial class CreateWebSpaceRunner
  {
    internal CreateWebSpaceRunner(WebSpaceSyncClient @this, CreateGatewayWebSpace syncCommand, CancellationToken cancellationToken)
    {
      this.@this = @this;
      this.syncCommand = syncCommand;
      this.cancellationToken = cancellationToken;
    }
  }

  internal sealed partial class CreateWebSpaceErrorHandler
  {
    internal CreateWebSpaceErrorHandler(WebSpaceSyncClient @this, CancellationToken cancellationToken)
    {
      this.@this = @this;
      this.cancellationToken = cancellationToken;
    }
  }

  internal sealed partial class CreateWebSpaceContinuation
  {
    public override Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> Invoke(Unit unitVar) => BuildTenantWebSpace(tenantId, Awaiter.GetResult());
  }

  /// <summary>Creates the web space under the tenant of the client the gateway knows this server as.</summary>
  [Serializable]
  internal sealed class CreateWebSpaceRequest : FSharpFunc<Unit, Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>>
  {
    private readonly WebSpaceSyncClient @this;
    private readonly CreateGatewayWebSpace syncCommand;
    private readonly CancellationToken cancellationToken;

    internal CreateWebSpaceRequest(WebSpaceSyncClient @this, CreateGatewayWebSpace syncCommand, CancellationToken cancellationToken)
    {
      this.@this = @this;
      this.syncCommand = syncCommand;
      this.cancellationToken = cancellationToken;
    }

    public override Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> Invoke(Unit unitVar)
    {
      var (client, tenantId) = @this.webHookApiClientFactory.BuildWebSpacesApiClient();
      var webSpace = ToWebSpaceDto(null, syncCommand.name, syncCommand.slug, syncCommand.authenticationProviders, syncCommand.acceptedDomains);
      webSpace.Description = TextDtoMapper.ToDto(MessageText.NewPlainText(syncCommand.description ?? string.Empty));
      webSpace.WelcomeTitle = syncCommand.welcomeTitle;
      var awaiter = client.Create(webSpace, cancellationToken).GetAwaiter();
      return Await<TaskAwaiter<WebSpaceDto>, WebSpaceDto, FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(ref awaiter, new CreateWebSpaceContinuation(tenantId, awaiter));
    }
  }

  internal sealed partial class UpdateWebSpaceRunner
  {
    internal UpdateWebSpaceRunner(WebSpaceSyncClient @this, UpdateGatewayWebSpace syncCommand, CancellationToken cancellationToken)
    {
      this.@this = @this;
      this.syncCommand = syncCommand;
      this.cancellationToken = cancellationToken;
    }
  }

  internal sealed partial class UpdateWebSpaceErrorHandler
  {
    internal UpdateWebSpaceErrorHandler(WebSpaceSyncClient @this, CancellationToken cancellationToken)
    {
      this.@this = @this;
      this.cancellationToken = cancellationToken;
    }
  }

  internal sealed partial class UpdateWebSpaceContinuation
  {
    public override Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> Invoke(Unit unitVar) => BuildTenantWebSpaceResult(tenantId, Awaiter.GetResult());
  }

  [Serializable]
  internal sealed class UpdateWebSpaceRequest : FSharpFunc<Unit, Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>>
  {
    private readonly WebSpaceSyncClient @this;
    private readonly UpdateGatewayWebSpace syncCommand;
    private readonly CancellationToken cancellationToken;

    internal UpdateWebSpaceRequest(WebSpaceSyncClient @this, UpdateGatewayWebSpace syncCommand, CancellationToken cancellationToken)
    {
      this.@this = @this;
      this.syncCommand = syncCommand;
      this.cancellationToken = cancellationToken;
    }

    public override Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> Invoke(Unit unitVar)
    {
      var (client, _) = @this.webHookApiClientFactory.BuildWebSpacesApiClient();
      var webSpaceId = syncCommand.spaceId.externalWebSpaceId;
      var webSpace = ToWebSpaceDto(webSpaceId, syncCommand.name, syncCommand.slug, syncCommand.authenticationProviders, syncCommand.acceptedDomains);
      var awaiter = client.Update(webSpaceId, webSpace, cancellationToken).GetAwaiter();
      return Await<TaskAwaiter<WebSpaceDto>, WebSpaceDto, FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(ref awaiter,
        new UpdateWebSpaceContinuation(syncCommand.spaceId.tenantId, awaiter));
    }
  }

  internal sealed partial class PreviewUrlRunner
  {
    internal PreviewUrlRunner(WebSpaceSyncClient @this, PreviewWebSpacePublicUrl syncCommand, CancellationToken cancellationToken)
    {
      this.@this = @this;
      this.syncCommand = syncCommand;
      this.cancellationToken = cancellationToken;
    }
  }

  internal sealed partial class PreviewUrlErrorHandler
  {
    internal PreviewUrlErrorHandler(WebSpaceSyncClient @this, CancellationToken cancellationToken)
    {
      this.@this = @this;
      this.cancellationToken = cancellationToken;
    }
  }

  internal sealed partial class PreviewUrlContinuation
  {
    public override Ply<FSharpResult<string, GatewayWebSyncError>> Invoke(Unit unitVar) =>
      new Ply<FSharpResult<string, GatewayWebSyncError>>(FSharpResult<string, GatewayWebSyncError>.NewOk(Awaiter.GetResult()));
  }

  [Serializable]
  internal sealed class PreviewUrlRequest : FSharpFunc<Unit, Ply<FSharpResult<string, GatewayWebSyncError>>>
  {
    private readonly WebSpaceSyncClient @this;
    private readonly PreviewWebSpacePublicUrl syncCommand;
    private readonly CancellationToken cancellationToken;

    internal PreviewUrlRequest(WebSpaceSyncClient @this, PreviewWebSpacePublicUrl syncCommand, CancellationToken cancellationToken)
    {
      this.@this = @this;
      this.syncCommand = syncCommand;
      this.cancellationToken = cancellationToken;
    }

    public override Ply<FSharpResult<string, GatewayWebSyncError>> Invoke(Unit unitVar)
    {
      var (client, _) = @this.webHookApiClientFactory.BuildWebSpacesApiClient();
      var awaiter = client.PreviewPublicUrl(syncCommand.Slug, cancellationToken).GetAwaiter();
      return Await<TaskAwaiter<string>, string, FSharpResult<string, GatewayWebSyncError>>(ref awaiter, new PreviewUrlContinuation(awaiter));
    }
  }

  internal sealed partial class WebSpaceFqnSyncRunner
  {
    internal WebSpaceFqnSyncRunner(WebSpaceSyncClient @this, GatewayWebSpaceFqn gatewayWebSpaceFqn, CancellationToken cancellationToken)
    {
      this.@this = @this;
      this.gatewayWebSpaceFqn = gatewayWebSpaceFqn;
      this.cancellationToken = cancellationToken;
    }
  }

  internal sealed partial class WebSpaceFqnSyncErrorHandler
  {
    internal WebSpaceFqnSyncErrorHandler(WebSpaceSyncClient @this, CancellationToken cancellationToken)
    {
      this.@this = @this;
      this.cancellationToken = cancellationToken;
    }
  }

  internal sealed partial class WebSpaceFqnSyncContinuation
  {
    public override Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> Invoke(Unit unitVar) => MapWebSpaceFqn(gatewayWebSpaceFqn, Awaiter.GetResult());
  }

  /// <summary>Reads the web space the name gives.</summary>
  [Serializable]
  internal sealed class WebSpaceFqnSyncRequest : FSharpFunc<Unit, Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>>
  {
    private readonly WebSpaceSyncClient @this;
    private readonly GatewayWebSpaceFqn gatewayWebSpaceFqn;
    private readonly CancellationToken cancellationToken;

    internal WebSpaceFqnSyncRequest(WebSpaceSyncClient @this, GatewayWebSpaceFqn gatewayWebSpaceFqn, CancellationToken cancellationToken)
    {
      this.@this = @this;
      this.gatewayWebSpaceFqn = gatewayWebSpaceFqn;
      this.cancellationToken = cancellationToken;
    }

    public override Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> Invoke(Unit unitVar)
    {
      var (client, _) = @this.webHookApiClientFactory.BuildWebSpacesApiClient();
      var awaiter = client.GetById(gatewayWebSpaceFqn.externalWebSpaceId, cancellationToken).ConfigureAwait(false).GetAwaiter();
      return Await<ConfiguredTaskAwaitable<WebSpaceDto>.ConfiguredTaskAwaiter, WebSpaceDto, FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(ref awaiter,
        new WebSpaceFqnSyncContinuation(gatewayWebSpaceFqn, awaiter));
    }
  }

  internal sealed partial class WebSpaceFqnLoadRunner
  {
    internal WebSpaceFqnLoadRunner(WebSpaceSyncClient @this, GatewayWebSpaceFqn gatewayWebSpaceFqn, CancellationToken cancellationToken)
    {
      this.@this = @this;
      this.gatewayWebSpaceFqn = gatewayWebSpaceFqn;
      this.cancellationToken = cancellationToken;
    }
  }

  internal sealed partial class WebSpaceFqnLoadErrorHandler
  {
    internal WebSpaceFqnLoadErrorHandler(WebSpaceSyncClient @this, CancellationToken cancellationToken)
    {
      this.@this = @this;
      this.cancellationToken = cancellationToken;
    }
  }

  internal sealed partial class WebSpaceFqnLoadContinuation
  {
    public override Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> Invoke(Unit unitVar) => MapWebSpaceFqnOk(gatewayWebSpaceFqn, Awaiter.GetResult());
  }

  /// <summary>Removes the logo of the web space the name gives (the client's RemoveLogo runs it).</summary>
  [Serializable]
  internal sealed class WebSpaceFqnLoadRequest : FSharpFunc<Unit, Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>>
  {
    private readonly WebSpaceSyncClient @this;
    private readonly GatewayWebSpaceFqn gatewayWebSpaceFqn;
    private readonly CancellationToken cancellationToken;

    internal WebSpaceFqnLoadRequest(WebSpaceSyncClient @this, GatewayWebSpaceFqn gatewayWebSpaceFqn, CancellationToken cancellationToken)
    {
      this.@this = @this;
      this.gatewayWebSpaceFqn = gatewayWebSpaceFqn;
      this.cancellationToken = cancellationToken;
    }

    public override Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> Invoke(Unit unitVar)
    {
      var (client, _) = @this.webHookApiClientFactory.BuildWebSpacesApiClient();
      var awaiter = client.RemoveLogo(gatewayWebSpaceFqn.externalWebSpaceId, cancellationToken).ConfigureAwait(false).GetAwaiter();
      return Await<ConfiguredTaskAwaitable<WebSpaceDto>.ConfiguredTaskAwaiter, WebSpaceDto, FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(ref awaiter,
        new WebSpaceFqnLoadContinuation(gatewayWebSpaceFqn, awaiter));
    }
  }

  internal sealed partial class WebSpaceFqnUploadRunner
  {
    internal WebSpaceFqnUploadRunner(WebSpaceSyncClient @this, GatewayWebSpaceFqn gatewayWebSpaceFqn, Stream stream, CancellationToken cancellationToken)
    {
      this.@this = @this;
      this.gatewayWebSpaceFqn = gatewayWebSpaceFqn;
      this.stream = stream;
      this.cancellationToken = cancellationToken;
    }
  }

  internal sealed partial class WebSpaceFqnFetchErrorHandler
  {
    internal WebSpaceFqnFetchErrorHandler(WebSpaceSyncClient @this, CancellationToken cancellationToken)
    {
      this.@this = @this;
      this.cancellationToken = cancellationToken;
    }
  }

  internal sealed partial class WebSpaceFqnFetchContinuation
  {
    public override Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> Invoke(Unit unitVar) => MapWebSpaceFqnResult(gatewayWebSpaceFqn, Awaiter.GetResult());
  }

  /// <summary>Uploads the logo of the web space the name gives; the stream stays the caller's.</summary>
  [Serializable]
  internal sealed class WebSpaceFqnUploadRequest : FSharpFunc<Unit, Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>>
  {
    private readonly WebSpaceSyncClient @this;
    private readonly GatewayWebSpaceFqn gatewayWebSpaceFqn;
    private readonly Stream stream;
    private readonly CancellationToken cancellationToken;

    internal WebSpaceFqnUploadRequest(WebSpaceSyncClient @this, GatewayWebSpaceFqn gatewayWebSpaceFqn, Stream stream, CancellationToken cancellationToken)
    {
      this.@this = @this;
      this.gatewayWebSpaceFqn = gatewayWebSpaceFqn;
      this.stream = stream;
      this.cancellationToken = cancellationToken;
    }

    public override Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> Invoke(Unit unitVar)
    {
      var (client, _) = @this.webHookApiClientFactory.BuildWebSpacesApiClient();
      var awaiter = client.UploadLogo(gatewayWebSpaceFqn.externalWebSpaceId, stream, cancellationToken).ConfigureAwait(false).GetAwaiter();
      return Await<ConfiguredTaskAwaitable<WebSpaceDto>.ConfiguredTaskAwaiter, WebSpaceDto, FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(ref awaiter,
        new WebSpaceFqnFetchContinuation(gatewayWebSpaceFqn, awaiter));
    }
  }
}
