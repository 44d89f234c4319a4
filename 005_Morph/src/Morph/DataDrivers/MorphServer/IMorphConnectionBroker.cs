/*
 * Contract for running an async callback against an extended server connection plus a string,
 * where the callback reports its value or an exception as an F# result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

namespace Morph.DataDrivers.MorphServer
{
    public interface IMorphConnectionBroker
    {
        Task<TResult> DoServerInteractionAsync<TResult>(
            Func<MorphServerExtendedConnection, string, Task<FSharpResult<TResult, Exception>>> callback,
            CancellationToken cancellationToken);
    }
}
