/*
 * Manages querybooks within a server space by validating input, delegating storage to the space's
 * querybook repository and starting SQL computations. Each method resolves the repository per call
 * from the catalog orchestrator. Connector names are checked against the space's shared data
 * connectors collection before they are stored or run. Name-changing operations run inside
 * RunWithUniqueCheck, so SQLite uniqueness violations surface as validation errors. Repository
 * calls are synchronous and their results are wrapped with Task.FromResult; cancellation tokens
 * are passed on only when starting a computation.
 */
using Morph.CSContracts;
using Morph.CSContracts.Logging;
using Morph.Server.BusinessLogic.Querybooks;
using Morph.Server.BusinessLogic.Querybooks.Repository;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;
using Serilog;

namespace Morph.Server.BusinessLogic.Services.Querybooks;

/// <summary>
/// Result of listing querybooks with pagination.
/// </summary>
public class QuerybookListResult
{
    public List<Querybook> Querybooks { get; set; } = new();
    /// <summary>
    /// Comes from the repository's separate total-count call, which takes no offset or limit.
    /// </summary>
    public int TotalCount { get; set; }
    /// <summary>
    /// True when the repository returned more rows than the requested limit.
    /// </summary>
    public bool HasMore { get; set; }
}

/// <summary>
/// Service implementation for querybook management within a space.
/// </summary>
public class SpaceQuerybooksService : ISpaceQuerybooksService
{
    /// <summary>
    /// Source of the per-space querybook repository used by every method.
    /// </summary>
    private readonly ISpaceCatalogServicesOrchestrator _spaceCatalogServicesOrchestrator;
    /// <summary>
    /// Used to confirm that a connector name exists in the space.
    /// </summary>
    private readonly ISpaceSharedConnectorsService _spaceSharedConnectorsService;
    /// <summary>
    /// Starts SQL query computations for RunQuery and RunSavedQuery.
    /// </summary>
    private readonly IComputationsManagementService _computationsManagementService;

    public SpaceQuerybooksService(
        ISpaceCatalogServicesOrchestrator spaceCatalogServicesOrchestrator,
        ISpaceSharedConnectorsService spaceSharedConnectorsService,
        IComputationsManagementService computationsManagementService)
    {
        _spaceCatalogServicesOrchestrator = spaceCatalogServicesOrchestrator;
        _spaceSharedConnectorsService = spaceSharedConnectorsService;
        _computationsManagementService = computationsManagementService;
    }

    public Task<QuerybookListResult> List(
        IServerSpace space,
        int offset,
        int limit,
        QuerybookSortField sortField,
        SortOrder sortOrder,
        InitiatorContext initiatorContext,
        CancellationToken token)
    {
        var repo = _spaceCatalogServicesOrchestrator.GetQuerybookRepository(space);
        // Asks for one row beyond the limit to learn whether another page exists: with limit 10,
        // getting 11 rows sets HasMore to true and only the first 10 are returned.
        var list = repo.List(offset, limit + 1, sortField, sortOrder);
        var hasMore = list.Count > limit;
        var result = new QuerybookListResult
        {
            Querybooks = hasMore ? list.Take(limit).ToList() : list,
            TotalCount = repo.GetTotalCount(),
            HasMore = hasMore
        };
        return Task.FromResult(result);
    }

    public Task<Querybook?> Get(
        IServerSpace space,
        Guid id,
        InitiatorContext initiatorContext,
        CancellationToken token)
    {
        var repo = _spaceCatalogServicesOrchestrator.GetQuerybookRepository(space);
        // A null result from the repository is passed through rather than turned into an
        // exception.
        var item = repo.Get(id);
        return Task.FromResult(item);
    }

    public Task<Querybook> Create(
        IServerSpace space,
        string name,
        string connectorName,
        InitiatorContext initiatorContext,
        CancellationToken token)
    {
        // Validation runs inside RunWithUniqueCheck, but its DataValidationErrors are not SQLite
        // exceptions, so they propagate unchanged and are not logged.
        return RunWithUniqueCheck(() =>
        {
            // The name is trimmed before validation and storage, so " Sales " is stored as
            // "Sales"; the connector name is checked but not trimmed.
            var n = (name ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(n))
                throw new DataValidationError(nameof(name), "Querybook name cannot be empty");
            if (string.IsNullOrWhiteSpace(connectorName))
                throw new DataValidationError(nameof(connectorName), "Connector name cannot be empty");
            var collection = _spaceSharedConnectorsService.GetDataConnectorsCollection(space).GetOrThrow();
            // An unknown connector key becomes a validation error tied to connectorName.
            if (collection.FindByKey(connectorName) is null)
                throw new DataValidationError(nameof(connectorName), $"Connector '{connectorName}' does not exist.");
            var repo = _spaceCatalogServicesOrchestrator.GetQuerybookRepository(space);
            // The initiator's user name is recorded as the creator.
            var creator = initiatorContext.UserIdentity.UserName.AsString();
            var created = repo.Create(n, connectorName, creator, null);
            // A null from the repository becomes a generic Exception, which RunWithUniqueCheck
            // does not catch.
            if (created == null)
                throw new Exception("Failed to create querybook");
            return Task.FromResult(created);
        }, nameof(name), "Failed to create querybook");
    }

    public Task<Querybook> Update(
        IServerSpace space,
        Guid id,
        string name,
        string connectorName,
        InitiatorContext initiatorContext,
        CancellationToken token)
    {
        // Runs the same checks as Create; here a null from the repository is reported as
        // KeyNotFoundException.
        return RunWithUniqueCheck(() =>
        {
            var n = (name ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(n))
                throw new DataValidationError(nameof(name), "Querybook name cannot be empty");
            if (string.IsNullOrWhiteSpace(connectorName))
                throw new DataValidationError(nameof(connectorName), "Connector name cannot be empty");
            var collection = _spaceSharedConnectorsService.GetDataConnectorsCollection(space).GetOrThrow();
            if (collection.FindByKey(connectorName) is null)
                throw new DataValidationError(nameof(connectorName), $"Connector '{connectorName}' does not exist.");
            var repo = _spaceCatalogServicesOrchestrator.GetQuerybookRepository(space);
            // The initiator's user name is recorded as the modifier.
            var modifier = initiatorContext.UserIdentity.UserName.AsString();
            var updated = repo.Update(id, n, connectorName, modifier);
            if (updated == null)
                throw new KeyNotFoundException("Querybook not found");
            return Task.FromResult(updated);
        }, nameof(name), "Failed to update querybook");
    }

    public Task<Querybook> UpdateQueries(
        IServerSpace space,
        Guid id,
        List<QuerybookQuery> queries,
        DateTime? expectedUpdatedUtc,
        bool overwrite,
        InitiatorContext initiatorContext,
        CancellationToken token)
    {
        // A null list is treated as empty and passed to the repository like any other list.
        if (queries == null)
            queries = new List<QuerybookQuery>();

        // Names are compared case-insensitively after trimming, so "Total" and " total " collide
        // as duplicates.
        var nameSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var idSet = new HashSet<Guid>();
        foreach (var item in queries)
        {
            // Guid.Empty ids skip the duplicate check, so several items may carry an empty id; any
            // repeated non-empty id is rejected.
            if (item.QueryId != Guid.Empty && !idSet.Add(item.QueryId))
                throw new DataValidationError(nameof(QuerybookQuery.QueryId), $"Duplicate query id '{item.QueryId}'.");

            var trimmed = (item.Name ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(trimmed))
                throw new DataValidationError(nameof(QuerybookQuery.Name), "Each query must have a name.");
            if (!nameSet.Add(trimmed))
                throw new DataValidationError(nameof(QuerybookQuery.Name), $"Duplicate query name '{trimmed}'. Query names must be unique within a querybook.");
            // Items are normalised in place: the caller's objects receive the trimmed name and a
            // non-null SqlText.
            item.Name = trimmed;
            item.SqlText ??= string.Empty;
        }

        // Every item is validated before the repository is touched, so one bad item stops the call
        // before anything is written.
        var repo = _spaceCatalogServicesOrchestrator.GetQuerybookRepository(space);
        var modifier = initiatorContext.UserIdentity.UserName.AsString();
        // expectedUpdatedUtc and overwrite go to the repository unchanged; this call is not
        // wrapped in RunWithUniqueCheck, so any SQLite exception reaches the caller as it is.
        var updated = repo.UpdateQueries(id, queries, modifier, expectedUpdatedUtc, overwrite);
        if (updated == null)
            throw new KeyNotFoundException("Querybook not found");
        return Task.FromResult(updated);
    }

    public Task<Querybook> Clone(
        IServerSpace space,
        Guid id,
        string newName,
        InitiatorContext initiatorContext,
        CancellationToken token)
    {
        // Only the new name is validated here; the source id is left to the repository, whose null
        // result becomes KeyNotFoundException.
        return RunWithUniqueCheck(() =>
        {
            var n = (newName ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(n))
                throw new DataValidationError(nameof(newName), "Querybook name cannot be empty");
            var repo = _spaceCatalogServicesOrchestrator.GetQuerybookRepository(space);
            var modifier = initiatorContext.UserIdentity.UserName.AsString();
            var cloned = repo.Clone(id, n, modifier);
            if (cloned == null)
                throw new KeyNotFoundException("Querybook not found");
            return Task.FromResult(cloned);
        }, nameof(newName), "Failed to clone querybook");
    }

    /// <summary>
    /// Converts a SQLite constraint error that reports a failed UNIQUE constraint into a
    /// DataValidationError on the given parameter name; other SQLite errors are logged with
    /// logMessage and rethrown with their stack intact. Only exceptions thrown while action runs
    /// are caught, which covers every caller here because each does its work before returning
    /// Task.FromResult.
    /// </summary>
    private Task<Querybook> RunWithUniqueCheck(Func<Task<Querybook>> action, string name, string logMessage)
    {
        try
        {
            return action();
        }
        catch (System.Data.SQLite.SQLiteException ex)
        {
            // Both the result code and the message text must match; other constraint kinds fall
            // through to logging.
            if (ex.ResultCode == System.Data.SQLite.SQLiteErrorCode.Constraint &&
                ex.Message.Contains("UNIQUE constraint failed"))
            {
                throw new DataValidationError(name, "A querybook with this name already exists. Try another name.");
            }

            Loggers.WebConsole.Error(ex, logMessage);
            throw;
        }
    }

    public Task<bool> Delete(
        IServerSpace space,
        Guid id,
        InitiatorContext initiatorContext,
        CancellationToken token)
    {
        var repo = _spaceCatalogServicesOrchestrator.GetQuerybookRepository(space);
        var deleted = repo.Delete(id);
        // Reports true when the repository says at least one row was removed.
        return Task.FromResult(deleted > 0);
    }

    /// <summary>
    /// Runs caller-supplied SQL against a caller-supplied connector; the stored querybook is read
    /// only to confirm it exists and to supply its name to the computation.
    /// </summary>
    public async Task<Computation> RunQuery(
        IServerSpace space,
        Guid id,
        string? queryName,
        string connectorName,
        string sqlText,
        int? maxRows,
        InitiatorContext initiatorContext,
        CancellationToken token)
    {
        if (string.IsNullOrWhiteSpace(sqlText))
            throw new DataValidationError(nameof(sqlText), "The query has no SQL to run.");
        if (string.IsNullOrWhiteSpace(connectorName))
            throw new DataValidationError(nameof(connectorName), "Connector name cannot be empty");

        var collection = _spaceSharedConnectorsService.GetDataConnectorsCollection(space).GetOrThrow();
        // An unknown connector here raises KeyNotFoundException, not the validation error that
        // Create and Update use.
        if (collection.FindByKey(connectorName) is null)
            throw new KeyNotFoundException($"Connector '{connectorName}' does not exist.");

        var repo = _spaceCatalogServicesOrchestrator.GetQuerybookRepository(space);
        var querybook = repo.Get(id);
        if (querybook == null)
            throw new KeyNotFoundException("Querybook not found");

        return await _computationsManagementService.StartSqlQueryAsync(
            initiatorContext,
            space,
            querybook.Name,
            queryName,
            connectorName,
            sqlText,
            maxRows,
            token);
    }

    /// <summary>
    /// Runs a stored query found by its own id, taking the SQL from the query and the connector
    /// from its querybook, so the caller supplies no SQL.
    /// </summary>
    public async Task<Computation> RunSavedQuery(
        IServerSpace space,
        Guid queryId,
        int? maxRows,
        InitiatorContext initiatorContext,
        CancellationToken token)
    {
        // An empty id is rejected before any repository lookup.
        if (queryId == Guid.Empty)
            throw new DataValidationError(nameof(queryId), "The query is not set or invalid.");

        var repo = _spaceCatalogServicesOrchestrator.GetQuerybookRepository(space);
        var querybook = repo.GetByQueryId(queryId);
        if (querybook == null)
            throw new KeyNotFoundException("Query not found");

        // A missing querybook and a querybook without this query id both give the same "Query not
        // found" error.
        var query = querybook.Queries.FirstOrDefault(q => q.QueryId == queryId);
        if (query == null)
            throw new KeyNotFoundException("Query not found");

        if (string.IsNullOrWhiteSpace(query.SqlText))
            throw new DataValidationError(nameof(queryId), "The query has no SQL to run.");

        if (string.IsNullOrWhiteSpace(querybook.ConnectorName))
            throw new DataValidationError(nameof(querybook.ConnectorName), "The querybook has no connector.");

        var collection = _spaceSharedConnectorsService.GetDataConnectorsCollection(space).GetOrThrow();
        if (collection.FindByKey(querybook.ConnectorName) is null)
            throw new KeyNotFoundException($"Connector '{querybook.ConnectorName}' does not exist.");

        // maxRows and the token go to the computation service unchanged, and the Computation it
        // starts is returned.
        return await _computationsManagementService.StartSqlQueryAsync(
            initiatorContext,
            space,
            querybook.Name,
            query.Name,
            querybook.ConnectorName,
            query.SqlText,
            maxRows,
            token);
    }
}
