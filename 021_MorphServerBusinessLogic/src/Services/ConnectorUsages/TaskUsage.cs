namespace Morph.Server.BusinessLogic.Services.ConnectorUsages;

/// <summary>
/// Represents a task that uses a connector.
/// </summary>
/// <param name="TaskId">The unique identifier of the task.</param>
/// <param name="TaskName">The name of the task.</param>
public sealed record TaskUsage(Guid TaskId, string TaskName);
