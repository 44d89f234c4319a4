using Microsoft.AspNetCore.SignalR.Client;

using Morph.DataDrivers.Computations;
using Morph.DataDrivers.MorphServer;

using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

/// <summary>
/// Thread-safe holder of the connection state, pending requests and errors, from which a
/// <see cref="ComputationMonitor.MonitorState"/> is derived.
/// </summary>
internal sealed class ConnectionStatusMonitor
{
    /// <summary>Provides the server connection consulted by the state rule.</summary>
    private readonly Func<IServerConnection> serverConnectionProvider;

    /// <summary>Invoked when the derived state changes.</summary>
    private readonly Action onChange;

    /// <summary>Latest state reported.</summary>
    private Morph.DataDrivers.Computations.ComputationMonitor.MonitorState lastState;

    /// <summary>Guards reads and writes of <see cref="lastState"/>.</summary>
    private readonly object stateLock = new object();

    /// <summary>State of the underlying SignalR connection.</summary>
    private System.Nullable<Microsoft.AspNetCore.SignalR.Client.HubConnectionState> hubState;

    /// <summary>Count of pending server requests.</summary>
    private int pendingCount;

    /// <summary>Collected errors.</summary>
    private readonly System.Collections.Concurrent.ConcurrentBag<string> errors = new System.Collections.Concurrent.ConcurrentBag<string>();

    /// <param name="serverConnectionProvider">Provides the server connection consulted by the state rule.</param>
    /// <param name="onChange">Invoked (possibly concurrently) when the derived state changes.</param>
    public ConnectionStatusMonitor(Func<Morph.DataDrivers.MorphServer.IServerConnection> serverConnectionProvider, Action onChange)
    {
        this.serverConnectionProvider = serverConnectionProvider;
        this.onChange = onChange;
    }

    /// <summary>
    /// Returns null when there are no errors; ConcurrentBag gives no fixed order for joined
    /// messages.
    /// </summary>
    public string GetErrorSummary()
    {
        if (!errors.IsEmpty)
        {
            return string.Join(StringResolver.Lookup(-1523328827), errors);
        }
        return null;
    }

    /// <summary>
    /// Priority order: errors, then pending requests, then connection state, so an error hides a
    /// connecting state.
    /// </summary>
    public Morph.DataDrivers.Computations.ComputationMonitor.MonitorState GetMonitorState()
    {
        if (!errors.IsEmpty)
        {
            return Morph.DataDrivers.Computations.ComputationMonitor.MonitorState.Error;
        }
        if (pendingCount > 0)
        {
            return Morph.DataDrivers.Computations.ComputationMonitor.MonitorState.Connecting;
        }
        // A missing connection, an unknown hub state or a disconnected hub all read as
        // Disconnected.
        if (serverConnectionProvider() == null || !hubState.HasValue || hubState == HubConnectionState.Disconnected)
        {
            return Morph.DataDrivers.Computations.ComputationMonitor.MonitorState.Disconnected;
        }
        if (hubState == HubConnectionState.Connecting || hubState == HubConnectionState.Reconnecting)
        {
            return Morph.DataDrivers.Computations.ComputationMonitor.MonitorState.Connecting;
        }
        return Morph.DataDrivers.Computations.ComputationMonitor.MonitorState.Ready;
    }

    private void NotifyIfChanged()
    {
        // The state is computed once and compared with lastState under a lock, so each change is
        // reported by one caller only.
        bool changed;
        lock (stateLock)
        {
            Morph.DataDrivers.Computations.ComputationMonitor.MonitorState state = GetMonitorState();
            changed = lastState != state;
            lastState = state;
        }
        if (changed)
        {
            onChange();
        }
    }

    public void SetHubState(Microsoft.AspNetCore.SignalR.Client.HubConnectionState state)
    {
        if (hubState != state)
        {
            hubState = state;
            NotifyIfChanged();
        }
    }

    public void AddError(string message)
    {
        // Skips a message equal to the one LastOrDefault returns, which in a ConcurrentBag is not
        // strictly the latest added.
        if (!string.Equals(errors.LastOrDefault(), message, StringComparison.Ordinal))
        {
            errors.Add(message);
            NotifyIfChanged();
        }
    }

    public void AddError(Exception exception)
    {
        // Cancellation is not reported as an error; the inner exception's message is preferred
        // over the outer one.
        if (!(exception is OperationCanceledException))
        {
            string text = exception?.InnerException?.Message;
            if (text == null)
            {
                text = exception?.Message;
                if (text == null)
                {
                    text = StringResolver.Lookup(-1523328838);
                }
            }
            AddError(text);
        }
    }

    public void ClearErrors()
    {
        int remaining = errors.Count;
        // Stops after the count taken at the start, so errors added during clearing may remain.
        while (errors.TryTake(out _))
        {
            int previous = remaining;
            remaining = previous - 1;
            if (previous <= 0)
            {
                break;
            }
        }
        NotifyIfChanged();
    }

    public void BeginPending()
    {
        // Every BeginPending needs a matching EndPending, or the state stays Connecting.
        Interlocked.Increment(ref pendingCount);
        NotifyIfChanged();
    }

    public void EndPending()
    {
        Interlocked.Decrement(ref pendingCount);
        NotifyIfChanged();
    }
}
