using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Triggers
{
  public interface ITriggerHostCommandDispatcher
  {
    Task SendCommandAsync(TriggerHostCommandEnvelope command);
    /// <summary>
    /// Failure to lease a worker comes back as the Error case of the result rather than as a thrown
    /// exception, so callers must inspect the result before using the worker.
    /// </summary>
    FSharpResult<ILeasedTriggerWorker, Exception> TryAcquireWorker(IServerSpace space);
  }
}
