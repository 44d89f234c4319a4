using System.Threading;
using Morph.Server.BusinessLogic.Boards;

namespace Morph.Server.BusinessLogic.Services.Boards;

public interface ISpaceBoardsChartsService
{
    BoardChartDatasetResult GetChartDataset(BoardChartDatasetRequest request, CancellationToken token);
}
