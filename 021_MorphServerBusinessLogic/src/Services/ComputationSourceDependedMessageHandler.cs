/*
 * Routes a computation message by where the computation's run session came from. Catalog sources
 * go to HandleCatalogComputationAsync and regular tasks to HandleTaskComputationAsync, each
 * receiving the matched source case.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
	public abstract class ComputationSourceDependedMessageHandler<TEvent> : MessageHandlerBase<TEvent>, IComputationMessageHandler where TEvent : class
	{
		protected abstract Task HandleTaskComputationAsync(Computation computation, TEvent message, RunSessionSourceType.RegularTask task);
		protected abstract Task HandleCatalogComputationAsync(Computation computation, TEvent message, RunSessionSourceType.Catalog catalog);

		public async Task HandleAsync(Computation computation, object message)
		{
			// Any other source type, or a null one, ends in NotImplementedException; the message
			// is cast with as, so a wrong type arrives as null.
			switch (computation.RunSessionSourceType)
			{
				case RunSessionSourceType.Catalog catalog:
					await HandleCatalogComputationAsync(computation, message as TEvent, catalog);
					break;
				case RunSessionSourceType.RegularTask regularTask:
					await HandleTaskComputationAsync(computation, message as TEvent, regularTask);
					break;
				default:
					throw new NotImplementedException();
			}
		}
	}
}
