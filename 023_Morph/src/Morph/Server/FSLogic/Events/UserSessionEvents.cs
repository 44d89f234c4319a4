using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserSignIn;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// An event about a user session (the session handlers and hubs take every one of them); the journal records it
    /// among the user actions, under its type name.
    /// </summary>
    [Serializable]
    public abstract class UserSessionBaseEvent : EventBaseWithContext
    {
        protected UserSessionBaseEvent()
        {
        }

        protected UserSessionBaseEvent(InitiatorContext initiatorContext)
            : base(null, "events", initiatorContext)
        {
            this.eventName = this.GetType().Name;
        }

        public override EventSourceType EventSource => EventSourceType.SystemDefault();
    }

    /// <summary>Raised when the session service opened a session.</summary>
    [Serializable]
    public sealed class UserSessionStartedEvent : UserSessionBaseEvent
    {
        public UserSessionStartedEvent(UserSessionBase session, InitiatorContext initiatorContext)
            : base(initiatorContext)
        {
            Session = session;
        }

        public UserSessionBase Session { get; }
    }

    /// <summary>Raised when a request renewed its session.</summary>
    [Serializable]
    public sealed class UserSessionRenewedEvent : UserSessionBaseEvent
    {
        public UserSessionRenewedEvent(UserSessionBase session, InitiatorContext initiatorContext)
            : base(initiatorContext)
        {
            Session = session;
        }

        public UserSessionBase Session { get; }
    }

    /// <summary>Raised when the session service closed a session, with the reason.</summary>
    [Serializable]
    public sealed class UserSessionClosedEvent : UserSessionBaseEvent
    {
        public UserSessionClosedEvent(UserSessionBase session, UserSessionCloseReason reason, InitiatorContext initiatorContext)
            : base(initiatorContext)
        {
            Session = session;
            Reason = reason;
        }

        public UserSessionBase Session { get; }

        public UserSessionCloseReason Reason { get; }
    }

    /// <summary>Raised after a sign-in through an identity provider opened its session; the sign-in registration records it.</summary>
    [Serializable]
    public sealed class IdPSucceededSigninEvent : EventBaseWithInitiator
    {
        public IdPSucceededSigninEvent(InitiatorContext initiatorContext, IdPSucceededSigninData data)
            : base(initiatorContext)
        {
            Data = data;
        }

        public IdPSucceededSigninData Data { get; }
    }

    /// <summary>Removes the kept sessions that ended longer ago than <see cref="KeepExpiredFor"/>.</summary>
    [Serializable]
    public sealed class CleanupSessions
    {
        public CleanupSessions(TimeSpan keepExpiredFor)
        {
            KeepExpiredFor = keepExpiredFor;
        }

        public TimeSpan KeepExpiredFor { get; }
    }

    /// <summary>The command that runs <see cref="CleanupSessions"/> on the event bus; its result is the count of removed sessions.</summary>
    [Serializable]
    public sealed class CleanupSessionAwaitableCommand : AwaitableRequest<int, CleanupSessions>
    {
        public CleanupSessionAwaitableCommand(InitiatorContext initiatorContext, CleanupSessions request, System.Threading.CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }
}
