/*
 * Immutable pair of a product identifier and an other-logs folder path, both fixed at
 * construction.
 */
namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

public class AgentConfiguration
{
    public AgentConfiguration(string productId, string otherLogsFolder)
    {
        ProductId = productId;
        OtherLogsFolder = otherLogsFolder;
    }

    public string ProductId { get; }
    public string OtherLogsFolder { get; }
}
