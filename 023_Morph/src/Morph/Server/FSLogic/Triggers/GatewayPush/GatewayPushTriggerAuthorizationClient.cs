/*
 * Authorization client for gateway push triggers. It starts the authorization flow for a
 * configuration and job by running an F# authorization workflow as a Task. It also turns API sync
 * failures into plain exceptions, mapping validation errors with the partitions validation mapper.
 */
using App.Connectors;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks.Executors;
using Morph.WebHook.ApiModels;
using System;
using System.Threading;
using System.Threading.Tasks;
using Ply;

namespace Morph.Server.FSLogic.Triggers.GatewayPush;

[Serializable]
public class GatewayPushTriggerAuthorizationClient :
    SyncClientBase,
    IGatewayPushTriggerAuthorizationClient
{
    internal IGatewayPushTypeHandlerRegistry registry;
    internal IWebHookApiClientFactory apiClientFactory;

    /// <inheritdoc />
    public Exception TranslateApiSyncError(Exception ex, CancellationToken cancellationToken)
    {
        // The base-class translator receives the partitions validation error mapper, so validation
        // DTOs in the failure become partition-flavoured sync errors.
        var self = this;
        FSharpFunc<ValidationErrorDto, GatewaySyncValidationErrorBase> validationErrorTranslator =
            ComparisonHelpers.GatewayPushTriggerWorkflows.PartitionsValidationErrorMapper.Instance;
        
        var sync = self.TranslateApiSyncError2(ex, validationErrorTranslator, null, cancellationToken);
        // The translated sync error supplies only the message; the original exception is kept as
        // the inner exception so its type and stack survive.
        return new Exception(sync.AsMessage(), ex);
    }

    /// <inheritdoc />
    public Task<AuthorizationInitializationResponse> InitializeAuthorizationAsync(
        GatewayPushConfiguration config,
        GatewayPushAuthorizationInitParams initParams,
        ServerJob serverJob,
        CancellationToken ct)
    {
        // runAsTask turns the workflow object into a Task, so the work starts through the workflow
        // rather than in this method.
        return TplPrimitives.runAsTask<AuthorizationInitializationResponse>(
            new ComparisonHelpers.GatewayPushTriggerWorkflows.AuthorizationWorkflow(this, config, initParams, serverJob, ct));
    }
}
