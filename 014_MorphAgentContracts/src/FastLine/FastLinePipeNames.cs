namespace Morph.AgentContracts.FastLine;

/// <summary>
/// The pipe names of the FastLine servers, derived from an id alone so that both ends compute the same name:
/// each worker (agent) serves on its own pipe, and so does each dispatcher.
/// </summary>
public static class FastLinePipeNames
{
    public static string ForWorker(Guid agentInstanceId) => $"FastLine_W_{agentInstanceId:N}";

    public static string ForDispatcher(Guid dispatcherId) => $"FastLine_D_{dispatcherId:N}";
}
