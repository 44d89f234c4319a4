/*
 * Contract for starting a run session: given a computing agent, the computation and an upload
 * context, ExecuteAsync asynchronously returns the start response.
 */
using System.Threading.Tasks;
using Morph.Engine;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
namespace Morph.Server.BusinessLogic.Services.ComputationServices.RunSessionStartStrategy
{
    public interface IRunSessionStartStrategy
    {
        Task<RunSessionStartResponse> ExecuteAsync(IComputingAgent computingAgent, Computation computation, UploadRunSessionContext uploadRunSessionContext);
    }
}
