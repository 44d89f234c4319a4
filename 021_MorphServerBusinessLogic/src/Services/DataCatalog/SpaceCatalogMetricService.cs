/*
 * Reads and writes metric values that catalog entities keep in shared memory, and fills each
 * metric entity's ComputedMetric with its value, display text, thresholds, errors and zone.
 * FetchMetricValues is the core path: it gathers every shared-memory key that the metrics and
 * their thresholds need into a FetchJournal, fetches them in one call, and routes each returned
 * record to a callback that writes into that entity's computed metric. Missing or non-numeric keys
 * and callback exceptions become per-entity failures, which replace the computed metric. Zones are
 * computed last. The create, update, patch, set and increment methods go through the catalog
 * service and shared memory, and the value writes then re-fetch and enqueue a MetricUpdatedEvent.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.MutableStateProvider;
using Morph.Server.BusinessLogic.Boards.Issues.Events;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.DataCatalog;

public class SpaceCatalogMetricService : ISpaceCatalogMetricService
{
    ISpaceMutableStateService _mutableStateService;
    IEventBusPipe<SpaceCatalogMetricService> _eventBusPipe;
    ISpaceCatalogService _catalogService;

    public SpaceCatalogMetricService(
            ISpaceMutableStateService mutableStateService,
            IEventBusPipe<SpaceCatalogMetricService> eventBusPipe,
            ISpaceCatalogService catalogService
        )
    {
        _mutableStateService = mutableStateService;
        _eventBusPipe = eventBusPipe;
        _catalogService = catalogService;
    }

    /// <summary>
    /// One consumer of a fetched key: OkSetter receives the numeric value (or null), the record's
    /// modified time and Entity, and writes them into a captured computed metric.
    /// </summary>
    private class FetchJournalEntry
    {
        public CatalogEntity Entity { get; set; }
        public Action<decimal?, DateTime?, CatalogEntity> OkSetter { get; set; }
    }

    private class FetchJournalFailure
    {
        public string ErrorText { get; set; }
        public string CausedByValue { get; set; }
    }

    /// <summary>
    /// Maps each shared-memory key to every entry waiting on it, so a key used by several metrics
    /// or thresholds is requested once. Failures are collected separately per entity object and
    /// applied only by MarkFailedEntries.
    /// </summary>
    private class FetchJournal : Dictionary<string, List<FetchJournalEntry>>
    {
        private readonly Dictionary<CatalogEntity, List<FetchJournalFailure>> _failedEntities = new();
        /// <summary>
        /// A repeated key appends to the existing list instead of replacing it.
        /// </summary>
        public void Add(string key, FetchJournalEntry entry)
        {
            if (TryGetValue(key, out var list))
                list.Add(entry);
            else
                this[key] = new List<FetchJournalEntry> { entry };
        }

        /// <summary>
        /// Creates the entity's failure list on its first failure, so an entity can build up
        /// several errors from different keys.
        /// </summary>
        void RegisterEntityFailure(CatalogEntity entity, string errorText, string causedByValue)
        {
            if (!_failedEntities.TryGetValue(entity, out var list))
            {
                list = new List<FetchJournalFailure>();
                _failedEntities[entity] = list;
            }
            list.Add(new FetchJournalFailure { ErrorText = errorText, CausedByValue = causedByValue });
        }

        /// <summary>
        /// A record whose key has no journal entries is ignored.
        /// </summary>
        public void TrySet(string key, CSContracts.MutableStates.SharedMemoryListRecord value)
        {
            if (!TryGetValue(key, out var entries))
                return;
            foreach (var entry in entries)
            {
                // Only a Number cell yields a value; Boolean, Error, Text and any other cell kind
                // give null. For example, Number 5 gives 5, and Text "abc" gives null.
                decimal? metricValue = value.Value is FSContracts.Cell.Boolean or FSContracts.Cell.Error or FSContracts.Cell.Text
                    ? null
                    : value.Value is FSContracts.Cell.Number metricNumber
                        ? metricNumber.Item
                        : null;

                // Non-numeric cells are recorded as failures, but the setter below still runs with
                // null. For a threshold this makes its setter throw, so a Text threshold ends up
                // with two errors: "not a number" and "Metric value is null".
                if (
                    value.Value is FSContracts.Cell.Boolean 
                        or FSContracts.Cell.Error 
                        or FSContracts.Cell.Text
                    )
                {
                    RegisterEntityFailure(entry.Entity, $"Metric `{key}` value is not a number", value.Value?.ToString() ?? "null");
                }

                // Exceptions from a setter, such as the null check in threshold setters, become
                // failures with no causing value text.
                try
                {
                    entry.OkSetter(metricValue, value.Modified, entry.Entity);
                }
                catch (Exception e)
                {
                    RegisterEntityFailure(entry.Entity, e.Message, null);
                }
            }
        }
        /// <summary>
        /// Must run after every TrySet and TryMarkMissing call. For each failed entity it replaces
        /// ComputedMetric with a new object, discarding any main value or thresholds already
        /// written. Errors are deduplicated, and FailedValueText is the first failure that recorded
        /// a causing value.
        /// </summary>
        public void MarkFailedEntries()
        {
            foreach (var (entity, failures) in _failedEntities)
            {
                var errors = failures.Select(f => f.ErrorText).Distinct().ToList();
                var failedValueText = failures.FirstOrDefault(f => f.CausedByValue != null)?.CausedByValue;
                entity.ComputedMetric = new CatalogEntityComputedMetric
                {
                    Errors = errors,
                    FailedValueText = failedValueText,
                    MainValue = null,
                    Thresholds = Array.Empty<decimal>()
                };
            }
        }
        /// <summary>
        /// Registers a "missing" failure for every entity waiting on a key that the fetch did not
        /// return.
        /// </summary>
        public void TryMarkMissing(string key)
        {
            if (!TryGetValue(key, out var entries))
                return;
            foreach (var entry in entries)
                RegisterEntityFailure(entry.Entity, $"Metric `{key}` value is missing", null);
        }
    }

    /// <summary>
    /// Only entities of type Metric are processed. An entity whose ResultDetail is not a
    /// CatalogMetricResult registers no keys.
    /// </summary>
    public async Task FetchMetricValues(IEnumerable<CatalogEntity> entities, IServerSpace serverSpace, CancellationToken token)
    {
        var fetchJournal = new FetchJournal();
        var sharedMemory = _mutableStateService.GetSharedMemoryService(serverSpace);
        // Materialized so the closing ComputeZones loop sees the same entities without enumerating
        // the input again.
        var metricEntities = entities.Where(entity => entity.Type == CatalogEntityType.Metric).ToArray();

        foreach (var e in metricEntities)
        {
            token.ThrowIfCancellationRequested();
            if (e.ResultDetail is CatalogMetricResult metricResult)
            {
                var computedMetric = new CatalogEntityComputedMetric();

                // this delegate is required to capture the computed metric of the entity
                fetchJournal.Add(metricResult.ValuePath, new FetchJournalEntry
                {
                    Entity = e,
                    OkSetter = (value, date, entity) => RenderMainMetricValue(value, date, entity, computedMetric)
                });

                // Thresholds gets one slot per threshold definition. Fixed values are written now,
                // and SharedMemory slots are written later by their setter. A slot of any other
                // kind keeps decimal's default 0. Example: [Fixed 10, SharedMemory "k"] gives [10,
                // 0] until key "k" is delivered.
                var metricThresholds = metricResult.Thresholds ?? Array.Empty<CatalogMetricThreshold>();
                computedMetric.Thresholds = new decimal[metricThresholds.Length];
                for (int i = 0; i < metricThresholds.Length; ++i)
                {
                    var t = metricThresholds[i];
                    switch (t)
                    {
                        case CatalogMetricThreshold.SharedMemory tsm:
                            // Copies the loop index so each closure keeps its own slot; a for-loop
                            // variable is shared across iterations, so capturing i would make
                            // every setter see its final value.
                            var zoneNumber = i;
                            fetchJournal.Add(tsm.ValuePath, new FetchJournalEntry
                            {
                                Entity = e,
                                OkSetter = (value, date, entity) => 
                                    computedMetric.Thresholds[zoneNumber] = value
                                        ?? throw new Exception("Metric value is null")
                            });
                            break;
                        case CatalogMetricThreshold.Fixed tf:
                            computedMetric.Thresholds[i] = tf.Value;
                            break;
                        default: break;
                    }
                }

                // this exchange is required because it's not determined if entity had .ComputedMetric set;
                // there could be a chance that we can't find metric value in map - if so we don't have 
                // resulting value to put into ComputedMetric
                e.ComputedMetric = computedMetric;
            }
        }

        // Each metric entity with a CatalogMetricResult adds at least its value key, so an empty
        // journal means there is nothing to fetch or zone.
        if (!fetchJournal.Any())
            return;

        // A single batched read covers the main values and shared-memory thresholds of all
        // entities.
        var values = await sharedMemory.FetchValues(serverSpace.Name, fetchJournal.Keys.ToArray(), token);

        foreach (var v in values)
        {
            token.ThrowIfCancellationRequested();
            fetchJournal.TrySet(v.Key, v);
        }
        // Keys that were requested but not returned are marked missing; for example, if keys {a,
        // b} are requested and only a comes back, every entry on b fails.
        foreach (var missedKey in fetchJournal.Keys.Except(values.Select(v => v.Key)).ToArray())
        {
            token.ThrowIfCancellationRequested();
            fetchJournal.TryMarkMissing(missedKey);
        }

        // Failures are applied before zoning, so a failed entity reaches ComputeZones with errors
        // and its Zone stays null.
        fetchJournal.MarkFailedEntries();

        foreach (var e in metricEntities)
            ComputeZones(e);
    }

    /// <summary>
    /// Pass-through listing of shared-memory records by key prefix; note that the underlying call
    /// takes the token before offset and limit.
    /// </summary>
    public async Task<List<CSContracts.MutableStates.SharedMemoryListRecord>> ListKeys(
        IServerSpace space,
        string keyStartsWith, int offset, int limit,
        CancellationToken token
        )
    {
        var sharedMemory = _mutableStateService.GetSharedMemoryService(space);
        return await sharedMemory.List(space.Name, keyStartsWith, token, offset, limit);
    }

    /// <summary>
    /// Loads the stored item, rejects a missing or non-metric item, then runs the normal fetch on
    /// it alone and returns its freshly filled computed metric.
    /// </summary>
    public async Task<CatalogEntityComputedMetric> GetMetricValue(
        IServerSpace space, 
        Guid id,
        CancellationToken token
    )
    {
        var entity = await _catalogService.GetItem(space, id, CatalogRetrievalOptions.None, token)
            ?? throw new ApiNotFoundException("No metric item with such Id");

        if (entity.Type != CatalogEntityType.Metric)
            throw new ConstraintException("Item is not a metric");

        await FetchMetricValues(new[] { entity }, space, token);
        return entity.ComputedMetric;
    }


    /// <summary>
    /// Builds a throwaway metric entity that is never saved, so a raw key can be previewed as it
    /// would render under a given format, without thresholds.
    /// </summary>
    public async Task<CatalogEntityComputedMetric> GetSharedMemoryAsMetricValue(
        IServerSpace space,
        string sharedMemoryKey,
        CatalogMetricFormat formatDefinition,
        CancellationToken token
        )
    {
        var entity = new CatalogEntity
        {
            Type = CatalogEntityType.Metric,
            ResultDetail = new CatalogMetricResult
            {
                ValuePath = sharedMemoryKey,
                Format = formatDefinition
            }
        };
        return await PreviewMetricEntity(space, entity, token);
    }

    /// <summary>
    /// Returns null rather than throwing in each of these cases: no id, unknown item, non-metric
    /// type, non-metric detail, or a blank ValuePath.
    /// </summary>
    public async Task<string> ResolveSharedMemoryKey(
        IServerSpace space,
        Guid? catalogItemId,
        CancellationToken token
        )
    {
        if (catalogItemId == null)
            return null;
        var entity = await _catalogService.GetItem(space, catalogItemId.Value, CatalogRetrievalOptions.None, token);
        if (entity == null)
            return null;
        if (entity.Type != CatalogEntityType.Metric)
            return null;
        if (entity.ResultDetail is not CatalogMetricResult metricResult)
            return null;
        return string.IsNullOrWhiteSpace(metricResult.ValuePath) ? null : metricResult.ValuePath; 
    }

    /// <summary>
    /// Collapses each run of characters outside word characters, digits, underscore and hyphen into
    /// one "_", lowercases the result, and prefixes it with the parent key. Example: parent
    /// "reports\" and name "Sales Total (EU)" give "reports\sales_total_eu_".
    /// </summary>
    public static string BuildDefaultSharedMemoryKey(string parentKey, string displayName)
    {
        if (displayName == null)
            throw new ArgumentNullException(nameof(displayName), "Metric name can't be null");

        var sanitizedDisplayName = Regex.Replace(
            displayName, 
            @"[^\w\d_-]+", // replace all repeating unsafe characters including spaces with a single "_"
            "_", 
            RegexOptions.IgnoreCase
            ).ToLowerInvariant();

        // Trailing backslashes are trimmed so that joining does not produce a doubled separator; a
        // null parent stays null and the name is used alone.
        parentKey = parentKey?.TrimEnd('\\');

        if (!string.IsNullOrWhiteSpace(parentKey))
            return $@"{parentKey}\{sanitizedDisplayName}";

        return sanitizedDisplayName;
    }

    /// <summary>
    /// Uses the request's KeyName, or derives one from the parent's FullPath and the display name
    /// when it is blank. It creates the catalog item first and seeds shared memory only afterwards,
    /// so a failed creation writes nothing. An initial value is written with Overwrite; otherwise
    /// an empty cell is written with IgnoreUpdate.
    /// </summary>
    public async Task<CatalogEntity> CreateMetricEntity(
        IServerSpace space,
        CreateMetricEntityRequest request,
        CancellationToken token
        )
    {
        if (space == null)
            throw new ArgumentNullException(nameof(space));
        if (request == null)
            throw new ArgumentNullException(nameof(request));

        var keyName = request.KeyName;
        if (string.IsNullOrWhiteSpace(keyName))
        {
            // The parent is looked up only when a key must be derived. With no ParentId, or when
            // the lookup returns null, the key is the sanitized display name alone.
            var parent = request.ParentId != null 
                ? await _catalogService.GetItem(space, request.ParentId.Value, CatalogRetrievalOptions.None, token) 
                : null;
            keyName = BuildDefaultSharedMemoryKey(parent?.FullPath, request.DisplayName);
        }

        var entity = new CatalogEntity
        {
            Type = CatalogEntityType.Metric,
            DisplayName = request.DisplayName,
            ShortDescription = request.Description,
            Icon = DefaultMetricIconName,
            ResultDetail = new CatalogMetricResult
            {
                ValuePath = keyName
            }
        };

        var result = await _catalogService.CreateItem(space, entity, request.ParentId, request.UserName, request.InitiatorContext, token);

        if (request.InitialValue != null)
            await _mutableStateService.GetSharedMemoryService(space)
                .Remember(space.Name, keyName, FSContracts.Cell.NewNumber(request.InitialValue.Value), OverwriteBehavior.Overwrite, token);
        else
            await _mutableStateService.GetSharedMemoryService(space)
                .Remember(space.Name, keyName, FSContracts.Cell.Nothing, OverwriteBehavior.IgnoreUpdate, token);

        return result;
    }

    /// <summary>
    /// Fills ComputedMetric on the caller's template object itself and returns it; the template
    /// does not need to exist in the catalog.
    /// </summary>
    public async Task<CatalogEntityComputedMetric> PreviewMetricEntity(
        IServerSpace space, 
        CatalogEntity itemTemplate,
        CancellationToken token
        )
    {
        if (space == null)
            throw new ArgumentNullException(nameof(space));
        if (itemTemplate == null)
            throw new ArgumentNullException(nameof(itemTemplate));
        if (itemTemplate.Type != CatalogEntityType.Metric)
            throw new ConstraintException("Item is not a metric");

        await FetchMetricValues(new[] { itemTemplate }, space, token);
        return itemTemplate.ComputedMetric;
    }

    /// <summary>
    /// Request fields left null keep their stored values. Only the key, description and display
    /// name can change, and OnCollision.Fail is passed through to the catalog update.
    /// </summary>
    public async Task<CatalogEntity> UpdateMetricEntity(
        IServerSpace space,
        UpdateMetricEntityRequest request,
        CancellationToken token)
    {
        if (space == null)
            throw new ArgumentNullException(nameof(space));
        if (request == null)
            throw new ArgumentNullException(nameof(request));

        var entity = await _catalogService.GetItem(space, request.Id, CatalogRetrievalOptions.None, token) 
            ?? throw new ApiNotFoundException("No metric item with such Id");

        if (entity.ResultDetail is not CatalogMetricResult metricResult)
            throw new ConstraintException("Item is not a metric");

        if (request.KeyName != null)
            metricResult.ValuePath = request.KeyName;
        if (request.Description != null)
            entity.ShortDescription = request.Description;
        if (request.DisplayName != null)
            entity.DisplayName = request.DisplayName;

        return await _catalogService.UpdateItem(
            space,
            entity,
            CatalogSetItemOptions.OnCollision.Fail,
            CatalogSetItemOptions.ValidationBehavior.Default,
            request.UserName,
            request.InitiatorContext,
            token);
    }

    /// <summary>
    /// Unlike UpdateMetricEntity, all three fields are assigned unconditionally, so a null in the
    /// request clears the stored value. The entity comes from the request instead of being looked
    /// up.
    /// </summary>
    public async Task<CatalogEntity> PatchMetricEntity(
        IServerSpace space,
        PatchMetricEntityRequest request,
        CancellationToken token)
    {
        if (space == null)
            throw new ArgumentNullException(nameof(space));
        if (request == null)
            throw new ArgumentNullException(nameof(request));

        var entity = request.Entity 
            ?? throw new ApiNotFoundException("No metric item with such Id");

        if (entity.ResultDetail is not CatalogMetricResult metricResult)
            throw new ConstraintException("Item is not a metric");

        metricResult.ValuePath = request.KeyName;
        entity.ShortDescription = request.Description;
        entity.DisplayName = request.DisplayName;

        return await _catalogService.UpdateItem(
            space,
            entity,
            CatalogSetItemOptions.OnCollision.Fail,
            CatalogSetItemOptions.ValidationBehavior.Default,
            request.UserName,
            request.InitiatorContext,
            token);
    }

    /// <summary>
    /// A null value stores an empty cell. The order matters: write first, then re-fetch so the
    /// returned metric reflects the new value and its zone, and only then enqueue the update event.
    /// </summary>
    public async Task<CatalogEntityComputedMetric> SetMetricValue(
        IServerSpace space, 
        Guid entityId, 
        decimal? value,
        InitiatorContext initiatorContext,
        CancellationToken token)
    {
        if (space == null)
            throw new ArgumentNullException(nameof(space));

        var item = await _catalogService.GetItem(space, entityId, CatalogRetrievalOptions.None, token) 
            ?? throw new ApiNotFoundException("No metric item with such Id");

        if (item.ResultDetail is not CatalogMetricResult metricResult) 
            throw new ConstraintException("Item is not a metric");

        if (string.IsNullOrWhiteSpace(metricResult.ValuePath))
            throw new Exception("Metric does not refer to a shared memory value");

        var sharedMemory = _mutableStateService.GetSharedMemoryService(space);

        var v = value == null ? FSContracts.Cell.Nothing : FSContracts.Cell.NewNumber(value.Value);
        await sharedMemory
            .Remember(space.Name, metricResult.ValuePath, v, OverwriteBehavior.Overwrite, token);

        await FetchMetricValues(new[] { item }, space, token);

        _eventBusPipe.EnqueueEvent(new MetricUpdatedEvent(
            item.Id,
            metricResult.ValuePath,
            initiatorContext,
            space));

        return item.ComputedMetric;
    }

    /// <summary>
    /// Same flow as SetMetricValue, but it uses Increment with MissingKeyBehavior.Fail, and a null
    /// value passes an empty cell.
    /// </summary>
    public async Task<CatalogEntityComputedMetric> IncrementMetricValue(
        IServerSpace space, 
        Guid entityId, 
        decimal? value,
        InitiatorContext initiatorContext,
        CancellationToken token)
    {
        if (space == null)
            throw new ArgumentNullException(nameof(space));

        var item = await _catalogService.GetItem(space, entityId, CatalogRetrievalOptions.None, token) 
            ?? throw new ApiNotFoundException("No metric item with such Id");

        if (item.ResultDetail is not CatalogMetricResult metricResult) 
            throw new ConstraintException("Item is not a metric");

        if (string.IsNullOrWhiteSpace(metricResult.ValuePath))
            throw new Exception("Metric does not refer to a shared memory value");

        var sharedMemory = _mutableStateService.GetSharedMemoryService(space);

        var v = value == null ? FSContracts.Cell.Nothing : FSContracts.Cell.NewNumber(value.Value);
        await sharedMemory
            .Increment(space.Name, metricResult.ValuePath, v, MissingKeyBehavior.Fail, token);

        await FetchMetricValues(new[] { item }, space, token);

        _eventBusPipe.EnqueueEvent(new MetricUpdatedEvent(
            item.Id,
            metricResult.ValuePath,
            initiatorContext,
            space));

        return item.ComputedMetric;
    }
    /// <summary>
    /// Zone is cleared first so no stale zone survives. A zone is assigned only with no errors, a
    /// main value, and at least one threshold, and it needs exactly one more zone than thresholds.
    /// </summary>
    private void ComputeZones(CatalogEntity metricEntity)
    {
        metricEntity.ComputedMetric.Zone = null;
        if (metricEntity.ResultDetail is not CatalogMetricResult metricResult)
            return;
        if (metricEntity.ComputedMetric.Errors.Count > 0)
            return;
        if (metricEntity.ComputedMetric.MainValue == null)
            return;

        var thresholds = metricEntity.ComputedMetric.Thresholds;
        if (thresholds.Length == 0)
            return;

        if (metricResult.Zones.Length != thresholds.Length + 1)
        {
            metricEntity.ComputedMetric.Errors.Add("Metric has mismatched zone / threshold count");
            return;
        }

        var value = metricEntity.ComputedMetric.MainValue.Value;

        var zoneIndex = 0;
        // Picks the first threshold that is at least the value, or the last zone when none is.
        // Example: thresholds [10, 20] and zones [A, B, C]; the value 10 gives A, 15 gives B, 25
        // gives C.
        for (zoneIndex = 0; zoneIndex < thresholds.Length; ++zoneIndex)
        {
            if (value <= thresholds[zoneIndex])
                break; // zone index currently points here
        }
        metricEntity.ComputedMetric.Zone = metricResult.Zones[zoneIndex].Type;
    }

    /// <summary>
    /// Writes into the computed metric captured when the entity was journaled. A missing format
    /// falls back to a default CatalogMetricFormat for the text rendering.
    /// </summary>
    private void RenderMainMetricValue(
        decimal? value, 
        DateTime? lastUpdated,
        CatalogEntity entity, 
        CatalogEntityComputedMetric computedMetric
        )
    {
        var formatDefinition = (entity.ResultDetail as CatalogMetricResult)?.Format
            ?? new CatalogMetricFormat();

        computedMetric.MainValue = value;
        computedMetric.MainValueText = SpaceCatalogMetricRenderer.RenderMetric(value, formatDefinition);
        computedMetric.LastUpdatedUTC = lastUpdated;
    }

    /// <summary>
    /// Icon assigned to every metric created by CreateMetricEntity.
    /// </summary>
    public const string DefaultMetricIconName = "gauge.green";
}
