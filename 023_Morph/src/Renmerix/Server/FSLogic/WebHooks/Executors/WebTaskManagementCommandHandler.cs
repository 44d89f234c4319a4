/*
 * Manages web tasks by wrapping a WebTaskCommandBuilders flow in TplPrimitives.runAsTask for each
 * operation: create, update, patch, delete, sync and removal of orphan endpoints. Besides these
 * commands, the handler exposes building blocks, and the flows can reach them through the handler
 * reference they receive. ComposeParametersAsync resolves a parameter configuration for a space.
 * ComposeWebTaskContent turns that outcome plus update data into WebTaskContent. PushWebTaskAsync
 * runs the push flow for a task against a gateway web space. The five internal fields hold the
 * sync client, space service resolver, feature resolver, event bus pipe and configurations
 * database context used by those flows.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ply;
using App.Connectors;
using Renmerix.Server.FSLogic.Models;
using Renmerix.Server.FSLogic.Models.WebHookGateway;
using Renmerix.Server.FSLogic.Models.WebTasks;
using Renmerix.Server.FSLogic.Interfaces;
using Renmerix.Server.FSLogic.WebHooks.Interfaces;
using Microsoft.FSharp.Core;

namespace Renmerix.Server.FSLogic.WebHooks.Executors
{		
	[Serializable]
	public class WebTaskManagementCommandHandler: IWebTaskManagementCommandHandler
	{
		internal IWebTaskSyncClient webTaskSyncClient;
		
		internal ISpaceServiceResolver spaceServiceResolver;
		
		internal IWebAutomationFeatureResolver featureResolver;
		
		internal IEventBusPipe<WebTaskManagementCommandHandler> eventBusPipe;
		
		internal IConfigurationsDbContext configurationsDbContext;
		
		/// <summary>
		/// existingConfiguration is optional and may be None. The resulting ComposeParametersResult
		/// either carries the composed project and configuration or, in its ProjectError and
		/// ProjectPathNotSpecified cases, fallback values.
		/// </summary>
		public Task<ComposeParametersResult> ComposeParametersAsync(IServerSpace space, 
					UpdateParametersConfiguration parameters, 
					FSharpOption<WebTaskParametersConfiguration> existingConfiguration) => 
					TplPrimitives.runAsTask<ComposeParametersResult>(new WebTaskCommandBuilders.ComposeParametersFlow(this, space, parameters, existingConfiguration));

		/// <summary>
		/// Both error cases still produce content by using their fallback project and fallback
		/// parameter configuration. Any other case is cast to ComposedConfiguration and its two
		/// items are used, so a result of some further case would fail that cast.
		/// </summary>
		public WebTaskContent ComposeWebTaskContent(WebTaskUpdateData data, ComposeParametersResult composeParametersResult) => 
					composeParametersResult.IsProjectError? WebTaskCommandBuilders.ComposeContent(
						data, ((ComposeParametersResult.ProjectError)composeParametersResult)._fallbackProject, ((ComposeParametersResult.ProjectError)composeParametersResult)._fallbackParametersConfig): 
					composeParametersResult.IsProjectPathNotSpecified? WebTaskCommandBuilders.ComposeContent(
						data, ((ComposeParametersResult.ProjectPathNotSpecified)composeParametersResult)._fallbackProject, ((ComposeParametersResult.ProjectPathNotSpecified)composeParametersResult)._fallbackParametersConfig): 
					WebTaskCommandBuilders.ComposeContent(
						data, ((ComposeParametersResult.ComposedConfiguration)composeParametersResult).item1, ((ComposeParametersResult.ComposedConfiguration)composeParametersResult).item2);

		/// <summary>
		/// Gateway failures are returned as a GatewayWebSyncError on the error side of the
		/// FSharpResult, which leaves the caller to decide whether to convert them. The expected
		/// etag is optional and is handed straight to the flow.
		/// </summary>
		public Task<FSharpResult<GatewayWebTask, GatewayWebSyncError>> PushWebTaskAsync(GatewayWebSpaceFqn gatewayWebSpaceFqn, 
					WebTaskEntity webTask, 
					FSharpOption<DocumentVersion> expectedSyncEtag, 
					CancellationToken cancellationToken) => 
					TplPrimitives.runAsTask<FSharpResult<GatewayWebTask, GatewayWebSyncError>>(new WebTaskCommandBuilders.PushWebTaskFlow(this, gatewayWebSpaceFqn, webTask, expectedSyncEtag, cancellationToken));

		public Task<WebTaskAggregated> CreateWebTaskAsync(InitiatorContext initiatorContext, CreateWebTask command, CancellationToken cancellationToken) => 
					TplPrimitives.runAsTask<WebTaskAggregated>(new WebTaskCommandBuilders.CreateWebTaskFlow(this, initiatorContext, command, cancellationToken));

		public Task<WebTaskAggregated> UpdateWebTaskAsync(InitiatorContext initiatorContext, UpdateWebTask command, CancellationToken cancellationToken) => 
					TplPrimitives.runAsTask<WebTaskAggregated>(new WebTaskCommandBuilders.UpdateWebTaskFlow(this, initiatorContext, command, cancellationToken));

		/// <summary>
		/// As with the web space patch, the result is an FSharpResult with an object-typed error,
		/// which the caller has to inspect.
		/// </summary>
		public Task<FSharpResult<WebTaskAggregated, object>> PatchWebTaskAsync(InitiatorContext initiatorContext, PatchWebTask command, CancellationToken cancellationToken) => 
					TplPrimitives.runAsTask<FSharpResult<WebTaskAggregated, object>>(new WebTaskCommandBuilders.PatchWebTaskFlow(this, initiatorContext, command, cancellationToken));

		public Task<bool> DeleteWebTaskAsync(InitiatorContext initiatorContext, DeleteWebTask command, CancellationToken cancellationToken) => 
					TplPrimitives.runAsTask<bool>(new WebTaskCommandBuilders.DeleteWebTaskFlow(this, initiatorContext, command));

		public Task<WebTaskAggregated> SyncWebTaskAsync(InitiatorContext initiatorContext, SyncWebTask command, CancellationToken cancellationToken) => 
					TplPrimitives.runAsTask<WebTaskAggregated>(new WebTaskCommandBuilders.SyncWebTaskFlow(this, initiatorContext, command, cancellationToken));

		public Task<bool> DeleteOrphanWebTaskEndpointAsync(InitiatorContext initiatorContext, DeleteOrphanWebTaskEndpoint command, CancellationToken cancellationToken) => 
					TplPrimitives.runAsTask<bool>(new WebTaskCommandBuilders.DeleteOrphanWebTaskEndpointFlow(this, initiatorContext, command, cancellationToken));
	}
}
