/*
 * Request to turn the SFTP server off. It carries the initiator context and cancellation token
 * into the awaitable base, which is typed with SftpServerState and object, and passes default as
 * the base's second constructor argument.
 */
using System.Threading;
using Morph.Server.BusinessLogic.Model.SftpServer;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.SftpServer;

public sealed class TurnOffSftpServerAwaitableRequest :
  SftpServerAwaitableRequestBase<SftpServerState, object>
{
  public TurnOffSftpServerAwaitableRequest(InitiatorContext initiatorContext, CancellationToken cancellationToken)
    : base(initiatorContext, default, cancellationToken)
  {
  }
}
