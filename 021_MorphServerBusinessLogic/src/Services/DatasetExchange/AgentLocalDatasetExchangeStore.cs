using System.IO;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.DatasetExchange;

/// <summary>
/// The agent host's exchange store: <c>agt.</c> tickets, its containers in the account's temp
/// folder (the agent's start fails when that folder cannot be written).
/// </summary>
public sealed class AgentLocalDatasetExchangeStore : EncryptedDatasetExchangeStore, IAgentLocalDatasetExchangeStore
{
    public AgentLocalDatasetExchangeStore(IServerLogger serverLogger = null)
        : base(Path.Combine(Path.GetTempPath(), "DatasetExchange", "agt"), "agt", serverLogger)
    {
    }
}
