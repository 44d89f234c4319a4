using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Morph.AgentContracts.RPCModels.Files;
using Morph.CSContracts.Logging;
using ProtoBuf.Grpc;

namespace Morph.Agent.RPCControllers;

internal partial class AgentRpcController
{
    /// <summary>
    /// As the WCF entry point did: the lookup runs on a pool thread and is waited for at most one
    /// minute. On timeout the call fails while the worker keeps running and its result is dropped.
    /// Each path is converted in turn; a failing path fails the whole call.
    /// </summary>
    public async Task<GetLongPathNamesResponseDto> GetLongPathNames(GetLongPathNamesRequestDto request, CallContext context = default)
    {
        var sw = Stopwatch.StartNew();
        try
        {
            var workerTask = Task.Run(() => request.PhysicalPath.Select(_fileSystemAgentProvider.GetLongPathName).ToArray());
            var oneMinuteDelayTask = Task.Delay(TimeSpan.FromMinutes(1));

            if (await Task.WhenAny(workerTask, oneMinuteDelayTask).ConfigureAwait(false) != workerTask)
                throw new Exception($"{nameof(GetLongPathNames)} failed to execute in time (60 seconds). That really should not take more than a few seconds. Something is wrong.");

            return new GetLongPathNamesResponseDto
            {
                PathNames = await workerTask.ConfigureAwait(false)
            };
        }
        finally
        {
            sw.Stop();
            Loggers.Agent.Verbose("{Operation} done in {Elapsed}", nameof(GetLongPathNames), sw.Elapsed);
        }
    }
}
