/*
 * Wraps web-space gateway calls (create, update, preview the public URL, fetch, and upload or
 * remove the logo) as Task-returning methods. Each method runs an operation object from
 * WebSpaceSyncFlows through Ply's TplPrimitives.runAsTask and hands it this client. Every result
 * is an FSharpResult with GatewayWebSyncError on the error side. The constructor fills the factory
 * field and the eventPipe inherited from SyncClientBase, and the flows receive both through this
 * instance. TranslateApiSyncError turns an exception into a GatewayWebSyncError by delegating to
 * the base class with this client's validation-error mapper.
 */
using Microsoft.FSharp.Core;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using App.Connectors;
using Ply;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks.Interfaces;
using Morph.WebHook.ApiModels;
using CreateGatewayWebSpace = Morph.Server.FSLogic.Models.WebTasks.CreateGatewayWebSpace;
using GatewayWebSpace = Morph.Server.FSLogic.Models.WebTasks.GatewayWebSpace;
using GatewayWebSpaceFqn = Morph.Server.FSLogic.Models.WebTasks.GatewayWebSpaceFqn;
using PreviewWebSpacePublicUrl = Morph.Server.FSLogic.Models.WebTasks.PreviewWebSpacePublicUrl;
using UpdateGatewayWebSpace = Morph.Server.FSLogic.Models.WebTasks.UpdateGatewayWebSpace;
using SyncClientBase = Morph.Server.FSLogic.WebHooks.Executors.SyncClientBase;
using IWebSpaceSyncClient = Morph.Server.FSLogic.WebHooks.Interfaces.IWebSpaceSyncClient;
using GatewaySyncValidationErrorBase = Morph.Server.FSLogic.Models.WebTasks.GatewaySyncValidationErrorBase;

namespace Morph.Server.FSLogic.WebHooks.Executors
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public sealed class WebSpaceSyncClient : SyncClientBase, IWebSpaceSyncClient
  {
    internal IWebHookApiClientFactory webHookApiClientFactory;

    public WebSpaceSyncClient(IWebHookApiClientFactory webHookApiClientFactory, IEventBusPipe<WebSpaceSyncClient> eventPipe)
    {
      // This is the only place the factory is assigned. A null argument is stored as is, and
      // nothing here checks it.
      this.webHookApiClientFactory = webHookApiClientFactory;
      // eventPipe is declared in SyncClientBase. Setting it here makes the base class's logging
      // and error handling use this pipe.
      this.eventPipe = eventPipe;
    }

    // The names IWebSpaceSyncClient gives the calls below.
    public Task<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> CreateWebSpaceAsync(CreateGatewayWebSpace syncCommand, CancellationToken cancellationToken) => CreateWebSpace(syncCommand, cancellationToken);

    /// <summary>
    /// Delegates to PreviewPublicUrl. On success the result carries a plain string.
    /// </summary>
    public Task<FSharpResult<string, GatewayWebSyncError>> PreviewPublicUrlAsync(PreviewWebSpacePublicUrl syncCommand, CancellationToken cancellationToken) => PreviewPublicUrl(syncCommand, cancellationToken);

    public Task<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> GetWebSpaceAsync(GatewayWebSpaceFqn gatewayWebSpaceFqn, CancellationToken cancellationToken) => GetWebSpace(gatewayWebSpaceFqn, cancellationToken);

    public Task<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> RemoveLogoAsync(GatewayWebSpaceFqn gatewayWebSpaceFqn, CancellationToken cancellationToken) => RemoveLogo(gatewayWebSpaceFqn, cancellationToken);

    /// <summary>
    /// Create, get and remove-logo each exist under two names, and the Async-suffixed ones call
    /// these. UpdateAsync and UploadLogoAsync exist only under one name.
    /// </summary>
    public Task<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> CreateWebSpace(CreateGatewayWebSpace syncCommand, CancellationToken cancellationToken) => TplPrimitives.runAsTask<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(new WebSpaceSyncFlows.CreateWebSpaceRunner(this, syncCommand, cancellationToken));

    public Task<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> UpdateAsync(UpdateGatewayWebSpace syncCommand, CancellationToken cancellationToken) => TplPrimitives.runAsTask<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(new WebSpaceSyncFlows.UpdateWebSpaceRunner(this, syncCommand, cancellationToken));

    public Task<FSharpResult<string, GatewayWebSyncError>> PreviewPublicUrl(PreviewWebSpacePublicUrl syncCommand, CancellationToken cancellationToken) => TplPrimitives.runAsTask<FSharpResult<string, GatewayWebSyncError>>(new WebSpaceSyncFlows.PreviewUrlRunner(this, syncCommand, cancellationToken));

    /// <summary>
    /// This runs the WebSpaceFqnSyncRunner, while RemoveLogo, which takes the same fqn argument,
    /// runs the WebSpaceFqnLoadRunner. The runner class decides which call is made.
    /// </summary>
    public Task<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> GetWebSpace(GatewayWebSpaceFqn gatewayWebSpaceFqn, CancellationToken cancellationToken) => TplPrimitives.runAsTask<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(new WebSpaceSyncFlows.WebSpaceFqnSyncRunner(this, gatewayWebSpaceFqn, cancellationToken));

    /// <summary>
    /// ValidationErrorMapper.Instance is the hook that shapes validation failures for web spaces.
    /// The null argument fills the base method's third parameter.
    /// </summary>
    public GatewayWebSyncError TranslateApiSyncError(Exception ex, CancellationToken cancellationToken) => this.TranslateApiSyncError2(ex, WebSpaceSyncFlows.ValidationErrorMapper.Instance, null, cancellationToken);

    public Task<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> RemoveLogo(GatewayWebSpaceFqn gatewayWebSpaceFqn, CancellationToken cancellationToken) => TplPrimitives.runAsTask<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(new WebSpaceSyncFlows.WebSpaceFqnLoadRunner(this, gatewayWebSpaceFqn, cancellationToken));

    /// <summary>
    /// The stream goes to the runner unchanged. This method neither reads, rewinds nor disposes it.
    /// </summary>
    public Task<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> UploadLogoAsync(GatewayWebSpaceFqn gatewayWebSpaceFqn, Stream stream, CancellationToken cancellationToken) => TplPrimitives.runAsTask<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(new WebSpaceSyncFlows.WebSpaceFqnUploadRunner(this, gatewayWebSpaceFqn, stream, cancellationToken));
  }
}
