/*
 * InitiateAsync turns an InitiateAdminRescueRequest into a response, and Redeem takes a login
 * token and a request token and returns an F# result: Ok with ExtIdPClaimsData, or Error with a
 * string message.
 */
using Morph.Server.FSLogic.Models.UserSignIn.AdminRescueAuth;
using Microsoft.FSharp.Core;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.Interfaces

{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::Microsoft.FSharp.Core.Interface]
    public interface IAdminRescueAuthService
    {
        Task<InitiateAdminRescueResponse> InitiateAsync(InitiateAdminRescueRequest request, CancellationToken cancellationToken);

        Task<Microsoft.FSharp.Core.FSharpResult<Morph.Server.FSLogic.Models.UserSignIn.ExtIdPClaimsData, string>> Redeem(string loginToken, string requestToken, CancellationToken cancellationToken);
    }
}
