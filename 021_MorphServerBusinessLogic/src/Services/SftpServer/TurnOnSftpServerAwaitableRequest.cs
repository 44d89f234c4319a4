/*
 * Request to turn the SFTP server on. It carries the initiator context and cancellation token into
 * the awaitable base, which is typed with SftpServerState and object, and passes default as the
 * base's second constructor argument.
 */
using System.Threading;
using Morph.Server.BusinessLogic.Model.SftpServer;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.SftpServer;

public sealed class TurnOnSftpServerAwaitableRequest :
  SftpServerAwaitableRequestBase<SftpServerState, object>
{

  public TurnOnSftpServerAwaitableRequest(
    InitiatorContext initiatorContext,
    CancellationToken cancellationToken)
    : base(initiatorContext, default, cancellationToken)
  {
  }
}
