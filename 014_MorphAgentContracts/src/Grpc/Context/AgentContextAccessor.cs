namespace Morph.AgentContracts.Grpc.Context;

/// <summary>
/// Provides access to agent context within the execution flow.
/// Uses AsyncLocal to maintain context across async/await boundaries.
/// </summary>
public static class AgentContextAccessor
{
    /// <summary>
    /// AsyncLocal values flow into awaited continuations and child tasks, but a value set inside an
    /// awaited method is not seen by the caller after it returns.
    /// </summary>
    private static readonly AsyncLocal<Guid?> _currentAgentId = new();

    /// <summary>
    /// Gets or sets the current agent ID for the execution context.
    /// This value flows across async/await boundaries within the same logical execution flow.
    /// </summary>
    public static Guid? CurrentAgentId
    {
        get => _currentAgentId.Value;
        set => _currentAgentId.Value = value;
    }

    /// <summary>
    /// Gets the current agent ID, throwing an exception if not set.
    /// </summary>
    /// <returns>The current agent ID</returns>
    /// <exception cref="InvalidOperationException">Thrown when agent ID is not set in the current context</exception>
    public static Guid GetRequiredAgentId()
    {
        // Null means no agent id was set for this flow, not a default agent.
        var agentId = CurrentAgentId;
        if (!agentId.HasValue)
        {
            throw new InvalidOperationException(
                "Agent ID is not available in the current context. " );
        }
        return agentId.Value;
    }
}
