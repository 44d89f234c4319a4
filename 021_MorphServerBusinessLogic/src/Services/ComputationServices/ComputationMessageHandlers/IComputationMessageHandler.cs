using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers
{
    /// <summary>
    /// Basic interface for all handlers
    /// </summary>
    public interface IComputationMessageHandler : IHasKnowMessageTypes
    {
        /// <summary>
        /// Handle the message
        /// </summary>
        /// <param name="message">the message from a client</param>
        Task HandleAsync(Computation computation, object message);
    }
}
