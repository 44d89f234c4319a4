/*
 * Starts a run session for a computation backed by a project file. It needs the computation's
 * project details and builds a start request that points to the local file path. The request also
 * carries the computation's parameters, the caller's upload context, the run options and the
 * computation id. The agent's run-sessions client sends it, and its response is returned. The type
 * holds no state, so one shared instance is used.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Engine;
using Morph.FSContracts;


namespace Morph.Server.BusinessLogic.Services.ComputationServices.RunSessionStartStrategy
{
    public class LocalProjectFileRunSessionStartStrategy : IRunSessionStartStrategy
    {
        public static readonly LocalProjectFileRunSessionStartStrategy Instance = new LocalProjectFileRunSessionStartStrategy();     

        public async Task<RunSessionStartResponse> ExecuteAsync(IComputingAgent computingAgent, Computation computation, UploadRunSessionContext uploadRunSessionContext)
        {
            // Throws before the agent is contacted when the computation has no project path.
            if (computation.ProjectDetails.IsNone())
                throw new Exception("Project path not defined for computation");

            var request = new RunSessionStartRequest
            (
                new ProjectReference.LocalFile(computation.ProjectDetails.Value.ProjectPath),
                computation.Parameters, 
                uploadRunSessionContext, 
                computation.RunSessionOptions, 
                computation.ComputationId 
            );
            
            return await computingAgent.RunSessionsClient.Start(request);
        }
    }
}
