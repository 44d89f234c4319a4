using System.IO;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.DatasetExchange;

/// <summary>
/// The web console's exchange store for uploaded bytes: <c>wcx.</c> tickets, its containers in the
/// account's temp folder.
/// </summary>
public sealed class WebConsoleDatasetExchangeStore : EncryptedDatasetExchangeStore, IWebConsoleDatasetExchangeStore
{
    public WebConsoleDatasetExchangeStore(IServerLogger serverLogger = null)
        : base(Path.Combine(Path.GetTempPath(), "DatasetExchange", "wcx"), "wcx", serverLogger)
    {
    }
}
