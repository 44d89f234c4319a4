namespace Morph.DataDrivers.Computations;

using Morph.CSContracts.Computations;
using Morph.DataDrivers.ExtendedMorphSdk;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Reports computations through a snapshot, a lookup by id, and live callbacks; ids are plain
/// strings.
/// </summary>
public interface ILocalComputationShim
{
    /// <summary>
    /// Starts a new project with the specified parameters, handling both local and server-based project execution based on the options provided.
    /// </summary>
    Task<ComputationItem> StartProject(string projectPath, ComputationStartOptions options, CancellationToken token);

    /// <summary>
    /// Attempts to dismiss the cancel signal for a computation with the specified ID. Removes the cancel signal without signaling the computation.
    /// </summary>
    bool TryDismissCancel(string computationId);

    /// <summary>
    /// Returns false when the id is unknown; the out value is then not meaningful.
    /// </summary>
    bool TryGet(string computationId, out ComputationItem computationItem);

    /// <summary>
    /// A point-in-time copy, so later appearances or updates are not reflected in it.
    /// </summary>
    IEnumerable<ComputationItem> GetComputationsSnapshot();

    /// <summary>
    /// The three callbacks get each item plus an optional string; they are raised through the
    /// dispatcher, and the token ends the subscription.
    /// </summary>
    void AttachToMonitor(
        Action<ComputationItem, string?> onComputationAppeared,
        Action<ComputationItem, string?> onComputationUpdated,
        Action<ComputationItem, string?> onComputationDisappeared,
        IDispatcher dispatcher,
        CancellationToken token);
}


/// <summary>
/// Queues an action for later execution instead of running it inline.
/// </summary>
public interface IDispatcher
{
    void BeginInvoke(Action action);
}
