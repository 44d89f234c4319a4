using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Service that is responsible for managing web hook endpoints
    /// </summary>
    public interface IWebHookEndpointManagementService
{
  /// <summary>
  /// Returns all endpoints this system has, paginated
  /// </summary>
  Task<ListEndpointsResponse> ListWebHookEndpointsAsync(CancellationToken cancellationToken);

  /// <summary>
  /// Creates a new endpoint through forwarding request to Web Hook Gateway
  /// </summary>
  Task<GatewayOperationResult<CreateEndpointResponse>> CreateEndpointAsync(InitiatorContext initiatorContext, CreateEndpointRequest r, CancellationToken cancellationToken);

  /// <summary>
  /// Renames endpoint
  /// </summary>
  Task<GatewayOperationResult<WebHookEndpoint>> RenameEndpointAsync(InitiatorContext initiatorContext, RenameEndpointRequest r, CancellationToken cancellationToken);

  /// <summary>
  /// Changes endpoint authentication
  /// </summary>
  Task<GatewayOperationResult<WebHookEndpoint>> ChangeEndpointAuthenticationAsync(InitiatorContext initiatorContext, ChangeAuthenticationRequest r, CancellationToken cancellationToken);

  /// <summary>
  /// Executes a task bound change
  /// </summary>
  Task<GatewayOperationResult<WebHookEndpoint>> ChangeEndpointTaskBoundAsync(InitiatorContext initiatorContext, ChangeEndpointTaskBoundRequest r, CancellationToken cancellationToken);

  /// <summary>
  /// Marks endpoint deleted
  /// </summary>
  Task DeleteEndpointAsync(InitiatorContext initiatorContext, DeleteEndpointRequest r, CancellationToken cancellationToken);

  /// <summary>
  /// Returns endpoint by id
  /// </summary>
  Task<FSharpOption<WebHookEndpoint>> TryGetWebHookEndpointByIdAsync(string id, CancellationToken cancellationToken);

  /// <summary>
  /// Clears endpoint queue
  /// </summary>
  Task<GatewayOperationResult<WebHookEndpoint>> ClearEndpointQueueAsync(InitiatorContext initiatorContext, ClearEndpointRequest r, CancellationToken cancellationToken);

  /// <summary>
  /// Changes endpoint secret
  /// </summary>
  Task<GatewayOperationResult<ChangeEndpointSecretResponse>> ChangeEndpointSecretAsync(InitiatorContext initiatorContext, ChangeEndpointSecretRequest r, CancellationToken cancellationToken);
}
}
