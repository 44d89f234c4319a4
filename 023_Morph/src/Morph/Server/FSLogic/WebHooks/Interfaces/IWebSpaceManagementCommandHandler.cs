/*
 * Declares the commands that create and edit a web space and its allowed and blocked domain lists.
 * Each takes the initiator's context, a command and a cancellation token. Create and both batch
 * domain deletes return the aggregated web space, and both add-domain calls share one result type.
 */
using System.Threading.Tasks;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.WebHooks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.WebHooks.Interfaces
{
    public interface IWebSpaceManagementCommandHandler
    {
        Task<WebSpaceAggregated> CreateWebSpaceAsync(
            InitiatorContext initiatorContext, 
            CreateWebSpace command, 
            CancellationToken cancellationToken);

        /// <summary>
        /// Unlike the other members, patching returns an F# Result whose error side is typed only
        /// as object, so callers must check its runtime type.
        /// </summary>
        Task<FSharpResult<WebSpaceAggregated, object>> PathWebSpaceAsync(
            InitiatorContext initiatorContext, 
            PatchWebSpace command, 
            CancellationToken cancellationToken);

        Task<AddWebSpacePermittedDomainOkResult> AddWebSpaceAllowListDomain(
            InitiatorContext initiatorContext, 
            AddWebSpaceAllowListDomain command, 
            CancellationToken cancellationToken);

        Task<AddWebSpacePermittedDomainOkResult> AddWebSpaceBlockListDomain(
            InitiatorContext initiatorContext, 
            AddWebSpaceBlockListDomain command, 
            CancellationToken cancellationToken);

        Task<WebSpaceAggregated> BatchDeleteWebSpaceAllowListDomains(
            InitiatorContext initiatorContext, 
            BatchDeleteWebSpaceAllowListDomains command, 
            CancellationToken cancellationToken);

        Task<WebSpaceAggregated> BatchDeleteWebSpaceBlockListDomains(
            InitiatorContext initiatorContext, 
            BatchDeleteWebSpaceBlockListDomains command, 
            CancellationToken cancellationToken);
    }
}
