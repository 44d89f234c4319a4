/*
 * Browsing client for gateway push triggers. It lists remote partitions and the folders under a
 * path by building F# workflows and running them as Tasks. It also turns API sync failures into
 * exceptions through the base-class translator, using the folders validation error mapper for
 * every failure it translates.
 */
using App.Connectors;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks.Executors;
using System.Threading;
using System.Threading.Tasks;
using System;
using Morph.Server.FSLogic.Interfaces;
using Morph.WebHook.ApiModels;
using Ply;

namespace Morph.Server.FSLogic.Triggers.GatewayPush;

/// <summary>
/// Client for browsing remote partitions and folders for gateway push triggers.
/// </summary>
[Serializable]
public class GatewayPushTriggerBrowsingClient : SyncClientBase, IGatewayPushTriggerBrowsingClient
{
    internal IWebHookApiClientFactory apiClientFactory;
    
    /// <inheritdoc />
    public Task<FoldersListResponse> ListFoldersAsync(
        GatewayPushConfiguration config,
        FSharpOption<string> partition,
        string path,
        CancellationToken ct
    )
    {
        return TplPrimitives.runAsTask<FoldersListResponse>(
            new ComparisonHelpers.GatewayPushTriggerWorkflows.BrowseFoldersWorkflow(this, config, partition, path, ct));
    }

    /// <inheritdoc />
    public Exception TranslateApiSyncError(Exception ex, CancellationToken cancellationToken)
    {
        var self = this;
        // The folders validation mapper is used even when a failure comes from partition listing,
        // because this translator does not know which operation failed.
        FSharpFunc<ValidationErrorDto, GatewaySyncValidationErrorBase> validationErrorTranslator =
            ComparisonHelpers.GatewayPushTriggerWorkflows.FoldersValidationErrorMapper.Instance;
        
        var sync = self.TranslateApiSyncError2(ex, validationErrorTranslator, null, cancellationToken);
        // The original exception becomes the inner exception, and the message comes from the
        // translated sync error.
        return new Exception(sync.AsMessage(), ex);
    }

    /// <inheritdoc />
    public Task<PartitionsListResponse> ListPartitionsAsync(GatewayPushConfiguration config, CancellationToken ct)
    {
        // Like ListFoldersAsync, this only builds the workflow from the configuration and token
        // and hands it to runAsTask to get a Task.
        return TplPrimitives.runAsTask<PartitionsListResponse>(
            new ComparisonHelpers.GatewayPushTriggerWorkflows.PartitionsWorkflow(this, config, ct));
    }
}
