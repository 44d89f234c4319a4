namespace Morph.Server.FSLogic.Models.Triggers;

using System;
using Scheduler;

/// <summary>
/// Base type for configuration classes for all types of listeners.
/// </summary>
[Serializable]
public abstract class ListenerConfiguration : TriggerSourceConfiguration
{
    // ReSharper disable InconsistentNaming

    internal TaskTimeSpan delayBeforeFiring;

    // ReSharper restore InconsistentNaming

    /// <summary>
    /// Gets the type of listener.
    /// </summary>
    public abstract ListenerType ListenerType { get; }

    /// <summary>
    /// Determines whether an existing listener can continue to listen for a task if the configuration of the trigger changes
    /// according to data passed as a parameter.
    /// </summary>
    /// <param name="updatedConfiguration">Updated configuration.</param>
    /// <returns>True if an executor can reuse its state for a new configuration, false otherwise.</returns>
    public abstract bool CanReuseListenerExecutor(ListenerConfiguration updatedConfiguration);
}
