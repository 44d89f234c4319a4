using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Querybooks;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.Querybooks;

/// <summary>
/// Business logic surface for querybooks. Single implementation: <see cref="ComputingSpaceQuerybooksService"/>
/// — every method assumes the DSC is <c>Ready</c> because the only caller is the computing API.
/// </summary>
public interface ISpaceQuerybooksService
{
    /// <summary>
    /// Paged by offset and limit and sorted by the chosen field and order.
    /// </summary>
    Task<QuerybookListResult> List(IServerSpace space, int offset, int limit,
        QuerybookSortField sortField, CSContracts.SortOrder sortOrder,
        InitiatorContext initiatorContext, CancellationToken token);

    Task<Querybook> Get(IServerSpace space, Guid id, InitiatorContext initiatorContext, CancellationToken token);

    /// <summary>
    /// Every querybook is bound to a connector by name.
    /// </summary>
    Task<Querybook> Create(IServerSpace space, string name, string connectorName,
        InitiatorContext initiatorContext, CancellationToken token);

    Task<Querybook> Update(IServerSpace space, Guid id, string name, string connectorName,
        InitiatorContext initiatorContext, CancellationToken token);

    /// <summary>
    /// If overwrite is false, expectedUpdatedUtc serves as a concurrency check against the stored
    /// update time.
    /// </summary>
    Task<Querybook> UpdateQueries(IServerSpace space, Guid id, List<QuerybookQuery> queries,
        DateTime? expectedUpdatedUtc, bool overwrite,
        InitiatorContext initiatorContext, CancellationToken token);

    /// <summary>
    /// The clone gets a new name while the source stays as it is.
    /// </summary>
    Task<Querybook> Clone(IServerSpace space, Guid id, string newName,
        InitiatorContext initiatorContext, CancellationToken token);

    /// <summary>
    /// The boolean reports whether anything was deleted.
    /// </summary>
    Task<bool> Delete(IServerSpace space, Guid id, InitiatorContext initiatorContext, CancellationToken token);

    /// <summary>
    /// Runs a SQL string against the named connector along with its saved variables,
    /// bootstrapping the querybook folder and saving the results under
    /// <c>query/adhoc/result.ser</c>.
    /// </summary>
    Task<Computation> RunQuery(IServerSpace space, Guid id, string queryName, string connectorName,
        string sqlText, int? maxRows, InitiatorContext initiatorContext, CancellationToken token);

    /// <summary>
    /// Looks up a saved query by id inside the querybook and runs it. Result lives under
    /// <c>query/{shortId}/result.ser</c> so the per-query panel can read it via the standard
    /// tabular fetch endpoints.
    /// </summary>
    Task<Computation> RunSavedQuery(IServerSpace space, Guid queryId, int? maxRows,
        InitiatorContext initiatorContext, CancellationToken token);
}
