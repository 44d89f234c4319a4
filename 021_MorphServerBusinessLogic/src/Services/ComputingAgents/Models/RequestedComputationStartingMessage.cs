using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents.Models
{
    /// <summary>
    /// Describes a scheduled requst from a server to a remote host to start a task with concrete properties.
    /// </summary>
    public class RequestedComputationStartingMessage : ComputationMessageBase
    {
        public RequestedComputationStartingMessage(Computation computation,
            RunSessionOptions sessionOptions,
            IServerSpace serverSpace,
            ServerJob serverJob)
        {
            Computation = computation;
            SessionOptions = sessionOptions;
            ServerSpace = serverSpace;
            ServerJob = serverJob;
        }

        public Computation Computation { get; }
        public RunSessionOptions SessionOptions { get; }
        public IServerSpace ServerSpace { get; }
        public ServerJob ServerJob { get; }
    }
}
