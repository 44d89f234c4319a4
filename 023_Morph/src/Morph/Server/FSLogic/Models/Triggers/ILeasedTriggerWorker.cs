using System;

namespace Morph.Server.FSLogic.Models.Triggers;

/// <summary>
/// Represents a worker that listens for an event from a remote part of the system.
/// </summary>
public interface ILeasedTriggerWorker : IDisposable
{
    /// <summary>
    /// This identifies the agent process that holds the lease.
    /// </summary>
    Guid AgentInstanceId { get; }

    /// <summary>
    /// This is the account whose settings the worker runs under.
    /// </summary>
    Guid RunAsAccountId { get; }

    /// <summary>
    /// Extends expiration time.
    /// </summary>
    void Renew();

    /// <summary>
    /// The absolute time of lease expiration (in UTC).
    /// </summary>
    DateTime ExpirationTime { get; }
}
