using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.FSLogic.Events
{
    // The events the run-as accounts manager raises about the run-as accounts (the workers' Windows
    // accounts) and their workers.

    /// <summary>The run-as accounts or their workers changed; the active workers of each account now.</summary>
    [Serializable]
    public sealed class RunAsAccountCollectionChangedEvent : SystemEventBase
    {
        public RunAsAccountCollectionChangedEvent(ActiveLinkedAgent[] activeLinkedAgents)
        {
            ActiveLinkedAgents = activeLinkedAgents;
        }

        public ActiveLinkedAgent[] ActiveLinkedAgents { get; }
    }

    /// <summary>A run-as account was created with this configuration.</summary>
    [Serializable]
    public sealed class RunAsAccountConfigurationCreatedEvent : EventBaseWithInitiator
    {
        public RunAsAccountConfigurationCreatedEvent(InitiatorContext initiatorContext, ExternalRunAsAccountSettings configuration)
            : base(initiatorContext)
        {
            Configuration = configuration;
        }

        public ExternalRunAsAccountSettings Configuration { get; }
    }

    /// <summary>A run-as account configuration changed, from <see cref="Before"/> to <see cref="After"/>.</summary>
    [Serializable]
    public sealed class RunAsAccountConfigurationChangedEvent : EventBaseWithInitiator
    {
        public RunAsAccountConfigurationChangedEvent(InitiatorContext initiatorContext, ExternalRunAsAccountSettings before, ExternalRunAsAccountSettings after)
            : base(initiatorContext)
        {
            Before = before;
            After = after;
        }

        public ExternalRunAsAccountSettings Before { get; }

        public ExternalRunAsAccountSettings After { get; }
    }

    /// <summary>A run-as account was deleted; <see cref="Old"/> is its last configuration.</summary>
    [Serializable]
    public sealed class RunAsAccountConfigurationDeletedEvent : EventBaseWithInitiator
    {
        public RunAsAccountConfigurationDeletedEvent(InitiatorContext initiatorContext, ExternalRunAsAccountSettings old)
            : base(initiatorContext)
        {
            Old = old;
        }

        public ExternalRunAsAccountSettings Old { get; }
    }

    /// <summary>The worker of a run-as account was restarted: a new worker instance replaced the old one.</summary>
    [Serializable]
    public sealed class RunAsAccountRestartedEvent : EventBaseWithInitiator
    {
        public RunAsAccountRestartedEvent(InitiatorContext initiatorContext, ExternalRunAsAccountSettings runAsAccountSettings, Guid oldAgentInstanceId, Guid newAgentInstanceId)
            : base(initiatorContext)
        {
            RunAsAccountSettings = runAsAccountSettings;
            OldAgentInstanceId = oldAgentInstanceId;
            NewAgentInstanceId = newAgentInstanceId;
        }

        public ExternalRunAsAccountSettings RunAsAccountSettings { get; }

        public Guid OldAgentInstanceId { get; }

        public Guid NewAgentInstanceId { get; }
    }

    /// <summary>The worker of a run-as account was recycled: a new worker instance took over from the old one.</summary>
    [Serializable]
    public sealed class RunAsAccountRecycledEvent : EventBaseWithInitiator
    {
        public RunAsAccountRecycledEvent(InitiatorContext initiatorContext, ExternalRunAsAccountSettings runAsAccountSettings, Guid oldAgentInstanceId, Guid newAgentInstanceId)
            : base(initiatorContext)
        {
            RunAsAccountSettings = runAsAccountSettings;
            OldAgentInstanceId = oldAgentInstanceId;
            NewAgentInstanceId = newAgentInstanceId;
        }

        public ExternalRunAsAccountSettings RunAsAccountSettings { get; }

        public Guid OldAgentInstanceId { get; }

        public Guid NewAgentInstanceId { get; }
    }
}
