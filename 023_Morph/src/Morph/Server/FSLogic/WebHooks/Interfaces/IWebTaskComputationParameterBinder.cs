using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Engine.RunSession;

namespace Morph.Server.FSLogic.WebHooks.Interfaces
{
    /// <summary>
    /// Turns a web task's parameter configuration, the gateway user's identity and the submitted
    /// form data into run parameters for the engine.
    /// </summary>
    public interface IWebTaskComputationParameterBinder
    {
        /// <summary>Binds an array of WebTask computation input parameter configurations to an array of AssignedParameter instances that can be consumed by the Morph Engine.</summary>
        AssignedParameter[] BindAssignedParameters(
            WebTaskParametersConfiguration webTaskParametersConfiguration,
            GatewayUserIdentity gatewayUserIdentity,
            GatewayWebTaskSubmissionData submissionData);
    }
}
