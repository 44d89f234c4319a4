using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.Services.Boards;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// The boards of a space: read, listed, created, changed section by section or whole, and deleted in the name of
    /// an initiator, and the datasets and analysis views their sections show (SpaceBoardsService).
    /// </summary>
    public interface ISpaceBoardsService
    {
        Task<BoardEntity?> GetBoard(IServerSpace space, Guid id, InitiatorContext initiatorContext, CancellationToken token);

        Task<BoardEntity?> GetBoard(IServerSpace space, string boardName, InitiatorContext initiatorContext, CancellationToken token);

        Task<BoardEntity?> GetBoardByCodeOrName(IServerSpace space, string boardCodeOrName, InitiatorContext initiatorContext, CancellationToken token);

        Task<ListBoardResult> ListBoards(IServerSpace space, int offset, int limit, InitiatorContext initiatorContext, CancellationToken token);

        Task<string> GetFreeBoardCode(IServerSpace space, InitiatorContext initiatorContext, CancellationToken token);

        Task<BoardEntity?> CreateBoard(IServerSpace space, CreateBoardRequest createBoardRequest, CancellationToken token);

        Task<BoardEntity?> UpdateBoardSection(IServerSpace space, UpdateBoardSectionRequest updateSectionRequest, CancellationToken token);

        Task<BoardEntity?> UpdateBoard(IServerSpace space, UpdateBoardRequest updateBoard, CancellationToken token);

        Task<int> DeleteBoard(IServerSpace space, Guid id, InitiatorContext initiatorContext, CancellationToken token);

        Task<IFileRetrieval> GetBoardSectionDataset(IServerSpace space, Guid boardId, Guid sectionId, InitiatorContext initiatorContext, CancellationToken token);

        Task<BoardChartDatasetRequest?> GetChartDatasetRequest(IServerSpace space, Guid boardId, Guid sectionId, string? chartName, InitiatorContext initiatorContext, CancellationToken token);

        Task<string?> GetSourceDsetAnalysisView(IServerSpace space, string path, InitiatorContext initiatorContext, CancellationToken token);

        Task<string?> GetSourceCatalogAnalysisView(IServerSpace space, Guid itemId, InitiatorContext initiatorContext, CancellationToken token);

        Task<FSharpResult<string, string>> GetSectionDatasetPhysicalFilePath(IServerSpace space, BoardSection section, CancellationToken token);
    }
}
