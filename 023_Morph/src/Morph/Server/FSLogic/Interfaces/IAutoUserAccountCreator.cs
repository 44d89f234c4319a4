/*
 * Contract that turns sign-in data approved with no user account into a new account.
 * CreateNewAccountAsync returns an F# result, Ok with SigninApprovedData or Error with the
 * exception, so callers match on both cases.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.Users;
using Morph.Server.FSLogic.Models.UsersManagementModels;

using System;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.Interfaces
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::Microsoft.FSharp.Core.Interface]
    public interface IAutoUserAccountCreator
    {
        Task<Microsoft.FSharp.Core.FSharpResult<SigninApprovedData, System.Exception>> CreateNewAccountAsync(global::Morph.Server.FSLogic.Models.InitiatorContext initiatorContext, ApproveButNoUserAccountData virtualAccountData);
    }
}
