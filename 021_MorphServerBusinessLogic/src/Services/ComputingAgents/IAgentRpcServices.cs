/*
 * RPC calls to an agent: appending to a dataset, building a board chart dataset, creating an input
 * dataset ticket from a local file and sending a trigger host command. The first two take a
 * distributed job Guid, and only the chart call accepts a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.ComputingAgents.Models.DatasetOps;
using Morph.Server.BusinessLogic.Services.DatasetOperations;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

public interface IAgentRpcServices
{
    Task<DatasetAppendResult> AppendDatasetAsync(DatasetAppendRequest request, System.Guid distributedJobId);
    Task<BoardChartDatasetResult> CreateChartDatasetAsync(BoardChartDatasetRequest request, System.Guid distributedJobId, CancellationToken cancellationToken = default);
    /// <summary>
    /// The result is a tuple of a string and a nullable long.
    /// </summary>
    Task<(string, long?)> CreateInputDatasetTicketFromLocalFileAsync(string spaceName, string datasetFilePath, long? estimatedSize, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns ValueTask, so the result may be awaited only once.
    /// </summary>
    ValueTask SendTriggerHostCommand(TriggerHostCommandData request);
}
