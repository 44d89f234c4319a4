/*
 * Holds the product id, which Configure sets together with a logs folder.
 */
namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

public interface ICurrentAgentConfigurationService
{
    string ProductId { get; }

    void Configure(string productId, string otherLogsFolder);
}
