using System;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.BusinessLogic.ComputingAgents.LeaseManager;

/// <summary>
/// Covariant in T, so a lease of a derived agent type passes as a base one.
/// </summary>
public interface ILongLease<out T> : IDisposable, ILeasedTriggerWorker
{

    /// <summary>
    /// Direct access to the resource. It may be changed in a triggering rule (as this may requre restarting the resource)
    /// </summary>
    T Resource {get;}
}
