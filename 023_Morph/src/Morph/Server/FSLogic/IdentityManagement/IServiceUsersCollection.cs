/*
 * Read access to a set of service user accounts: one account found by UserId as an F# option (None
 * when absent), the reserved user names, or all accounts in a dictionary keyed by UserId.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Morph.Server.FSLogic.IdentityManagement
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::Microsoft.FSharp.Core.Interface]
    public interface IServiceUsersCollection
    {
        FSharpOption<UserAccountEntity> TryGetUser(UserId userId);
        string[] GetReservedUserNames();
        IDictionary<UserId, UserAccountEntity> GetAsDict();
    }
}
