namespace Morph.Server.FSLogic.Models.Triggers;

using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Exceptions;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.TaskXml;
using Morph.Server.FSLogic.Utils;
using Scheduler;

/// <summary>
/// Base class for poller configurations.
/// </summary>
[Serializable]
public abstract class PollerConfiguration : TriggerSourceConfiguration
{
    // ReSharper disable InconsistentNaming

    internal TaskTimeSpan pollingInterval;

    /// <summary>
    /// Some pollers have no connector, so this stays None for them.
    /// </summary>
    internal FSharpOption<ConnectorName> connectorName;

    // ReSharper restore InconsistentNaming

    /// <summary>
    /// Gets the type of poller.
    /// </summary>
    public abstract PollerType PollerType { get; }

    public FSharpOption<ConnectorName> ConnectorName => this.connectorName;

    /// <summary>What the poller watches, in a few words (the connector usages list it).</summary>
    public abstract string Description { get; }
}
