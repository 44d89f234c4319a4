using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces.IdP;

public interface IOAuthIdPIntegration : IConfigurableIdPIntegration
{
    Task<Uri> GetUserSignInUrlAsync(string state, IPkceCodeChallenge? codeChallenge, CancellationToken cancellationToken = default);
    Task<IdPExtUserData> GetUserDataAsync(string code, IPkceCodeChallenge? codeChallenge, CancellationToken cancellationToken = default);
    Task TestClientConnection(CancellationToken cancellationToken = default);
    Task<FSharpOption<string>> MapSignInErrorAsync(string errorCode, string errorSubcode, string errorDescription, CancellationToken cancellationToken);
}

public interface IOAuthIdPIntegration<TCredentials> : IConfigurableIdPIntegration<TCredentials>, IOAuthIdPIntegration
    where TCredentials : class, IOAuthCredentials
{
}
