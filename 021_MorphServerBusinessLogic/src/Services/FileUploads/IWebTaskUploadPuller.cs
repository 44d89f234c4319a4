/*
 * Pairs a check and an action over the same upload flow task and computing agent: whether uploads
 * should be pulled, and pulling them.
 */
using Morph.Server.BusinessLogic.Services.ComputingAgents;

namespace Morph.Server.BusinessLogic.Services.FileUploads;

public interface IWebTaskUploadPuller
{
    Task<bool> ShouldPullUploads(UploadFlowTask flowTask, IComputingAgent computingAgent);
    Task PullUploadsAsync(UploadFlowTask flowTask, IComputingAgent computingAgent);
}
