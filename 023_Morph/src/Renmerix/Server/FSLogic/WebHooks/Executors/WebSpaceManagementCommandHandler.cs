/*
 * Handles commands that create and patch web spaces and edit their allowed and blocked domain
 * lists. Each call becomes a flow object from WebSpaceCommandBuilders, which
 * TplPrimitives.runAsTask runs as a Task. Every flow is given this handler, through which it can
 * reach the five internal dependencies: the web space sync client, spaces service, gateway
 * settings resolver, event pipe and configurations database context. PushUpdate is internal, so it
 * can be called only from within the same assembly. ConvertToException maps gateway sync errors to
 * exceptions for an optional web space id.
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
using Renmerix.Server.FSLogic.WebHooks.Exceptions;
using Microsoft.FSharp.Core;

namespace Renmerix.Server.FSLogic.WebHooks.Executors
{		
	[Serializable]
	public class WebSpaceManagementCommandHandler: IWebSpaceManagementCommandHandler
	{
		internal IWebSpaceSyncClient webSpaceSyncClient;
		
		internal ISpacesService spacesService;
		
		internal IWebHookGatewaySettingResolver settingsResolver;
		
		internal IEventBusPipe<WebSpaceManagementCommandHandler> eventPipe;
		
		internal IConfigurationsDbContext configurationsDbContext;
		
		/// <summary>
		/// The id arrives as an option and is passed on unchanged, so it may be None. The case
		/// order, the fall-through to Unreachable and the reliance on the first error message are
		/// the same as in the ACL handler.
		/// </summary>
		public Exception ConvertToException(FSharpOption<WebSpaceId> webSpaceId, GatewayWebSyncError errorResult) => 
					errorResult.IsNotFound? new GatewayItemNotFoundException(webSpaceId, ((GatewayWebSyncError.NotFound)errorResult).item.errorMessages[0]): 
					errorResult.IsValidation? new GatewayDataValidationException(webSpaceId, ((GatewayWebSyncError.Validation) errorResult)._message, ((GatewayWebSyncError.Validation) errorResult)._errors): 
					errorResult.IsGenericError? new GatewayGenericException(webSpaceId, ((GatewayWebSyncError.GenericError)errorResult).item.errorMessages[0]): 
					new GatewayUnreachableException(webSpaceId, ((GatewayWebSyncError.Unreachable)errorResult).item.errorMessages[0]);

		
		/// <summary>
		/// Runs PushUpdateFlow with a configurations database scope supplied by the caller,
		/// alongside the stored web space entity and the gateway update command to send.
		/// </summary>
		internal Task<WebSpaceAggregated> PushUpdate(IConfigurationsDbScope scope, 
					WebSpaceEntity webSpace, 
					UpdateGatewayWebSpace syncCommand, 
					CancellationToken cancellationToken) => 
					TplPrimitives.runAsTask<WebSpaceAggregated>(new WebSpaceCommandBuilders.PushUpdateFlow(this, scope, webSpace, syncCommand, cancellationToken));

		public Task<WebSpaceAggregated> CreateWebSpaceAsync(InitiatorContext initiatorContext, CreateWebSpace command, CancellationToken cancellationToken) => 
					TplPrimitives.runAsTask<WebSpaceAggregated>(new WebSpaceCommandBuilders.CreateWebSpaceStart(this, initiatorContext, command, cancellationToken));

		/// <summary>
		/// Returns an FSharpResult whose error side is typed as object, so callers must inspect the
		/// result for the failure case rather than expect only a thrown exception.
		/// </summary>
		public Task<FSharpResult<WebSpaceAggregated, object>> PathWebSpaceAsync(InitiatorContext initiatorContext, PatchWebSpace command, CancellationToken cancellationToken) => 
					TplPrimitives.runAsTask<FSharpResult<WebSpaceAggregated, object>>(new WebSpaceCommandBuilders.PatchWebSpaceStart(this, command, cancellationToken));

		/// <summary>
		/// The allow-list and block-list operations come in matching pairs: adding a domain returns
		/// AddWebSpacePermittedDomainOkResult, while batch deletion returns the updated
		/// WebSpaceAggregated.
		/// </summary>
		public Task<AddWebSpacePermittedDomainOkResult> AddWebSpaceAllowListDomain(InitiatorContext initiatorContext, AddWebSpaceAllowListDomain command, CancellationToken cancellationToken) => 
					TplPrimitives.runAsTask<AddWebSpacePermittedDomainOkResult>(new WebSpaceCommandBuilders.AddAllowListDomainStart(this, command, cancellationToken));

		public Task<WebSpaceAggregated> BatchDeleteWebSpaceAllowListDomains(InitiatorContext initiatorContext, BatchDeleteWebSpaceAllowListDomains command, CancellationToken cancellationToken) => 
					TplPrimitives.runAsTask<WebSpaceAggregated>(new WebSpaceCommandBuilders.BatchDeleteAllowListStart(this, command, cancellationToken));

		public Task<AddWebSpacePermittedDomainOkResult> AddWebSpaceBlockListDomain(InitiatorContext initiatorContext, AddWebSpaceBlockListDomain command, CancellationToken cancellationToken) => 
					TplPrimitives.runAsTask<AddWebSpacePermittedDomainOkResult>(new WebSpaceCommandBuilders.AddBlockListDomainStart(this, command, cancellationToken));

		public Task<WebSpaceAggregated> BatchDeleteWebSpaceBlockListDomains(InitiatorContext initiatorContext, BatchDeleteWebSpaceBlockListDomains command, CancellationToken cancellationToken) => 
					TplPrimitives.runAsTask<WebSpaceAggregated>(new WebSpaceCommandBuilders.BatchDeleteBlockListStart(this, command, cancellationToken));
	}
}
