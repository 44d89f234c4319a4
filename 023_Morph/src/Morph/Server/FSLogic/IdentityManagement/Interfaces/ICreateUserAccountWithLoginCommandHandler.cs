/*
 * Contract for commands that yield a user account together with its login as one
 * UserAccountWithLogin. Both methods take the initiator context, a command of their own type and a
 * cancellation token. The get-or-create form uses its separate GetOrCreateUserAccountWithLogin
 * command rather than an option on the create command.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.Users;
using Morph.Server.FSLogic.Models.UsersManagementModels;

using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.IdentityManagement.Interfaces
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::Microsoft.FSharp.Core.Interface]
    public interface ICreateUserAccountWithLoginCommandHandler
    {
        Task<UserAccountWithLogin> CreateUserAccountWithLogin(
            InitiatorContext initiatorContext,
            CreateUserAccountWithLogin command,
            CancellationToken cancellationToken
            );

        Task<UserAccountWithLogin> GetOrCreateUserAccountWithLogin(
            InitiatorContext initiatorContext,
            GetOrCreateUserAccountWithLogin command,
            CancellationToken cancellationToken
            );

    }
}
