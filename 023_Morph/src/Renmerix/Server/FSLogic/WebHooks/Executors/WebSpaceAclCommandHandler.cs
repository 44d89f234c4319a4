/*
 * Exposes web space access-list commands as Task-returning methods, each of which builds a flow
 * object from WebSpaceAclSyncHelpers and runs it with TplPrimitives.runAsTask from Ply. Every flow
 * is given this handler along with the caller's context, command and cancellation token. Through
 * the handler, a flow can reach the three internal fields: the sync client, the configuration
 * retriever and the authorization service. Nothing in this class assigns those fields.
 * ConvertToException turns a gateway sync error into the exception type matching its case, tagged
 * with the affected web space.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ply;
using App.Connectors;
using Renmerix.Server.FSLogic.Models;
using Renmerix.Server.FSLogic.Models.WebTasks;
using Renmerix.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Renmerix.Server.FSLogic.WebHooks.Interfaces;
using Renmerix.Server.FSLogic.WebHooks.Exceptions;
using Microsoft.FSharp.Core;

namespace Renmerix.Server.FSLogic.WebHooks.Executors
{		
	[Serializable]
	public class WebSpaceAclCommandHandler: IWebSpaceAclCommandHandler
	{
		internal IWebSpaceAclSyncClient webSpaceAclSyncClient;
		
		internal IWebAutomationConfigurationRetriever webAutomationConfigurationRetriever;
		
		internal IAuthorizationService authorizationService;
		
		/// <summary>
		/// Checks NotFound, Validation and GenericError in that order and treats any other case as
		/// Unreachable, so the value must be one of those four cases for the final cast to succeed.
		/// Every branch except Validation reads only the first entry of errorMessages, which
		/// therefore needs at least one item. The web space id is always wrapped as Some.
		/// </summary>
		public Exception ConvertToException(WebSpaceId webSpaceId, GatewayWebSyncError errorResult) => 
					errorResult.IsNotFound? new GatewayItemNotFoundException(
						FSharpOption<WebSpaceId>.Some(webSpaceId), ((GatewayWebSyncError.NotFound)errorResult).item.errorMessages[0]): 
					errorResult.IsValidation? new GatewayDataValidationException(
						FSharpOption<WebSpaceId>.Some(webSpaceId), ((GatewayWebSyncError.Validation) errorResult)._message, ((GatewayWebSyncError.Validation) errorResult)._errors): 
					errorResult.IsGenericError? new GatewayGenericException(
						FSharpOption<WebSpaceId>.Some(webSpaceId), ((GatewayWebSyncError.GenericError)errorResult).item.errorMessages[0]): 
					new GatewayUnreachableException(
						FSharpOption<WebSpaceId>.Some(webSpaceId), ((GatewayWebSyncError.Unreachable)errorResult).item.errorMessages[0]);

		/// <summary>
		/// Every command method below follows this same pattern and differs only in the flow type
		/// it builds and the result type of the Task.
		/// </summary>
		public Task<WebSpaceAclItem> AddWebSpaceUserAsync(InitiatorContext initiatorContext, AddWebSpaceAclEmail command, CancellationToken cancellationToken) => 
					TplPrimitives.runAsTask<WebSpaceAclItem>(new WebSpaceAclSyncHelpers.AddWebSpaceUserFlow(this, initiatorContext, command, cancellationToken));

		public Task<BatchUpsertWebSpaceAclEmailResult> BatchUpsertWebSpaceAclEmailAsync(InitiatorContext initiatorContext, BatchUpsertWebSpaceAclEmail command, CancellationToken cancellationToken) => 
					TplPrimitives.runAsTask<BatchUpsertWebSpaceAclEmailResult>(new WebSpaceAclSyncHelpers.BatchUpsertWebSpaceAclEmailFlow(this, initiatorContext, command, cancellationToken));

		/// <summary>
		/// The batch delete, suspend and activate commands report only a bool, while the
		/// single-item add and update commands return the affected WebSpaceAclItem.
		/// </summary>
		public Task<bool> BatchDeleteWebSpaceAclAsync(InitiatorContext initiatorContext, BatchDeleteWebSpaceAcl command, CancellationToken cancellationToken) => 
					TplPrimitives.runAsTask<bool>(new WebSpaceAclSyncHelpers.BatchDeleteWebSpaceAclFlow(this, initiatorContext, command, cancellationToken));

		public Task<WebSpaceAclItem> UpdateWebSpaceAclEmailAsync(InitiatorContext initiatorContext, UpdateWebSpaceAclEmail command, CancellationToken cancellationToken) => 
					TplPrimitives.runAsTask<WebSpaceAclItem>(new WebSpaceAclSyncHelpers.UpdateWebSpaceAclEmailFlow(this, initiatorContext, command, cancellationToken));

		public Task<bool> BatchSuspendWebSpaceAclAsync(InitiatorContext initiatorContext, BatchSuspendWebSpaceAcl command, CancellationToken cancellationToken) => 
					TplPrimitives.runAsTask<bool>(new WebSpaceAclSyncHelpers.BatchSuspendWebSpaceAclFlow(this, initiatorContext, command, cancellationToken));

		public Task<bool> BatchActivateWebSpaceAclAsync(InitiatorContext initiatorContext, BatchActivateWebSpaceAcl command, CancellationToken cancellationToken) => 
					TplPrimitives.runAsTask<bool>(new WebSpaceAclSyncHelpers.BatchActivateWebSpaceAclFlow(this, initiatorContext, command, cancellationToken));
	}
}
