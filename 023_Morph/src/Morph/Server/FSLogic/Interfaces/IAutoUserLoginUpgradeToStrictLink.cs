using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserSignIn;
using System;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Service to perform auto-upgrade to strict user login within the user sign-in logic.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::Microsoft.FSharp.Core.Interface]
    public interface IAutoUserLoginUpgradeToStrictLink
    {
        /// <summary>
        /// Failure is returned as an exception value; on success the returned data replaces the
        /// input.
        /// </summary>
        Task<Microsoft.FSharp.Core.FSharpResult<SigninApprovedData, System.Exception>> UpgradeToStrictUserLoginAsync(InitiatorContext initiatorContext, SigninApprovedData signinApprovedData);
    }
}
