using Morph.Server.BusinessLogic.Boards.Repository;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.BusinessLogic.Services;

/// <summary>
/// Runs the data catalog of each space that has it turned on, and hands out the repositories
/// kept in a space's catalog.
/// </summary>
public interface ISpaceCatalogServicesOrchestrator
{
    Task InitAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Turns the feature on or off according to the configuration.
    /// </summary>
    Task TurnOnOffConfiguration(IServerSpace space, DataCatalogFeatureConfiguration configuration);

    Task RefreshStatesAsync(CancellationToken none);

    /// <summary>
    /// Restarts the module with the new configuration.
    /// </summary>
    Task RestartAsync(IServerSpace space, DataCatalogFeatureConfiguration configuration);

    /// <summary>
    /// The catalog module of the space (its feature state); None when the space has none. As the tasks and SFTP
    /// orchestrators give theirs (the aggregated feature state reads it).
    /// </summary>
    Microsoft.FSharp.Core.FSharpOption<CatalogRepositoryModule> GetForSpace(IServerSpace serverSpace);

    Catalog.CatalogRepository GetRepository(IServerSpace serverSpace);

    BoardsRepository GetBoardsRepository(IServerSpace serverSpace);

    IssuesRepository GetIssuesRepository(IServerSpace serverSpace);

    Morph.Server.BusinessLogic.Querybooks.Repository.QuerybookRepository GetQuerybookRepository(IServerSpace serverSpace);
}
