namespace Morph.Server.BusinessLogic.Services.DatasetExchange;

/// <summary>
/// The dataset exchange store of an agent host: its tickets start with <c>agt.</c>.
/// </summary>
public interface IAgentLocalDatasetExchangeStore : IDatasetExchangeStore
{
}
