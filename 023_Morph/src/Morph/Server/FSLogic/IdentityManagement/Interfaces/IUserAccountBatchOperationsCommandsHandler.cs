using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UsersManagementModels;

namespace Morph.Server.FSLogic.IdentityManagement.Interfaces
{
    /// <summary>
    /// Commands on many user accounts at once.
    /// </summary>
    public interface IUserAccountBatchOperationsCommandsHandler
    {
        /// <summary>Sets one state on the accounts named; gives how many accounts changed.</summary>
        Task<int> MassUserAccountStateChange(InitiatorContext initiatorContext, BatchUserAccountStateChangeRequest stateChangeRequest, CancellationToken cancellationToken);
    }
}
