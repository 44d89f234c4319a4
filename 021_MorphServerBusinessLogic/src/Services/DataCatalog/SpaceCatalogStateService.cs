/*
 * Manages catalog State assets: entities whose ResultDetail is a CatalogStateResult that points at
 * a shared memory key (ValuePath) and holds rules mapping the current value to a meaning with a
 * display name and color. Reads go through FetchStateValues. It groups entities by key without
 * regard to case, fetches all keys in one shared memory call, then fills each entity's
 * ComputedState with the value text, errors, or the meaning of the first matching rule. The
 * create, preview, update and patch paths drop rules whose meaning key is not in the GetMeanings
 * palette before they store or evaluate them. SetStateValue writes the shared memory cell,
 * recomputes the state from the store and enqueues an update event.
 */
using System.Data;
using System.Globalization;
using Morph.CSContracts;
using Morph.CSContracts.MutableStates;
using MutableStateProvider = Morph.CSContracts.MutableStateProvider;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Boards.Issues.Events;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;

namespace Morph.Server.BusinessLogic.Services.DataCatalog;

public class SpaceCatalogStateService
    : ISpaceCatalogStateService
{
    public SpaceCatalogStateService(
        ISpaceCatalogService catalogService,
        IEventBusPipe<SpaceCatalogStateService> eventBusPipe,
        ISpaceMutableStateService mutableStateService)
    {
        this.catalogService = catalogService;
        this.eventBusPipe = eventBusPipe;
        this.mutableStateService = mutableStateService;
    }

    private ISpaceCatalogService catalogService;
    private IEventBusPipe<SpaceCatalogStateService> eventBusPipe;
    private ISpaceMutableStateService mutableStateService;

    /// <summary>
    /// The palette that GetMeanings returns for every space. Rules whose MeaningKey is not one of
    /// these keys are filtered out on save and are skipped during evaluation.
    /// </summary>
    private static readonly CatalogStateMeaning[] DefaultMeanings =
    {
        new()
        {
            Key = "Good",
            DisplayName = "Good",
            Color = "#ADE6A4"
        },
        new()
        {
            Key = "Poor",
            DisplayName = "Poor",
            Color = "#FFC0CB"
        }
    };

    /// <summary>
    /// Works in place: each State entity with a CatalogStateResult gets a fresh ComputedState, even
    /// when its key is blank, so callers can dereference ComputedState after awaiting this. Nothing
    /// is returned.
    /// </summary>
    public async Task FetchStateValues(
        IEnumerable<CatalogEntity> entities,
        IServerSpace serverSpace,
        CancellationToken token)
    {
        // Null entities and non-State entities are skipped and keep whatever ComputedState they
        // already had.
        var stateEntities = entities
            .Where(entity => entity?.Type == CatalogEntityType.State
                             && entity.ResultDetail is CatalogStateResult)
            .ToArray();

        if (!stateEntities.Any())
        {
            return;
        }

        // The case-insensitive comparer makes "Temp" and "temp" one fetch key, and every entity in
        // that group receives the same record.
        var byPath = new Dictionary<string, List<(CatalogEntity entity, CatalogStateResult stateResult)>>(StringComparer.OrdinalIgnoreCase);
        foreach (var entity in stateEntities)
        {
            token.ThrowIfCancellationRequested();

            var stateResult = (CatalogStateResult)entity.ResultDetail!;
            // The reset comes before the blank-key check, so an entity with no ValuePath ends with
            // an empty state and no errors, and results from an earlier call are discarded.
            entity.ComputedState = new CatalogEntityComputedState();

            if (string.IsNullOrWhiteSpace(stateResult.ValuePath))
            {
                continue;
            }

            if (!byPath.TryGetValue(stateResult.ValuePath, out var list))
            {
                list = new List<(CatalogEntity, CatalogStateResult)>();
                byPath[stateResult.ValuePath] = list;
            }

            list.Add((entity, stateResult));
        }

        // Reached when every state entity had a blank ValuePath; no shared memory call is made
        // then.
        if (byPath.Count == 0)
        {
            return;
        }

        var service = mutableStateService.GetSharedMemoryService(serverSpace);
        var pathsToFetch = byPath.Keys.ToArray();
        // One batched fetch for all distinct keys. A key with no returned record is reported as
        // missing below.
        var records = await service
            .FetchValues(serverSpace.Name, pathsToFetch, token);

        // Records are indexed with the same case-insensitive comparer as byPath, so lookups follow
        // the grouping.
        var valuesByKey = records.ToDictionary(v => v.Key, v => v, StringComparer.OrdinalIgnoreCase);

        foreach (var kvp in byPath)
        {
            token.ThrowIfCancellationRequested();

            // Example: two entities on "pump.status" and one on "flow", with only "flow" returned,
            // gives both pump entities a "value is missing" error, and the flow entity is computed
            // normally.
            var hasValue = valuesByKey.TryGetValue(kvp.Key, out var record);

            foreach (var (entity, stateResult) in kvp.Value)
            {
                if (hasValue)
                {
                    await ComputeStateAsync(
                            stateResult,
                            entity.ComputedState!,
                            record!,
                            serverSpace,
                            token);
                }
                else
                {
                    MarkMissing(entity.ComputedState!, kvp.Key);
                }
            }
        }
    }

    /// <summary>
    /// Throws ApiNotFoundException for an unknown id and ConstraintException for a non-State asset.
    /// Otherwise it computes through FetchStateValues, which guarantees ComputedState is set
    /// because the entity passed the same type checks.
    /// </summary>
    public async Task<CatalogEntityComputedState> GetStateValue(
        IServerSpace space,
        Guid entityId,
        CancellationToken token)
    {
        var entity = await catalogService.GetItem(space, entityId, CatalogRetrievalOptions.None, token);
        if (entity is null)
        {
            throw new ApiNotFoundException("No State asset with such Id");
        }

        if (entity.Type != CatalogEntityType.State
            || entity.ResultDetail is not CatalogStateResult)
        {
            throw new ConstraintException("Asset is not a State");
        }

        await FetchStateValues(new[] { entity }, space, token);
        return entity.ComputedState!;
    }

    /// <summary>
    /// Wraps an arbitrary shared memory key in a transient, unsaved entity so it runs through the
    /// same pipeline. Null rules become empty, which yields value text but no meaning. These rules
    /// are not prefiltered, but ApplyRulesAsync still ignores keys missing from the palette.
    /// </summary>
    public async Task<CatalogEntityComputedState> GetSharedMemoryAsStateValue(
        IServerSpace space,
        string sharedMemoryKey,
        CatalogStateRule[]? rules,
        CancellationToken token)
    {
        var entity = new CatalogEntity
        {
            Type = CatalogEntityType.State,
            ResultDetail = new CatalogStateResult
            {
                ValuePath = sharedMemoryKey,
                Rules = rules ?? Array.Empty<CatalogStateRule>()
            }
        };

        await FetchStateValues(new[] { entity }, space, token);
        return entity.ComputedState!;
    }

    /// <summary>
    /// When KeyName is blank, the key is derived from the parent's FullPath and the display name.
    /// That FullPath is null when ParentId is absent or the lookup returns nothing. The catalog
    /// item is created first, and the shared memory key is seeded afterwards.
    /// </summary>
    public async Task<CatalogEntity> CreateStateEntity(
        IServerSpace space,
        CreateStateEntityRequest request,
        CancellationToken token)
    {
        if (space is null)
        {
            throw new ArgumentNullException(nameof(space));
        }

        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var keyName = request.KeyName;
        // Filtering only needs the space, so it can run before the key is resolved.
        var filteredRules = await FilterRulesWithExistingMeaningsAsync(request.Rules, space, token);

        if (string.IsNullOrWhiteSpace(keyName))
        {
            CatalogEntity? parent = null;
            if (request.ParentId.HasValue)
            {
                parent = await catalogService.GetItem(space, request.ParentId.Value, CatalogRetrievalOptions.None, token);
            }

            keyName = SpaceCatalogMetricService.BuildDefaultSharedMemoryKey(parent?.FullPath, request.DisplayName);
        }

        var entity = new CatalogEntity
        {
            Type = CatalogEntityType.State,
            DisplayName = request.DisplayName,
            ShortDescription = request.Description,
            Icon = "gauge.green",
            ResultDetail = new CatalogStateResult
            {
                ValuePath = keyName,
                Rules = filteredRules
            }
        };

        var result = await catalogService.CreateItem(space, entity, request.ParentId, request.UserName, request.InitiatorContext, token);

        // WriteOnlyIfDoesNotExist seeds the key with Nothing only when it is absent, so a value
        // already stored under a reused key is kept.
        await mutableStateService.GetSharedMemoryService(space)
            .Remember(space.Name, keyName, Cell.Nothing, MutableStateProvider.OverwriteBehavior.WriteOnlyIfDoesNotExist, token);

        return result;
    }

    /// <summary>
    /// Evaluates a caller-supplied template without persisting it. The template is changed in
    /// place: its rules are replaced with the filtered set and its ComputedState is filled.
    /// </summary>
    public async Task<CatalogEntityComputedState> PreviewStateEntity(
        IServerSpace space,
        CatalogEntity template,
        CancellationToken token)
    {
        if (space is null)
        {
            throw new ArgumentNullException(nameof(space));
        }

        if (template is null)
        {
            throw new ArgumentNullException(nameof(template));
        }

        if (template.Type != CatalogEntityType.State
            || template.ResultDetail is not CatalogStateResult)
        {
            throw new ConstraintException("Asset is not a State");
        }

        var stateResult = (CatalogStateResult)template.ResultDetail!;
        stateResult.Rules = await FilterRulesWithExistingMeaningsAsync(stateResult.Rules, space, token);

        await FetchStateValues(new[] { template }, space, token);
        return template.ComputedState!;
    }

    /// <summary>
    /// A null request field leaves that property unchanged, but an empty string is applied as
    /// given. Only ResultDetail is checked here, not entity.Type.
    /// </summary>
    public async Task<CatalogEntity> UpdateStateEntity(
        IServerSpace space,
        UpdateStateEntityRequest request,
        CancellationToken token)
    {
        if (space is null)
        {
            throw new ArgumentNullException(nameof(space));
        }

        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var entity = await catalogService.GetItem(space, request.Id, CatalogRetrievalOptions.None, token);
        if (entity is null)
        {
            throw new ApiNotFoundException("No State asset with such Id");
        }

        if (entity.ResultDetail is not CatalogStateResult stateResult)
        {
            throw new ConstraintException("Asset is not a State");
        }

        if (request.KeyName is not null)
        {
            stateResult.ValuePath = request.KeyName;
        }

        if (request.Description is not null)
        {
            entity.ShortDescription = request.Description;
        }

        if (request.DisplayName is not null)
        {
            entity.DisplayName = request.DisplayName;
        }

        if (request.Rules is not null)
        {
            stateResult.Rules = request.Rules!;
        }

        // This runs even when the request has no rules, so stored rules whose meaning key is no
        // longer in the palette are dropped on any update.
        stateResult.Rules = await FilterRulesWithExistingMeaningsAsync(stateResult.Rules, space, token);

        return await catalogService.UpdateItem(space, entity, CatalogSetItemOptions.OnCollision.Fail, CatalogSetItemOptions.ValidationBehavior.Default, request.UserName, request.InitiatorContext, token);
    }

    /// <summary>
    /// Full replacement: every request field overwrites the entity, nulls included, and null Rules
    /// become an empty array. The entity comes from the request instead of a catalog lookup, so the
    /// not-found error means the request carried no entity.
    /// </summary>
    public async Task<CatalogEntity> PatchStateEntity(
        IServerSpace space,
        PatchStateEntityRequest request,
        CancellationToken token)
    {
        if (space is null)
        {
            throw new ArgumentNullException(nameof(space));
        }

        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var entity = request.Entity;
        if (entity is null)
        {
            throw new ApiNotFoundException("No State asset with such Id");
        }

        if (entity.ResultDetail is not CatalogStateResult stateResult)
        {
            throw new ConstraintException("Asset is not a State");
        }

        stateResult.ValuePath = request.KeyName;
        stateResult.Rules = request.Rules ?? Array.Empty<CatalogStateRule>();
        entity.ShortDescription = request.Description;
        entity.DisplayName = request.DisplayName;

        stateResult.Rules = await FilterRulesWithExistingMeaningsAsync(stateResult.Rules, space, token);

        return await catalogService.UpdateItem(space, entity, CatalogSetItemOptions.OnCollision.Fail, CatalogSetItemOptions.ValidationBehavior.Default, request.UserName, request.InitiatorContext, token);
    }

    /// <summary>
    /// Returns null instead of throwing in every failing case: no id, unknown id, non-State type,
    /// wrong detail type or blank ValuePath. A null result therefore simply means no key.
    /// </summary>
    public async Task<string?> ResolveSharedMemoryKey(
        IServerSpace space,
        Guid? catalogItemId,
        CancellationToken token)
    {
        if (!catalogItemId.HasValue)
        {
            return null;
        }

        var entity = await catalogService.GetItem(space, catalogItemId.Value, CatalogRetrievalOptions.None, token);
        if (entity is null)
        {
            return null;
        }

        if (entity.Type != CatalogEntityType.State)
        {
            return null;
        }

        if (entity.ResultDetail is not CatalogStateResult stateResult)
        {
            return null;
        }

        return string.IsNullOrWhiteSpace(stateResult.ValuePath) ? null : stateResult.ValuePath;
    }

    /// <summary>
    /// A null value writes Cell.Nothing, which later displays as "-". Any other value is stored as
    /// a text cell, so "42" stays text rather than becoming a number. OverwriteAny replaces an
    /// existing value.
    /// </summary>
    public async Task<CatalogEntityComputedState> SetStateValue(
        IServerSpace space,
        Guid entityId,
        string? value,
        InitiatorContext? initiatorContext,
        CancellationToken token)
    {
        if (space is null)
        {
            throw new ArgumentNullException(nameof(space));
        }

        var entity = await catalogService.GetItem(space, entityId, CatalogRetrievalOptions.None, token);
        if (entity is null)
        {
            throw new ApiNotFoundException("No state asset with such Id");
        }

        if (entity.ResultDetail is not CatalogStateResult stateResult)
        {
            throw new ConstraintException("Asset is not a state");
        }

        if (string.IsNullOrWhiteSpace(stateResult.ValuePath))
        {
            // The value is written under ValuePath, so a blank path is rejected before any write.
            throw new Exception("State does not refer to a shared memory value");
        }

        var cell = value is null ? Cell.Nothing : Cell.NewText(value);
        var service = mutableStateService.GetSharedMemoryService(space);
        await service.Remember(space.Name, stateResult.ValuePath, cell,
                MutableStateProvider.OverwriteBehavior.OverwriteAny, token);

        // Recomputing from the store instead of from the cell means the result carries the stored
        // value and its modified time. The event is enqueued only after the write and the
        // recompute succeed.
        await FetchStateValues(new[] { entity }, space, token);
        eventBusPipe.EnqueueEvent(new CatalogStateUpdatedEvent(entity.Id, stateResult.ValuePath, initiatorContext, space));
        return entity.ComputedState!;
    }

    /// <summary>
    /// Drops null rules, rules with a blank MeaningKey and rules whose key is not in the palette,
    /// matching keys without regard to case. Order is kept, and that matters because
    /// ApplyRulesAsync takes the first match. Example: keys "good", "" and "Critical" leave only
    /// the "good" rule.
    /// </summary>
    private async Task<CatalogStateRule[]> FilterRulesWithExistingMeaningsAsync(
        CatalogStateRule[]? rules,
        IServerSpace space,
        CancellationToken token)
    {
        if (rules is null || rules.Length == 0)
        {
            return Array.Empty<CatalogStateRule>();
        }

        var palette = await GetMeanings(space, token);
        return rules
            .Where(rule => rule is not null)
            .Where(rule => !string.IsNullOrWhiteSpace(rule.MeaningKey))
            .Where(rule => palette.ContainsKey(rule.MeaningKey!))
            .ToArray();
    }

    /// <summary>
    /// Checks run in order. An Error cell records an error, the failed text and a timestamp, but
    /// leaves ValueText unset. A null or Nothing value, or one that converts to empty text, is
    /// marked empty. Anything else sets the value text and timestamp, then applies the rules.
    /// </summary>
    private async Task ComputeStateAsync(
        CatalogStateResult stateResult,
        CatalogEntityComputedState computed,
        SharedMemoryListRecord record,
        IServerSpace space,
        CancellationToken token)
    {
        if (record?.Value is Cell.Error error)
        {
            computed.Errors.Add($"State `{stateResult.ValuePath}` value is invalid");
            computed.FailedValueText = error.Item;
            computed.LastUpdatedUTC = record.Modified;
            return;
        }

        if (record?.Value is null || record.Value.IsNothing)
        {
            MarkEmpty(computed, record?.Modified);
            return;
        }

        var valueText = ConvertToText(record.Value);
        // Both an empty Text cell and an unsupported cell kind arrive here, because ConvertToText
        // returns an empty string for each.
        if (valueText == string.Empty)
        {
            MarkEmpty(computed, record.Modified);
            return;
        }

        computed.ValueText = valueText;
        computed.LastUpdatedUTC = record.Modified;

        await ApplyRulesAsync(stateResult, computed, valueText, space, token);
    }

    private static void MarkMissing(CatalogEntityComputedState computed, string valuePath)
    {
        computed.Errors.Add($"State `{valuePath}` value is missing");
    }

    /// <summary>
    /// Shows "-" as a placeholder and clears any meaning. lastUpdated stays null when there was no
    /// record.
    /// </summary>
    private static void MarkEmpty(CatalogEntityComputedState computed, DateTime? lastUpdated = default)
    {
        computed.ValueText = "-";
        computed.LastUpdatedUTC = lastUpdated;
        computed.MeaningColor = null;
        computed.MeaningDisplayName = null;
        computed.MeaningKey = null;
    }

    /// <summary>
    /// Numbers use the invariant culture, so 3.5 becomes "3.5" whatever the server locale, which
    /// keeps rule comparisons stable. Booleans become lowercase, and a rule value of "True" still
    /// matches because comparisons ignore case.
    /// </summary>
    private static string ConvertToText(Cell cell)
    {
        return cell switch
        {
            Cell.Number n => n.Item.ToString(CultureInfo.InvariantCulture),
            Cell.Text t => t.Item,
            Cell.Boolean b => b.Item ? "true" : "false",
            _ => string.Empty
        };
    }

    /// <summary>
    /// Clears the meaning first, so a value that matches no rule ends without one. Rules are tried
    /// in order, and the first one that matches and has a palette key wins. Example: value "ok"
    /// with rules [Equals "OK" → Good, NotEquals "OK" → Poor] gives Good.
    /// </summary>
    private async Task ApplyRulesAsync(
        CatalogStateResult stateResult,
        CatalogEntityComputedState computed,
        string valueText,
        IServerSpace space,
        CancellationToken token)
    {
        computed.MeaningKey = null;
        computed.MeaningDisplayName = null;
        computed.MeaningColor = null;

        if (stateResult.Rules is null || stateResult.Rules.Length == 0)
        {
            return;
        }

        var palette = await GetMeanings(space, token);

        foreach (var rule in stateResult.Rules)
        {
            if (rule is null || !RuleMatches(valueText, rule))
            {
                continue;
            }

            if (string.IsNullOrWhiteSpace(rule.MeaningKey))
            {
                continue;
            }

            // A matching rule whose key is not in the palette is skipped, and later rules are
            // still tried.
            if (palette.TryGetValue(rule.MeaningKey, out var meaning))
            {
                computed.MeaningKey = meaning.Key;
                computed.MeaningDisplayName = meaning.DisplayName;
                computed.MeaningColor = meaning.Color;
                return;
            }
        }
    }

    /// <summary>
    /// Compares ordinally, ignoring case, and treats a null rule value as "". With "", Contains and
    /// StartsWith are always true, so NotContains and DoesNotStartWith are always false. An unknown
    /// predicate never matches.
    /// </summary>
    private static bool RuleMatches(
        string valueText,
        CatalogStateRule rule)
    {
        var comparison = StringComparison.OrdinalIgnoreCase;
        var comparisonValue = rule.Value ?? string.Empty;

        return rule.Predicate switch
        {
            CatalogStatePredicateType.Equals =>
                valueText.Equals(comparisonValue, comparison),
            CatalogStatePredicateType.NotEquals =>
                !valueText.Equals(comparisonValue, comparison),
            CatalogStatePredicateType.Contains =>
                valueText.IndexOf(comparisonValue, comparison) >= 0,
            CatalogStatePredicateType.NotContains =>
                valueText.IndexOf(comparisonValue, comparison) < 0,
            CatalogStatePredicateType.StartsWith =>
                valueText.StartsWith(comparisonValue, comparison),
            CatalogStatePredicateType.DoesNotStartWith =>
                !valueText.StartsWith(comparisonValue, comparison),
            _ => false
        };
    }


    /// <summary>
    /// Ignores the space and builds a new case-insensitive dictionary of the two default meanings
    /// on each call, returning it as an already completed task.
    /// </summary>
    public Task<IReadOnlyDictionary<string, CatalogStateMeaning>> GetMeanings(
        IServerSpace space,
        CancellationToken token)
    {
        IReadOnlyDictionary<string, CatalogStateMeaning> result = DefaultMeanings
            .ToDictionary(m => m.Key, m => m, StringComparer.OrdinalIgnoreCase);
        return Task.FromResult(result);
    }
}
