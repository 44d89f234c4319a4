using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersManagementModels;

namespace Morph.Server.FSLogic.IdentityManagement.Interfaces
{
    /// <summary>Sets and removes the internal (password) identity of a user account.</summary>
    public interface IUserIntIdentityCommandsHandler
    {
        Task<IntIdentityEntity> SetUserIntIdentityAsync(InitiatorContext initiatorContext, SetUserIntIdentityRequest request, CancellationToken cancellationToken);

        Task<bool> DeleteUserIntIdentityAsync(InitiatorContext initiatorContext, RemoveUserIntIdentityRequest request, CancellationToken cancellationToken);
    }
}
