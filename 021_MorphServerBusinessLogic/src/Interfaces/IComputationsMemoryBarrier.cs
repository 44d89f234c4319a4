using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.BusinessLogic.Interfaces
{
    /// <summary>
    /// Stops new computations of a run-as account while its memory is short.
    /// </summary>
    public interface IComputationsMemoryBarrier
    {
        void SetBarrier(RunAsAccountRef runAsAccountRef, string reason);

        void DropBarrier(RunAsAccountRef runAsAccountRef);

        bool HasBarrierFor(IComputingAgent computingAgent);

        bool HasBarrierFor(IServerSpace serverSpace);
    }
}
