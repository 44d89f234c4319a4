namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

/// <summary>
/// Holds the product id the server configures the agent with (the licence's server id). Nothing
/// on the agent reads the other logs folder it is given.
/// </summary>
public class AgentConfigurationService : ICurrentAgentConfigurationService
{
    public string ProductId { get; private set; }

    public void Configure(string productId, string otherLogsFolder)
    {
        ProductId = productId;
    }
}
