/*
 * Declares an authentication that checks a request context and returns an F# result of identity or
 * error.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.Authentications
{
    public interface IAuthentication
    {
        Task<FSharpResult<RequestIdentity, AuthenticationError>> AuthenticateAsync
            (ApiServerContext context, CancellationToken cancellationToken);

        /// <summary>
        /// The scheme string is optional, held in an F# option.
        /// </summary>
        FSharpOption<string> AuthSchemeString { get; }
    }
}
