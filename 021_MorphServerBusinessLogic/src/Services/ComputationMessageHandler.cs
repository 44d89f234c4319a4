/*
 * Bridges the untyped entry point to a typed handler, like the mailbox variant, but passes along
 * the Computation the message concerns. A message that is not a TEvent arrives as null.
 */
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services
{
	public abstract class ComputationMessageHandler<TEvent> : MessageHandlerBase<TEvent>, IComputationMessageHandler where TEvent : class
	{
		
		protected abstract Task HandleTypedAsync(Computation computation, TEvent message);

		
		public async Task HandleAsync(Computation computation, object message)
		{
			await HandleTypedAsync(computation, message as TEvent);
		}
	}
	
	public interface IComputationMessageHandler:IHasKnowMessageTypes
	{
		Task HandleAsync(Computation computation, object message);
	}
}
