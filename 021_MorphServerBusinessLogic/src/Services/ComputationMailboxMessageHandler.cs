/*
 * Bridges the untyped mailbox entry point to a typed handler: HandleAsync casts with as, so a
 * message of another type reaches HandleTypedAsync as null.
 */
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services
{
	public abstract class ComputationMailboxMessageHandler<TEvent> : MessageHandlerBase<TEvent>, IComputationMailboxMessageHandler where TEvent : class
	{
		protected abstract Task HandleTypedAsync(TEvent message);
		
		public async Task HandleAsync(object message)
		{
			await HandleTypedAsync(message as TEvent);
		}
	}

	public interface IComputationMailboxMessageHandler : Morph.Server.FSLogic.Interfaces.IHasKnowMessageTypes
	{
		Task HandleAsync(object message);
	}
}
