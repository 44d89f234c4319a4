using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Stored computation results: their metadata and source, and reading them back.
    /// </summary>
    public interface IResultManagerService
    {
        void Initialize();

        bool SetResultMetadata(string resultId, string spaceNameNormalized, string catalogItemPath, string catalogItemType);

        bool SetResultSource(string resultId, string spaceNameNormalized, EventSourceType resultSource);

        Task<CatalogResultContainer> GetResult(InitiatorContext initiatorContext, string resultId, string spaceNameNormalized, CancellationToken token);

        ResultMetadata GetMetadata(string resultId, string spaceNameNormalized);

        Task<System.IO.Stream> OpenResultHeaderAsync(string resultId, string spaceNameNormalized, int maxBytes, CancellationToken token);
    }
}

