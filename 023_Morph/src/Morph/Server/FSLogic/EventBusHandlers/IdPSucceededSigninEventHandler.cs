using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.IdentityManagement.Interfaces;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.EventBusHandlers
{
    /// <summary>
    /// Hands a succeeded sign-in (raised when its session opens) to the sign-in registration, which records it on
    /// the account and starts the wrong password count of an internal identity again.
    /// </summary>
    public sealed class IdPSucceededSigninEventHandler : QueuedSingleEventHandlerBase<IdPSucceededSigninEvent>
    {
        private readonly IIdPSignInRegistrationService signInRegistrationService;

        public IdPSucceededSigninEventHandler(IIdPSignInRegistrationService signInRegistrationService, IMailboxQueue<IdPSucceededSigninEvent> queue,
            IServerLogger directLogger, IEventBusService eventBus)
            : base(queue, directLogger, eventBus)
        {
            this.signInRegistrationService = signInRegistrationService;
        }

        public override Task HandleAsync(IdPSucceededSigninEvent message) =>
            this.signInRegistrationService.RegisterIdPSucceededSignin(message.InitiatorContext, message.Data, CancellationToken.None);
    }
}
