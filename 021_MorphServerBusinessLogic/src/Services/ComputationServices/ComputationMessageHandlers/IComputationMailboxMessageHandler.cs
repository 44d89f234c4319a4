/*
 * Contract for handling an untyped message asynchronously, with no Computation argument, plus the
 * inherited known-type reporting.
 */
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers;

public interface IComputationMailboxMessageHandler : IHasKnowMessageTypes
{
    Task HandleAsync(object message);
}
