/*
 * Looks up users and groups in an OpenID identity provider by fully qualified name and returns
 * each as an F# option. It also reads user data from a set of user tokens and tests the client
 * connection. Capability flags say whether user and group lookup are available and whether user
 * lookup is deferred, and two arrays describe the form fields for users and for groups.
 */
using Morph.Server.FSLogic.Models;
using Microsoft.FSharp.Core;

namespace Morph.Server.BusinessLogic.Services.IdP.OpenId;

public interface IOpenIdIdPGraph
{
    bool CanResolveUser { get; }
    bool CanResolveGroup { get; }

    bool DefersResolvingUser { get; }

    IdPFormFieldConfiguration[] UserFields { get; }
    IdPFormFieldConfiguration[] GroupFields { get; }

    Task<FSharpOption<IdPExtUser>> ResolveUserOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken = default);
    Task<FSharpOption<IdPExtGroup>> ResolveGroupOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken = default);
    Task<IdPExtUserData> GetUserDataAsync(OpenIdUserTokens tokens, CancellationToken cancellationToken = default);
    Task TestClientConnectionAsync(CancellationToken cancellationToken);
}
