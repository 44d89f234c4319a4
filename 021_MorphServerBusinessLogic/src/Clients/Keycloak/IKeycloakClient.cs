/*
 * A disposable Keycloak client that reads one user or many, a user's groups, and one group or
 * many. Each call returns its DTO inside an ApiResult.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.RestApi;

namespace Morph.Server.BusinessLogic.Clients.Keycloak;

public interface IKeycloakClient : IDisposable
{
    Task<ApiResult<KeycloakUserDto>> GetUserAsync(string id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Every filter defaults to null, so a call with no arguments leaves username, email and
    /// exactness unset.
    /// </summary>
    Task<ApiResult<KeycloakUserDto[]>> GetUsersAsync(string username = null, string email = null, bool? exact = default, CancellationToken cancellationToken = default);
    Task<ApiResult<KeycloakGroupShortDto[]>> GetUserGroupsAsync(string id, CancellationToken cancellationToken = default);
    /// <summary>
    /// search and exact are optional here in the same way.
    /// </summary>
    Task<ApiResult<KeycloakGroupDto[]>> GetGroupsAsync(string search = null, bool? exact = default, CancellationToken cancellationToken = default);
    Task<ApiResult<KeycloakGroupDto>> GetGroupAsync(string id, CancellationToken cancellationToken = default);
}
