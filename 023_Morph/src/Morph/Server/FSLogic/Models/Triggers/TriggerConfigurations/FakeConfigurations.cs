using System;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;

namespace Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations
{
    /// <summary>
    /// A test listener trigger: its filter holds one precondition text.
    /// </summary>
    [Serializable]
    public sealed class FakeListenerConfiguration : ListenerConfiguration
    {
        public FakeListenerConfiguration(CompositeTriggerSourceId id, TriggerSwitch @switch, FSharpOption<string> notes,
            TaskTimeSpan delayBeforeFiring, FakeListenerFilter filter, DocumentVersion documentVersion)
        {
            this.id = id;
            this.Switch = @switch;
            this.notes = notes;
            this.delayBeforeFiring = delayBeforeFiring;
            this.Filter = filter;
            this.documentVersion = documentVersion;
        }

        public TriggerSwitch Switch { get; }

        public TaskTimeSpan DelayBeforeFiring => this.delayBeforeFiring;

        public FakeListenerFilter Filter { get; }

        public string Description => "Fake listener";

        public override ListenerType ListenerType => ListenerType.FakeListener;

        /// <summary>
        /// As for the file listener, a changed configuration gets a new executor.
        /// </summary>
        public override bool CanReuseListenerExecutor(ListenerConfiguration updatedConfiguration) => false;
    }

    /// <summary>
    /// A test poller trigger: its filter holds one precondition text.
    /// </summary>
    [Serializable]
    public sealed class FakePollerConfiguration : PollerConfiguration
    {
        public FakePollerConfiguration(CompositeTriggerSourceId id, TriggerSwitch @switch, FSharpOption<string> notes,
            TaskTimeSpan pollingInterval, ConnectorName connectorName, FakePollerFilter filter, DocumentVersion documentVersion)
        {
            this.id = id;
            this.Switch = @switch;
            this.notes = notes;
            this.pollingInterval = pollingInterval;
            this.connectorName = FSharpOption<ConnectorName>.Some(connectorName);
            this.Filter = filter;
            this.documentVersion = documentVersion;
        }

        public TriggerSwitch Switch { get; }

        public TaskTimeSpan PollingInterval => this.pollingInterval;

        public FSharpOption<ConnectorName> ConnectorName => this.connectorName;

        public FakePollerFilter Filter { get; }

        public string Description => "Fake poller";

        public override PollerType PollerType => PollerType.FakePoller;
    }
}

namespace Morph.Server.FSLogic.Models.Triggers
{
    [Serializable]
    public sealed class FakePollerFilter : PollerFilterBase
    {
        internal FilterOptionalStringValue preconditionString1;

        public FakePollerFilter(FilterOptionalStringValue preconditionString1)
        {
            this.preconditionString1 = preconditionString1;
        }

        public FilterOptionalStringValue PreconditionString1 => this.preconditionString1;

        public override string FilterType => "FakePollerFilter";

        public override bool IsTheSameAs(PollerFilterBase another) =>
            another is FakePollerFilter other && Equals(other.preconditionString1, this.preconditionString1);
    }
}

namespace Morph.Server.FSLogic.Models.Triggers.TriggerFilters
{
    [Serializable]
    public sealed class FakeListenerFilter : ListenerFilterBase
    {
        internal FilterOptionalStringValue preconditionString1;

        public FakeListenerFilter(FilterOptionalStringValue preconditionString1)
        {
            this.preconditionString1 = preconditionString1;
        }

        public FilterOptionalStringValue PreconditionString1 => this.preconditionString1;

        public override string FilterType => "FakeListenerFilter";

        public override bool IsTheSameAs(ListenerFilterBase another) =>
            another is FakeListenerFilter other && Equals(other.preconditionString1, this.preconditionString1);
    }
}
