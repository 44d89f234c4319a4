/*
 * Routes one computation message to the abstract method for the computation's run-session source
 * kind. The choice depends on the runtime type of computation.RunSessionSourceType: Catalog,
 * RegularTask, WebTask, APIEndpoint or SqlQuery. Derived handlers supply all five methods and
 * receive the source object already cast.
 */
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using static Morph.Server.FSLogic.Models.RunSessionSourceType;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers
{
    /// <summary>
    ///     This handler handle computation source type
    /// </summary>
    public abstract class
        ComputationSourceDependedMessageHandler<TEvent> : MessageHandlerBase<TEvent>, IComputationMessageHandler
        where TEvent : class
    {
        /// <summary>
        /// The message is cast with `as`. A message of another type reaches the typed method as
        /// null instead of throwing here.
        /// </summary>
        public async Task HandleAsync(Computation computation, object message)
        {
            // The type patterns pick the case. A source type outside the five listed, or a null
            // source type, falls to default.
            switch (computation.RunSessionSourceType)
            {
                case RunSessionSourceType.Catalog catalog:
                    await HandleCatalogComputationAsync(computation, message as TEvent, catalog);
                    break;
                case RegularTask task:
                    await HandleTaskComputationAsync(computation, message as TEvent, task);
                    break;
                case WebTask webTask:
                    await HandleWebTaskComputationAsync(computation, message as TEvent, webTask);
                    break;
                case APIEndpoint customApiEndpoint:
                    await HandleCustomApiEndpointAsync(computation, message as TEvent, customApiEndpoint);
                    break;
                case SqlQuery sqlQuery:
                    await HandleSqlQueryComputationAsync(computation, message as TEvent, sqlQuery);
                    break;
                default:
                    // An unrecognised source kind throws NotSupportedException to the caller
                    // before any handler method runs.
                    throw new NotSupportedException();
            }
        }

        protected abstract Task HandleTaskComputationAsync(Computation computation, TEvent message, RegularTask task);
        protected abstract Task HandleWebTaskComputationAsync(Computation computation, TEvent message, WebTask webTask);

        protected abstract Task HandleCatalogComputationAsync(Computation computation, TEvent message, RunSessionSourceType.Catalog catalog);

        /// <summary>
        /// Requests built from custom API endpoints arrive here with the matched APIEndpoint
        /// source.
        /// </summary>
        protected abstract Task HandleCustomApiEndpointAsync(Computation computation, TEvent message,
            APIEndpoint customApiEndpoint);

        protected abstract Task HandleSqlQueryComputationAsync(Computation computation, TEvent message,
            SqlQuery sqlQuery);
    }
}
