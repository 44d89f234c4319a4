using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;

/// <summary>
/// The checks of <see cref="IAuthorizationService"/> for callers that pass no cancellation token.
/// </summary>
public static class AuthorizationServiceExtensions
{
    public static Task<AuthorizationResult> AuthorizeAsync(this IAuthorizationService service, InitiatorContext initiatorContext, object resource, IEnumerable<IAuthorizationRequirement> requirements) =>
        service.AuthorizeAsync(initiatorContext, resource, requirements, CancellationToken.None);

    public static Task<AuthorizationResult> AuthorizeAsync(this IAuthorizationService service, InitiatorContext initiatorContext, IEnumerable<IAuthorizationRequirement> requirements) =>
        service.AuthorizeAsync(initiatorContext, requirements, CancellationToken.None);

    /// <summary>
    /// The check under the argument names some controllers give it (principal, resource, operations, token).
    /// </summary>
    public static Task<AuthorizationResult> AuthorizeAsync(this IAuthorizationService service, InitiatorContext principal, object resource, IEnumerable<IAuthorizationRequirement> operations, CancellationToken token) =>
        service.AuthorizeAsync(principal, resource, operations, token);
}
