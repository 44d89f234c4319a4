using System.Threading.Tasks;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Services;
using Morph.Server.FSLogic.Utils;

namespace Morph.Server.FSLogic.Triggers
{
    /// <summary>
    /// Sends a response from a hosted executor to TriggerAgent.
    /// </summary>
    public interface IHostedExecutorResponseSender
    {
        /// <summary>
        /// Asynchronously sends a response message.
        /// </summary>
        /// <param name="message">The message to send.</param>
        /// <returns>A task representing the asynchronous send operation.</returns>
        Task SendMessageAsync(HostedExecutorMessageEnvelope message);
    }
}
