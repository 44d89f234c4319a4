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

        public FakePollerFilter Filter { get; }

        public override string Description => "Fake poller";

        public override PollerType PollerType => PollerType.FakePoller;
    }
}

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// The test poller's filter (its field and sameness in FakeTriggerFilters.cs); its type text is its name, as for the
    /// other filters.
    /// </summary>
    public sealed partial class FakePollerFilter
    {
        public FakePollerFilter(FilterOptionalStringValue preconditionString1)
        {
            this.preconditionString1 = preconditionString1;
        }

        public FilterOptionalStringValue PreconditionString1 => this.preconditionString1;

        public override string FilterType => "FakePollerFilter";
    }
}

namespace Morph.Server.FSLogic.Models.Triggers.TriggerFilters
{
    /// <summary>
    /// The test listener's filter (its field and sameness in FakeTriggerFilters.cs).
    /// </summary>
    public sealed partial class FakeListenerFilter
    {
        public FakeListenerFilter(FilterOptionalStringValue preconditionString1)
        {
            this.preconditionString1 = preconditionString1;
        }

        public FilterOptionalStringValue PreconditionString1 => this.preconditionString1;

        public override string FilterType => "FakeListenerFilter";
    }
}
