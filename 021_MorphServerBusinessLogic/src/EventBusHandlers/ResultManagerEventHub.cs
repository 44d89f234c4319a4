/*
 * When a dataset result is removed, finds the computation tied to that result id in the message's
 * normalized space and removes it from the computations collection. Blank ids are rejected. More
 * than one match is an error and leaves the collection unchanged. No match is silently ignored.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    public sealed class ResultManagerEventHub : QueuedSingleEventHandlerBase<DatasetResultRemoved>
    {
        private readonly IComputationsCollection _computationsCollection;

        public ResultManagerEventHub(IMailboxQueue<DatasetResultRemoved> queue, IServerLogger directLogger, IEventBusService eventBus, IComputationsCollection computationsCollection) : base(queue, directLogger, eventBus)
        {
            _computationsCollection = computationsCollection;
        }
        
        public override Task HandleAsync(DatasetResultRemoved message)
        {
            // Null, empty and whitespace-only ids throw before any search, so a blank id can never
            // match.
            if (string.IsNullOrWhiteSpace(message.ResultId))
            {
                throw new Exception("ResultId is empty");
            }

            // Filters on both result id and normalized space name, so an id shared across spaces
            // matches only within the message's space.
            var filter = new ComputationsSearchFilter()
                .WithResultId(message.ResultId)
                .WithSpaceName(message.SpaceNameNormalized);

            var computations = _computationsCollection.Search(filter);

            // Zero matches: nothing happens. One match: it is removed. For example, three matches
            // skip removal and throw "Too much computations (3) to remove".
            if (computations.Length == 1)
            {
                // The removed entry returned through out is discarded.
                _computationsCollection.TryRemove(computations[0].ComputationId, out _);
            }
            else if (computations.Length > 1)
            {
                throw new Exception($"Too much computations ({computations.Length}) to remove");
            }
            
            return Task.CompletedTask;
        }
    }
}
