/*
 * Clears the tokenized user and space license caches whenever a DynamicLicensesDashboardChanged
 * message arrives. The handler's queue is typed to that single message type, so HandleAsync needs
 * no dispatch. The message content itself is not read.
 */
namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    using Morph.Server.BusinessLogic.Services;
    using Morph.Server.FSLogic.EventBusHandlers;
    using Morph.Server.FSLogic.Events;
    using Morph.Server.FSLogic.Interfaces;
    using System.Threading.Tasks;

    public sealed class DynamicLicensesDashboardChangedEventHandler: QueuedSingleEventHandlerBase<DynamicLicensesDashboardChanged>
    {
        /// <summary>
        /// The caches inside these two services are the only state this handler touches.
        /// </summary>
        private readonly ITokenizedUserLicensesService _tokenizedUserLicensesService;
        private readonly ITokenizedSpaceLicensesService _tokenizedSpaceLicensesService;

        public  DynamicLicensesDashboardChangedEventHandler(
            IMailboxQueue<DynamicLicensesDashboardChanged> queue,
            IServerLogger directLogger,
            IEventBusService eventBus,
            ITokenizedUserLicensesService tokenizedUserLicensesService,
            ITokenizedSpaceLicensesService tokenizedSpaceLicensesService)
        :
            base(queue, directLogger, eventBus)
        {
            this._tokenizedUserLicensesService = tokenizedUserLicensesService;
            this._tokenizedSpaceLicensesService = tokenizedSpaceLicensesService;
        }

        #region Overrides of QueuedSingleEventHandlerBase<DynamicLicensesDashboardChanged>

        /// <inheritdoc />
        public override Task HandleAsync(DynamicLicensesDashboardChanged message)
        {
            // Both caches are cleared on every message, so a repeated message simply clears them
            // again. Clearing is synchronous, and the returned task is already complete.
            this._tokenizedUserLicensesService.ClearCache();
            this._tokenizedSpaceLicensesService.ClearCache();
            return Task.CompletedTask;
        }

        #endregion Overrides of QueuedSingleEventHandlerBase<DynamicLicensesDashboardChanged>
    }
}
