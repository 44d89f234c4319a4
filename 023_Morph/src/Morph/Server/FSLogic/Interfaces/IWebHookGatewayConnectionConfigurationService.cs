/*
 * Declares the contract for reading and changing the server's web hook gateway connection settings
 * and the key pairs it holds; every call except the configuration read is asynchronous and takes a
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.Interfaces
{
    public interface IWebHookGatewayConnectionConfigurationService
{
  /// <summary>
  /// Only this change carries an initiator context; the key pair calls below take none.
  /// </summary>
  Task ChangeGatewayConnectionAsync(InitiatorContext initiator, ChangeGatewayConnectionRequest r, CancellationToken cancellationToken);

  /// <summary>
  /// Gets current configuration without calling the gateway
  /// </summary>
  WebHookGatewayConfiguration GetCurrentConfiguration();

  Task ChangePrimaryKeyPairAsync(ChangePrimaryKeyPairRequest r, CancellationToken cancellationToken);

  Task RemoveKeyPairAsync(RemoveKeyPairRequest r, CancellationToken cancellationToken);

  Task<GatewayKeyPairContainer> GenerateNewKeyPairAsync(CancellationToken cancellationToken);
}
}
