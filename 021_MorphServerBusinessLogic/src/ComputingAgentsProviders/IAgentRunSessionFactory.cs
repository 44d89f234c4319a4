/*
 * Builds a run session asynchronously from a context and a start request. It returns a pair: an F#
 * result holding either the session or an array of errors, plus an array of warnings.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.Engine.RunSession;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

public interface IAgentRunSessionFactory
{
    Task<Tuple<FSharpResult<RunSession, Error[]>, Warning[]>> BuildRunSession(RunSessionContext sessionContext, RunSessionStartRequest request, CancellationToken cancellationToken);
}
