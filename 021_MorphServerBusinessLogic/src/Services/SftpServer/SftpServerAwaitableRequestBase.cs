using Morph.Server.FSLogic.Models;
using System.Threading;

#nullable enable

namespace Morph.Server.BusinessLogic.Services.SftpServer
{
    /// <summary>
    /// A base class for awaitable requests to the Sftp server
    /// </summary>
    /// <typeparam name="TResult">The result of the request</typeparam>
    /// <typeparam name="TRequest">The type of the request object</typeparam>
    public abstract class SftpServerAwaitableRequestBase<TResult, TRequest>(InitiatorContext initiatorContext, TRequest request, CancellationToken cancellationToken) : AwaitableRequest<TResult, TRequest>(initiatorContext, request, cancellationToken)
    {

    }
}
