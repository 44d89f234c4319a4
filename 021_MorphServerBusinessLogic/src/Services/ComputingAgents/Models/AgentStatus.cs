using System;
using System.Diagnostics;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents.Models;

/// <summary>
/// The state of a worker process: never started, starting the process, initializing, running,
/// stopping, stopped or failed. The states that hold a process keep it with its metrics. The
/// agent's services are used only while it is ready: running, or stopping while its jobs finish.
/// </summary>
public abstract class AgentStatus
{
    private AgentStatus()
    {
    }

    public abstract AgentStatusType AgentStatusType { get; }

    public bool IsReady => AgentStatusType is AgentStatusType.Running or AgentStatusType.Stopping;

    public override string ToString() => AgentStatusType.ToString();

    public sealed class NeverStarted : AgentStatus
    {
        public override AgentStatusType AgentStatusType => AgentStatusType.NeverStarted;
    }

    public sealed class ProcessStarting : AgentStatus
    {
        public override AgentStatusType AgentStatusType => AgentStatusType.ProcessStarting;
    }

    public sealed class Initializing : AgentStatus
    {
        public Initializing(Process process, AgentProcessMetrics agentProcessMetrics)
        {
            Process = process ?? throw new ArgumentNullException(nameof(process));
            AgentProcessMetrics = agentProcessMetrics ?? throw new ArgumentNullException(nameof(agentProcessMetrics));
        }

        public override AgentStatusType AgentStatusType => AgentStatusType.Initializing;

        public Process Process { get; }

        public AgentProcessMetrics AgentProcessMetrics { get; }
    }

    public sealed class Running : AgentStatus
    {
        /// <summary>
        /// A running agent starts with no jobs.
        /// </summary>
        public Running(Process process, AgentProcessMetrics agentProcessMetrics)
        {
            Process = process ?? throw new ArgumentNullException(nameof(process));
            AgentProcessMetrics = agentProcessMetrics ?? throw new ArgumentNullException(nameof(agentProcessMetrics));
            AgentWorkingMetrics = new AgentWorkingMetrics();
        }

        public override AgentStatusType AgentStatusType => AgentStatusType.Running;

        public Process Process { get; }

        public AgentWorkingMetrics AgentWorkingMetrics { get; }

        public AgentProcessMetrics AgentProcessMetrics { get; }
    }

    public sealed class Stopping : AgentStatus
    {
        public Stopping(Process process, AgentWorkingMetrics agentWorkingMetrics, AgentProcessMetrics agentProcessMetrics)
        {
            Process = process ?? throw new ArgumentNullException(nameof(process));
            AgentWorkingMetrics = agentWorkingMetrics ?? throw new ArgumentNullException(nameof(agentWorkingMetrics));
            AgentProcessMetrics = agentProcessMetrics ?? throw new ArgumentNullException(nameof(agentProcessMetrics));
        }

        public override AgentStatusType AgentStatusType => AgentStatusType.Stopping;

        public Process Process { get; }

        public AgentWorkingMetrics AgentWorkingMetrics { get; }

        public AgentProcessMetrics AgentProcessMetrics { get; }
    }

    public sealed class Stopped : AgentStatus
    {
        public override AgentStatusType AgentStatusType => AgentStatusType.Stopped;
    }

    public sealed class Failed : AgentStatus
    {
        public Failed(Exception exception)
        {
            Exception = exception ?? throw new ArgumentNullException(nameof(exception));
        }

        public override AgentStatusType AgentStatusType => AgentStatusType.Failed;

        public Exception Exception { get; }
    }
}

/// <summary>
/// What a running agent is doing: the number of its run sessions.
/// </summary>
public sealed class AgentWorkingMetrics
{
    public int JobsCount { get; set; }
}

/// <summary>
/// The id, memory and processor use of a worker process. UpdateMetrics reads the process again:
/// the processor use is the share of all processors the process took since the previous reading.
/// </summary>
public sealed class AgentProcessMetrics
{
    private TimeSpan lastProcessorTime;
    private DateTime lastReadingUtc;

    public AgentProcessMetrics(Process process)
    {
        if (process == null) throw new ArgumentNullException(nameof(process));
        PID = process.Id;
        lastProcessorTime = ReadProcessorTime(process);
        lastReadingUtc = DateTime.UtcNow;
        RAMMemory = ReadWorkingSet(process);
    }

    public int PID { get; }

    /// <summary>
    /// The working set, in bytes.
    /// </summary>
    public long RAMMemory { get; private set; }

    /// <summary>
    /// Percent of all processors, 0 to 100.
    /// </summary>
    public float CPU { get; private set; }

    public AgentProcessMetrics UpdateMetrics(Process process)
    {
        if (process == null) throw new ArgumentNullException(nameof(process));
        var now = DateTime.UtcNow;
        var processorTime = ReadProcessorTime(process);
        var wall = (now - lastReadingUtc).TotalMilliseconds * Environment.ProcessorCount;
        if (wall > 0)
        {
            CPU = (float)Math.Clamp((processorTime - lastProcessorTime).TotalMilliseconds * 100.0 / wall, 0.0, 100.0);
        }

        lastProcessorTime = processorTime;
        lastReadingUtc = now;
        RAMMemory = ReadWorkingSet(process);
        return this;
    }

    // A process that has exited has no readings left: the last ones are kept.
    private TimeSpan ReadProcessorTime(Process process)
    {
        try
        {
            process.Refresh();
            return process.TotalProcessorTime;
        }
        catch (InvalidOperationException)
        {
            return lastProcessorTime;
        }
    }

    private long ReadWorkingSet(Process process)
    {
        try
        {
            return process.WorkingSet64;
        }
        catch (InvalidOperationException)
        {
            return RAMMemory;
        }
    }
}

/// <summary>
/// Raised by an agent when its status changes: the status before and after.
/// </summary>
public sealed class AgentStatusChanged : EventArgs
{
    public AgentStatusChanged(AgentStatus previousStatus, AgentStatus newStatus)
    {
        PreviousStatus = previousStatus;
        NewStatus = newStatus;
    }

    public AgentStatus PreviousStatus { get; }

    public AgentStatus NewStatus { get; }
}
