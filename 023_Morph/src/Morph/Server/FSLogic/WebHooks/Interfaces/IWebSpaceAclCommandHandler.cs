/*
 * Declares the commands that change a web space's access list. Each takes the initiator's context,
 * a command record and a cancellation token. Single-entry add and update return the resulting ACL
 * item. Batch delete, suspend and activate report only a bool, and batch upsert returns a combined
 * result.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.WebHooks.Interfaces
{
    public interface IWebSpaceAclCommandHandler
    {
        Task<WebSpaceAclItem> AddWebSpaceUserAsync(
            InitiatorContext initiatorContext,
            AddWebSpaceAclEmail command,
            CancellationToken cancellationToken);

        Task<WebSpaceAclItem> UpdateWebSpaceAclEmailAsync(
            InitiatorContext initiatorContext,
            UpdateWebSpaceAclEmail command,
            CancellationToken cancellationToken);

        /// <summary>
        /// For batch delete, suspend and activate, the bool is the only outcome this contract
        /// exposes, so no per-entry results come back through it.
        /// </summary>
        Task<bool> BatchDeleteWebSpaceAclAsync(
            InitiatorContext initiatorContext,
            BatchDeleteWebSpaceAcl command,
            CancellationToken cancellationToken);

        Task<bool> BatchSuspendWebSpaceAclAsync(
            InitiatorContext initiatorContext,
            BatchSuspendWebSpaceAcl command,
            CancellationToken cancellationToken);

        Task<bool> BatchActivateWebSpaceAclAsync(
            InitiatorContext initiatorContext,
            BatchActivateWebSpaceAcl command,
            CancellationToken cancellationToken);

        Task<BatchUpsertWebSpaceAclEmailResult> BatchUpsertWebSpaceAclEmailAsync(
            InitiatorContext initiatorContext,
            BatchUpsertWebSpaceAclEmail command,
            CancellationToken cancellationToken);
    }
}
