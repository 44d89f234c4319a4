namespace Morph.Server.BusinessLogic.Services.DatasetExchange;

/// <summary>
/// The dataset exchange store of the web console (uploaded bytes): its tickets start with <c>wcx.</c>.
/// </summary>
public interface IWebConsoleDatasetExchangeStore : IDatasetExchangeStore
{
}
