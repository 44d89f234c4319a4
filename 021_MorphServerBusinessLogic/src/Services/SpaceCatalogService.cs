/*
 * Serves catalog reads and writes for a server space. Each public operation that touches the
 * catalog waits on one shared semaphore, gets the space's repository from the orchestrator, does
 * its work, and releases the semaphore in a finally block. Write operations then enqueue a
 * created, updated or deleted event on the event bus pipe while the semaphore is still held.
 * Directory events carry only the id and path; item events also carry the project path and its
 * last write time, read through the computing agent. Before a computed item with a project file is
 * created or updated, its required parameters are checked against the project details the agent
 * reports, and a failed check stops the write. Parameter info for command use is built by item
 * type, from project details, database query parameters, or Tableau and Power BI filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators;
using Morph.CSContracts.Queries;
using FSAgent = Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;

namespace Morph.Server.BusinessLogic.Services
{
    public class SpaceCatalogService : ISpaceCatalogService
    {
        private readonly IEventBusPipe<SpaceCatalogService> _eventBusPipe;
        private readonly IFilePathMapper _filePathMapper;
        private readonly IComputingAgentResolvingService _agentResolvingService;
        private readonly ICatalogEvaluatorService _catalogEvaluatorService;
        private readonly ISpaceCatalogServicesOrchestrator _catalogOrchestrator;
    
        /// <summary>
        /// Initial and maximum count are both 1, so only one locked operation runs at a time on
        /// this instance, across all spaces. SemaphoreSlim is not reentrant: a method that holds it
        /// must never call another public method here that waits on it, or the call hangs.
        /// ValidateCatalogProject does not wait on it, which is why EnsureProjectFileValid can call
        /// it while the lock is held.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public SpaceCatalogService(
                IEventBusPipe<SpaceCatalogService> eventBusPipe,
                IFilePathMapper filePathMapper,
                IComputingAgentResolvingService agentResolvingService,
                ICatalogEvaluatorService catalogEvaluatorService,
                ISpaceCatalogServicesOrchestrator catalogOrchestrator)
        {
            _eventBusPipe = eventBusPipe;
            _filePathMapper = filePathMapper;
            _agentResolvingService = agentResolvingService;
            _catalogEvaluatorService = catalogEvaluatorService;
            _catalogOrchestrator = catalogOrchestrator;
        }
    
        /// <summary>
        /// List catalog asset entities under specified directory
        /// </summary>
        public async Task<(List<CatalogEntity>, int)> List(IServerSpace space, Guid? id, int limit, int offset, CancellationToken token)
        {
            // If the token is cancelled during the wait, WaitAsync throws before the try block is
            // entered, so Release is correctly skipped for a semaphore that was never acquired.
            await _semaphore.WaitAsync(token);
            try
            {
                var repo = _catalogOrchestrator.GetRepository(space);
                // The repository takes offset before limit, the reverse of this method's parameter
                // order. The pair it returns is passed through unchanged.
                return repo.List(id, offset, limit);
            }
            finally
            {
                _semaphore.Release();
            }
        }
        public async Task<(List<CatalogSearchResult>, int)> SearchItems(IServerSpace space, List<CatalogSearchToken> searchTokens, CatalogSearchScope scope, bool includeDirectories, int limit, int offset, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                var repo = _catalogOrchestrator.GetRepository(space);
                // Like List, this passes offset before limit and hands the repository's pair back
                // unchanged.
                return repo.Search(searchTokens, scope, includeDirectories, offset, limit);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<List<CatalogEntity>> Browse(IServerSpace space, Guid? parentId, CatalogEntityType[] assetTypes, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                var repo = _catalogOrchestrator.GetRepository(space);
                return repo.Browse(parentId, assetTypes);
            }
            finally
            {
                _semaphore.Release();
            }
        }
        public async Task<CatalogEvaluatedEntity> EvaluateAsset(IServerSpace space, Guid catalogAssetId, CatalogEvaluateAssetParameter[] assetParameters, InitiatorContext initiatorContext, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync(cancellationToken);
            try
            {
                var repo = _catalogOrchestrator.GetRepository(space);
                // Looking up by id returns a pair. Only the entity is used here; the second
                // element is discarded.
                var (asset, _) = repo.Get(catalogAssetId, CatalogRetrievalOptions.None);
                if (asset == null)
                {
                    throw new Morph.Server.FSLogic.Models.Exceptions.ApiNotFoundException(
                        $"Asset with id {catalogAssetId} not found");
                }

                // Evaluation is awaited inside the lock, so every other call on this instance
                // waits until the evaluation finishes.
                return await _catalogEvaluatorService.EvaluateAsync(
                    space: space,
                    entity: asset,
                    overrideParameters: assetParameters,
                    token: cancellationToken);
            }
            finally
            {
                _semaphore.Release();
            }
        }
        /// <summary>
        /// Get catalog asset entity
        /// </summary>
        public async Task<CatalogEntity> GetItem(IServerSpace space, string fullPath, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                var repo = _catalogOrchestrator.GetRepository(space);
                // Unlike the id-based lookups, this path-based lookup returns the repository
                // result directly, with no not-found check.
                return repo.Get(fullPath, CatalogRetrievalOptions.None);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<CatalogEntity> GetItem(IServerSpace space, string fullPath, CatalogRetrievalOptions options, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                var repo = _catalogOrchestrator.GetRepository(space);
                return repo.Get(fullPath, options);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<CatalogEntity> GetItem(IServerSpace space, Guid id, CatalogRetrievalOptions options, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                var repo = _catalogOrchestrator.GetRepository(space);
                // Only the main entity of the pair is returned, even when the options ask for
                // related entities.
                return repo.Get(id, options).Item1;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<ParameterInfoResult> GetItemParametersForCommand(IServerSpace space, Guid id, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                var repo = _catalogOrchestrator.GetRepository(space);
                // Loads all metadata, because ParameterNames and ResultDetail are read below.
                // Related entities are left out.
                var catalogItem = repo.Get(id, CatalogRetrievalOptions.ItemWithAllMetadata.WithoutRelated()).Item1;
                
                if (catalogItem == null)
                {
                    throw new Morph.Server.FSLogic.Models.Exceptions.ApiNotFoundException($"Catalog item with ID {id} not found");
                }

                // Directories are rejected with ArgumentException before the type switch, so
                // callers get an argument error for them rather than an empty result.
                if (catalogItem.Type == CatalogEntityType.Directory)
                {
                    throw new ArgumentException("Cannot get parameters for directory items");
                }
                
                switch (catalogItem.Type)
                {
                    case CatalogEntityType.ComputedDataset:
                    case CatalogEntityType.Transformer:
                    case CatalogEntityType.Workflow:
                    case CatalogEntityType.Exporter:
                    case CatalogEntityType.ComputedFile:
                    case CatalogEntityType.ComputedLink:
                        // The agent is asked only for the item's own ParameterNames, via
                        // ParameterFilter.NewSpecific, and no startup module is passed (None). The
                        // project path is resolved against the space through the file path mapper.
                        var projectDetails =
                            await _agentResolvingService
                            .ResolveAgent(space)
                            .MorphProjectServices
                            .GetProjectDetailsAsync(
                                CatalogItemHelper.GetAbsoluteProjectPath(catalogItem, space, _filePathMapper),
                                Microsoft.FSharp.Core.FSharpOption<string>.None,
                                ParameterFilter.NewSpecific(catalogItem.ParameterNames));
                        // Upload parameters are dropped, so the command parameter list never
                        // offers an upload.
                        var computedEntityParameters = projectDetails
                            .AssignableParameters
                            .Where(p => p is not MorphParameterUploads)
                            .ToArray();
                        
                        // Only computed types return the signature verification result and the
                        // result table. Every other branch below leaves both null.
                        return new ParameterInfoResult()
                        {
                            Parameters = computedEntityParameters,
                            EditorInfo = projectDetails.ProjectSignatureVerificationResult,
                            ResultTable = projectDetails.ResultTable
                        };
                    case CatalogEntityType.DatabaseQuery:
                        // The "as" cast gives null when ResultDetail is null or of another type,
                        // and "?." then skips AsQuery. Both cases end in the same general error.
                        var query = (catalogItem.ResultDetail as CatalogDatabaseQueryResult)?.AsQuery();
                        if (query == null)
                        {
                            throw new Morph.Server.FSLogic.Models.Exceptions.ApiGeneralErrorException($"Catalog item with ID {id} is not a valid database query");
                        }
                        var queryParameters = MorphParameterConverter
                            .ExtractMorphParameters(query.Parameters, null, false)
                            .ToArray();
                        return new ParameterInfoResult()
                        {
                            Parameters = queryParameters,
                            EditorInfo = null,
                            ResultTable = null
                        };
                    case CatalogEntityType.TableauAsset:
                        var tableauAsset = catalogItem.ResultDetail as CatalogTableauAssetResult;
                        if (tableauAsset == null)
                        {
                            throw new Morph.Server.FSLogic.Models.Exceptions.ApiGeneralErrorException($"Catalog item with ID {id} is not a valid Tableau asset");
                        }

                        // A null Filters collection becomes an empty parameter array through "?."
                        // and "??", not null.
                        return new ParameterInfoResult
                        {
                            Parameters = tableauAsset.Filters?.Select<TableauFilter, MorphParameter>(filter =>
                            {
                                string name;
                                MorphParameterValueListItem[] options;
                                // A filter is treated as multiple choice only when MultipleValues
                                // is set and Separator contains a non-whitespace character.
                                // Otherwise it falls through to the type-hinted single-value
                                // branch.
                                if (filter.MultipleValues && 
                                    !string.IsNullOrWhiteSpace(filter.Separator))
                                {
                                    name = filter.Name;
                                    var label = filter.Name;
                                    var defaultValue = filter.Value;
                                    // The whole Value becomes both the default and the source of
                                    // the options. For example, Value "A;B;C" with Separator ";"
                                    // gives options A, B and C, each with an empty label, and
                                    // default "A;B;C". StringSplitOptions.None keeps empty pieces,
                                    // so "A;;B" yields three options, one of them empty.
                                    options = filter.Value.Split([filter.Separator], StringSplitOptions.None)
                                        .Select(v => new MorphParameterValueListItem(v, string.Empty))
                                        .ToArray();
                                    return new MorphParameterMultipleChoice(name, label, string.Empty,
                                        defaultValue, filter.Separator, options);
                                }
                                else
                                {
                                    // Single-value filters pick their parameter kind from
                                    // TypeHint. Text-or-number and any unrecognised hint both
                                    // become a text parameter.
                                    switch (filter.TypeHint)
                                    {
                                        case TableauFilter.FilterTypeHint.TextOrNumber:
                                            return new MorphParameterText(filter.Name, filter.Name, string.Empty, filter.Value, false);
                                        case TableauFilter.FilterTypeHint.Date:
                                            return new MorphParameterDate(filter.Name, filter.Name, string.Empty, filter.Value);
                                        case TableauFilter.FilterTypeHint.Boolean:
                                            // The checkbox is checked only when bool.TryParse
                                            // succeeds and yields true, as for "true" or "True".
                                            // Any unparsable value, such as "yes" or "1", gives an
                                            // unchecked box.
                                            return new MorphParameterCheckbox(filter.Name, filter.Name, string.Empty, bool.TryParse(filter.Value, out var value) && value);
                                        default:
                                            return new MorphParameterText(filter.Name, filter.Name, string.Empty, filter.Value, false);
                                    }
                                }
                            }).ToArray() ?? Array.Empty<MorphParameter>(),
                            EditorInfo = null,
                            ResultTable = null
                        };
                    case CatalogEntityType.PowerBiAsset:
                        var powerBiAsset = catalogItem.ResultDetail as CatalogPowerBiAssetResult;
                        if (powerBiAsset == null)
                        {
                            throw new Morph.Server.FSLogic.Models.Exceptions.ApiGeneralErrorException($"Catalog item with ID {id} is not a valid Power BI asset");
                        }

                        return new ParameterInfoResult
                        {
                            Parameters = powerBiAsset.Filters?.Select<PowerBiFilter, MorphParameter>(filter =>
                            {
                                // Power BI filters use the same multiple-choice splitting as
                                // Tableau filters. They have no type hint, so every other filter
                                // becomes a text parameter.
                                if (filter.MultipleValues && 
                                    !string.IsNullOrWhiteSpace(filter.Separator))
                                {
                                   var name = filter.Name;
                                   var label = filter.Name;
                                   var defaultValue = filter.Value;
                                   var options = filter.Value.Split([filter.Separator], StringSplitOptions.None)
                                       .Select(v => new MorphParameterValueListItem(v, string.Empty))
                                       .ToArray();
                                   return new MorphParameterMultipleChoice(name, label, string.Empty,
                                       defaultValue, filter.Separator, options);
                                }
                                
                                return new MorphParameterText(filter.Name, filter.Name, string.Empty, filter.Value, false);
                            }).ToArray() ?? Array.Empty<MorphParameter>(),                              
                            EditorInfo = null,
                            ResultTable = null
                        };
                    // These types take no parameters, so they return the shared empty result
                    // instead of throwing.
                    case CatalogEntityType.StaticDataset:
                    case CatalogEntityType.StaticFile:
                    case CatalogEntityType.StaticLink:
                    case CatalogEntityType.Metric:
                    case CatalogEntityType.RemoteFolder:
                    case CatalogEntityType.Directory:
                        return ParameterInfoResult.Empty;
                    default:
                        // Any type not listed above is reported as unsupported, not returned
                        // empty.
                        throw new Morph.Server.FSLogic.Models.Exceptions.ApiGeneralErrorException("Unsupported catalog item type");
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<(CatalogEntity main, CatalogEntity[] related)> GetItemWithRelated(IServerSpace space, Guid id, CatalogRetrievalOptions options,
            CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                var repo = _catalogOrchestrator.GetRepository(space);
                // Related entities are always requested here, whatever the caller's options say,
                // so the second element of the pair is populated according to the repository's
                // related lookup.
                return repo.Get(id, options.WithRelated());
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Create catalog directory entity
        /// </summary>
        public async Task<CatalogEntity> CreateDirectory(IServerSpace space, string directoryName, Guid? parentDirectoryId, string initiatorUserName, InitiatorContext initiatorContext, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                var repo = _catalogOrchestrator.GetRepository(space);
                // The event is enqueued before the lock is released, so a later call on this
                // instance cannot act on the new directory before its creation event is queued.
                var created = repo.CreateDirectory(directoryName, parentDirectoryId, initiatorUserName);
                await NotifyCreatedAsync(created, space, initiatorContext).ConfigureAwait(false);
                return created;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Move catalog directory entity to new parent
        /// </summary>
        public async Task<CatalogEntity> MoveDirectory(IServerSpace space, Guid directoryId, Guid? newParentId, string initiatorUserName, InitiatorContext initiatorContext, bool failIfExists, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                // The failIfExists flag maps to the repository's collision policy: true makes a
                // name collision fail, and false overwrites the colliding entry.
                var onCollision = failIfExists
                    ? CatalogSetItemOptions.OnCollision.Fail
                    : CatalogSetItemOptions.OnCollision.Overwrite;
                   
                var repo = _catalogOrchestrator.GetRepository(space);
                // MoveDirectory takes the user before the collision policy, while RenameDirectory
                // below takes them in the opposite order. Keep this in mind when editing either
                // call.
                var moved = repo.MoveDirectory(directoryId, newParentId, initiatorUserName, onCollision);
                await NotifyUpdatedIfExistsAsync(moved, space, initiatorContext).ConfigureAwait(false);
                return moved;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Rename catalog directory entity
        /// </summary>
        public async Task<CatalogEntity> RenameDirectory(IServerSpace space, Guid directoryId, string newName, bool failIfExists, string initiatorUserName, InitiatorContext initiatorContext, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                var onCollision = failIfExists
                    ? CatalogSetItemOptions.OnCollision.Fail
                    : CatalogSetItemOptions.OnCollision.Overwrite;
                var repo = _catalogOrchestrator.GetRepository(space);
                // An update event is sent only if the repository returns an entity.
                // NotifyUpdatedIfExistsAsync ignores null.
                var renamed = repo.RenameDirectory(directoryId, newName, onCollision, initiatorUserName);
                await NotifyUpdatedIfExistsAsync(renamed, space, initiatorContext).ConfigureAwait(false);
                return renamed;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Rename catalog asset entity
        /// </summary>
        public async Task<CatalogEntity> RenameItem(IServerSpace space, Guid itemId, string newName,
            CatalogSetItemOptions.OnCollision onCollision, string initiatorUserIdentity, InitiatorContext initiatorContext,
            CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                var repo = _catalogOrchestrator.GetRepository(space);
                // Unlike RenameDirectory, the caller's collision policy is passed straight through
                // with no mapping.
                var renamed = repo.RenameItem(itemId, newName, onCollision, initiatorUserIdentity);
                await NotifyUpdatedIfExistsAsync(renamed, space, initiatorContext).ConfigureAwait(false);
                return renamed;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Create catalog asset entity
        /// </summary>
        public async Task<CatalogEntity> CreateItem(IServerSpace space, CatalogEntity entityTemplate, Guid? parentDirectoryId, string initiatorUserName, InitiatorContext initiatorContext, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                // Only items that can be computed and have a project file are checked. The check
                // runs before the repository write, so a failure throws and nothing is created or
                // notified.
                if (entityTemplate.CanBeComputed() && entityTemplate.HasProjectFile())
                {
                    await EnsureProjectFileValid(
                        space,
                        entityTemplate.GetAbsoluteProjectPath(space, _filePathMapper),
                        entityTemplate.ParameterNames);

                }
                var repo = _catalogOrchestrator.GetRepository(space);
                var created = repo.CreateItem(entityTemplate, parentDirectoryId, initiatorUserName);
                await NotifyCreatedAsync(created, space, initiatorContext).ConfigureAwait(false);
                return created;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<CatalogEntity> SetItemCommandsAsync(IServerSpace space, Guid itemId, List<CatalogItemCommandEntity> commands,
            string initiatorUserName, InitiatorContext initiatorContext, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                var repo = _catalogOrchestrator.GetRepository(space);

                // The item is reloaded with all metadata so the update writes back a full entity,
                // with only Commands replaced.
                var catalogItem = repo.Get(itemId, CatalogRetrievalOptions.ItemWithAllMetadata.WithoutRelated()).Item1;
                if (catalogItem == null)
                {
                    throw new Morph.Server.FSLogic.Models.Exceptions.ApiNotFoundException($"Catalog item with ID {itemId} not found");
                }

                if (catalogItem.Type == CatalogEntityType.Directory)
                {
                    throw new ArgumentException("Cannot set commands on directory items");
                }

                // Validation runs before anything is changed. It also gives a fresh id to every
                // command whose Id is empty, which mutates the caller's command objects.
                ValidateCommands(commands, catalogItem);

                // Changes are made on the result of Clone and not on catalogItem itself; the
                // repository only sees them through UpdateExistingItem.
                var updatedEntity = catalogItem.Clone();
                // A null list clears every command on the item. ValidateCommands returns early for
                // null, so no validation errors arise for it.
                updatedEntity.Commands = commands ?? new List<CatalogItemCommandEntity>();

                foreach (var command in updatedEntity.Commands)
                {
                    // ParentItemId is overwritten on every command, so whatever parent a caller
                    // sent is ignored and the command is bound to this item.
                    command.ParentItemId = itemId;
                    if (command.Id == Guid.Empty)
                    {
                        command.Id = Guid.NewGuid();
                    }
                }

                // Command updates never overwrite on a name collision, and they use the default
                // validation behavior, with no skips.
                var result = repo.UpdateExistingItem(updatedEntity, onCollision: CatalogSetItemOptions.OnCollision.Fail,
                    validation: CatalogSetItemOptions.ValidationBehavior.Default, 
                    userIdentity: initiatorUserName);
                
                await NotifyUpdatedIfExistsAsync(result, space, initiatorContext).ConfigureAwait(false);
                
                return result;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Each command is checked in turn, and the first failing rule throws. Commands before the
        /// failing one may already have been given new ids.
        /// </summary>
        private void ValidateCommands(List<CatalogItemCommandEntity> commands, CatalogEntity parentItem)
        {
            if (commands == null)
            {
                return;
            }

            // The set uses the default string comparer, which is case-sensitive, so names "Export"
            // and "export" are both accepted, but a second "Export" is rejected as a duplicate.
            var seenNames = new HashSet<string>();
            foreach (var command in commands)
            {
                if (string.IsNullOrWhiteSpace(command.Name))
                {
                    throw new ArgumentException("Command name cannot be null or empty");
                }

                if (!seenNames.Add(command.Name))
                {
                    throw new ArgumentException($"Duplicate command name: {command.Name}");
                }

                // Empty ids are filled in here. Because default for Guid equals Guid.Empty, the
                // later empty-id check in SetItemCommandsAsync finds these commands already have
                // ids.
                if (command.Id == default)
                {
                    command.Id = Guid.NewGuid();
                }

                // Each command type must carry its own options class. A mismatch throws
                // ArgumentException, and an unknown type throws ArgumentOutOfRangeException.
                switch (command.ItemCommandType)
                {
                    case CatalogItemCommandType.Row:
                        if (!(command.Options is CatalogItemRowCommandOptions rowOptions))
                        {
                            throw new ArgumentException("Row command options has inconsistent type");
                        }
                        break;
                    case CatalogItemCommandType.Column:
                        if (!(command.Options is CatalogItemColumnCommandOptions columnOptions))
                        {
                            throw new ArgumentException("Column command options has inconsistent type");
                        }
                        // IsNullOrEmpty accepts a whitespace-only separator such as " ". Only a
                        // null or zero-length separator is rejected.
                        if (string.IsNullOrEmpty(columnOptions.ColumnValueSeparator))
                        {
                            throw new ArgumentException("Column command should have non-empty column value separator");
                        }
                        break;
                    case CatalogItemCommandType.General:
                        if (!(command.Options is CatalogItemGeneralCommandOptions generalOptions))
                        {
                            throw new ArgumentException("General command options has inconsistent type");
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Update catalog asset entity
        /// </summary>
        public async Task<CatalogEntity> UpdateItem(
            IServerSpace space, 
            CatalogEntity entity, CatalogSetItemOptions.OnCollision onCollision,
            CatalogSetItemOptions.ValidationBehavior validationBehavior,
            string initiatorUserName, InitiatorContext initiatorContext, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                // Callers can skip the project check with the ItemProject skip flag. Otherwise the
                // same check as in CreateItem runs before the repository write.
                if (!validationBehavior.ShouldSkip(CatalogSetItemOptions.ValidationBehavior.SkipProperty.ItemProject)
                    && entity.CanBeComputed() && entity.HasProjectFile())
                {
                    await EnsureProjectFileValid(space, entity.GetAbsoluteProjectPath(space, _filePathMapper), entity.ParameterNames);
                }
                
                var repo = _catalogOrchestrator.GetRepository(space);
                // The caller's collision policy and validation behavior are both passed on to the
                // repository unchanged.
                var item = repo.UpdateExistingItem(entity, onCollision, validation: validationBehavior,
                    userIdentity: initiatorUserName);
                await NotifyUpdatedIfExistsAsync(item, space, initiatorContext).ConfigureAwait(false);
                return item;
            }
            finally
            {
                _semaphore.Release();
            }
        }
        
        /// <summary>
        /// Turns a validation result into an exception: missing parameters, then project file
        /// issues, then non-assignable parameters, and returns normally only for Ok. Any other
        /// result type throws ArgumentOutOfRangeException. All three failure kinds raise a plain
        /// Exception whose message names the offending parameters or the issue.
        /// </summary>
        private async Task EnsureProjectFileValid(IServerSpace serverSpace, string projectPath, IEnumerable<string> requiredParameters)
        {
            // No startup module is passed, so validation uses whatever the agent does with a null
            // startup module.
            var projectValidationResult = await ValidateCatalogProject(serverSpace, projectPath, null, requiredParameters);
            if (projectValidationResult is CatalogProjectValidationResult.MissingParameters missingParameters)
            {
                throw new Exception("Parameter(s) " + string.Join(", ", missingParameters.ParameterNames) +
                                    " are missing in the project file");
            }

            if (projectValidationResult is CatalogProjectValidationResult.ProjectFileIssues projectFileIssues)
            {
                throw new Exception(projectFileIssues.Message);
            }

            if (projectValidationResult is CatalogProjectValidationResult.NotAssignableParameters notAssignableParameters)
            {
                throw new Exception("Parameter(s) " + string.Join(", ", notAssignableParameters.ParameterNames) +
                                    " can't be used in this way since they're of type that is not assignable");
            }

            if (projectValidationResult is CatalogProjectValidationResult.Ok)
            {
                return;
            }

            throw new ArgumentOutOfRangeException("validation");
        }
    
        /// <summary>
        /// This method does not take the semaphore. That lets it be awaited from inside the locked
        /// create and update paths, and it can also run alongside locked operations when called
        /// directly.
        /// </summary>
        public async Task<CatalogProjectValidationResult> ValidateCatalogProject(
            IServerSpace serverSpace, string projectPath, string startupModule, IEnumerable<string> requiredParameters)
        {
            if (serverSpace is null)
            {
                throw new ArgumentNullException(nameof(serverSpace));
            }

            var computingAgent = _agentResolvingService.ResolveAgent(serverSpace);
            // Any CanRead value other than true is reported as a project file issue, and the
            // project is then not read at all.
            var projectAccessAuditResult = await computingAgent.FileSystem.AuditFileAccessAsync(projectPath, false, default);
            if (projectAccessAuditResult.CanRead != true)
            {
                return new CatalogProjectValidationResult.ProjectFileIssues("Cannot read the catalog item's project file");
            }
            
            // All parameters are requested here, not a filtered set, so both the assignable list
            // and the calculated list are available for the comparison.
            var projectDetails = await computingAgent.MorphProjectServices.GetProjectDetailsAsync(projectPath, startupModule, ParameterFilter.IncludeAll);
            // Names are lowercased with the invariant culture, so matching ignores case. Null
            // project details or null lists give empty sets, which makes every required parameter
            // count as missing.
            var modelParameters = projectDetails?.AssignableParameters?.Select(p => p.Name.ToLowerInvariant()).ToHashSet() ?? new HashSet<string>();
            var calculatedParameters = projectDetails?.CalculatedParameters?.Select(p => p.Name.ToLowerInvariant()).ToHashSet() ?? new HashSet<string>();
            var missingRequiredParameters = new List<string>();
            var notAssignableRequiredParameters = new List<string>();
            // Calculated parameters are checked first, so a name in both sets counts as not
            // assignable. Example: required Region, Year and Total, with assignable {region} and
            // calculated {total}, makes Region pass, Total not assignable and Year missing. The
            // original casing is kept in both lists.
            foreach (var requiredParameter in requiredParameters)
            {
                if (calculatedParameters.Contains(requiredParameter.ToLowerInvariant()))
                {
                    notAssignableRequiredParameters.Add(requiredParameter);
                    continue;
                }
                if (modelParameters.Contains(requiredParameter.ToLowerInvariant()))
                {
                    continue;
                }
                missingRequiredParameters.Add(requiredParameter);
            }

            // Missing parameters take precedence. In the example above, only Year is reported, and
            // Total surfaces only after Year is added to the project.
            if (missingRequiredParameters.Any())
            {
                return new CatalogProjectValidationResult.MissingParameters(missingRequiredParameters);
            }

            if (notAssignableRequiredParameters.Any())
            {
                return new CatalogProjectValidationResult.NotAssignableParameters(notAssignableRequiredParameters);
            }

            return new CatalogProjectValidationResult.Ok();
        }

        /// <summary>
        /// Move catalog asset entity to new parent
        /// </summary>
        public async Task<CatalogEntity> MoveItem(IServerSpace space, Guid itemId, Guid? newParentId, CatalogSetItemOptions.OnCollision onCollision, 
            string initiatorUserName, InitiatorContext initiatorContext, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                var repo = _catalogOrchestrator.GetRepository(space);
                // The collision policy is passed through as given, and an update event is sent
                // only if the repository returns the moved entity.
                var item = repo.MoveItem(itemId, newParentId, onCollision, initiatorUserName);
                await NotifyUpdatedIfExistsAsync(item, space, initiatorContext).ConfigureAwait(false);
                return item;
            }
            finally 
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Delete catalog asset entity
        /// </summary>
        public async Task<bool> DeleteItem(IServerSpace space, Guid id, bool failIfMissing, InitiatorContext initiatorContext, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                var repo = _catalogOrchestrator.GetRepository(space);
                // Items pass false as the last argument and directories pass true. The result is
                // true only when the repository hands back the deleted entity.
                var deletedItem = repo.Delete(id, failIfMissing, false);
                await NotifyDeletedIfExistsAsync(deletedItem, space, initiatorContext).ConfigureAwait(false);
                return deletedItem != null;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Delete catalog directory entity
        /// </summary>
        public async Task<bool> DeleteDirectory(IServerSpace space, Guid directoryId, bool failIfMissing, InitiatorContext initiatorContext, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                var repo = _catalogOrchestrator.GetRepository(space);
                // The deleted-directory path differs from DeleteItem only in that last argument.
                // The event type is chosen from the returned entity's Type.
                var deletedDirectory = repo.Delete(directoryId, failIfMissing, true);
                await NotifyDeletedIfExistsAsync(deletedDirectory, space, initiatorContext).ConfigureAwait(false);
                return deletedDirectory != null;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// A null entity sends no event. Directories get an id-and-path event. Other items also
        /// carry project details, which are read after the catalog entry is gone and rely only on
        /// the project file on the agent.
        /// </summary>
        private async Task NotifyDeletedIfExistsAsync(CatalogEntity deletedItem, IServerSpace serverSpace, InitiatorContext initiatorContext)
        {
            if (deletedItem == null)
            {
                return;
            }
           
            if (deletedItem.Type == CatalogEntityType.Directory)
            {
                var deletedDirectoryEvent = new CatalogDirectoryDeletedEvent(
                    initiatorContext,
                    serverSpace,
                    deletedItem.Id,
                    deletedItem.FullPath);
                _eventBusPipe.EnqueueEvent(deletedDirectoryEvent);
            }
            else
            {
                var deletedItemEvent = new CatalogItemDeletedEvent(
                    initiatorContext,
                    serverSpace,
                    deletedItem.Id,
                    deletedItem.FullPath,
                    await BuildProjectDetailsAsync(deletedItem, serverSpace).ConfigureAwait(false));
                _eventBusPipe.EnqueueEvent(deletedItemEvent);
            }
        }
        
        /// <summary>
        /// Chooses the directory or item update event by the entity's Type. For items, this awaits
        /// a file-info call on the agent before enqueueing, while the caller still holds the lock.
        /// </summary>
        private async Task NotifyUpdatedIfExistsAsync(CatalogEntity updatedItem, IServerSpace serverSpace, InitiatorContext initiatorContext)
        {
            if (updatedItem == null)
            {
                return;
            }

            if (updatedItem.Type == CatalogEntityType.Directory)
            {
                var updatedDirectoryEvent = new CatalogDirectoryUpdatedEvent(
                    initiatorContext,
                    serverSpace,
                    updatedItem.Id,
                    updatedItem.FullPath);
                _eventBusPipe.EnqueueEvent(updatedDirectoryEvent);
            }
            else
            {
                var updatedItemEvent = new CatalogItemUpdatedEvent(
                    initiatorContext,
                    serverSpace,
                    updatedItem.Id,
                    updatedItem.FullPath,
                    await BuildProjectDetailsAsync(updatedItem, serverSpace).ConfigureAwait(false));
                _eventBusPipe.EnqueueEvent(updatedItemEvent);
            }
        }
        
        /// <summary>
        /// Mirrors the update and delete notifiers with the created event types. A null entity
        /// enqueues nothing.
        /// </summary>
        private async Task NotifyCreatedAsync(CatalogEntity createdItem, IServerSpace serverSpace, InitiatorContext initiatorContext)
        {
            if (createdItem == null)
            {
                return;
            }
           
            if (createdItem.Type == CatalogEntityType.Directory)
            {
                var createdDirectoryEvent = new CatalogDirectoryCreatedEvent(
                    initiatorContext,
                    serverSpace,
                    createdItem.Id,
                    createdItem.FullPath);
                _eventBusPipe.EnqueueEvent(createdDirectoryEvent);
            }
            else
            {
                var createdItemEvent = new CatalogItemCreatedEvent(
                    initiatorContext,
                    serverSpace,
                    createdItem.Id,
                    createdItem.FullPath,
                    await BuildProjectDetailsAsync(createdItem, serverSpace).ConfigureAwait(false));
                _eventBusPipe.EnqueueEvent(createdItemEvent);
            }
        }

        /// <summary>
        /// Resolves the agent first, then returns None when the entity has no project path.
        /// Otherwise it pairs the path with the file's last write time in UTC, or None for the time
        /// when the file does not exist.
        /// </summary>
        private async Task<Microsoft.FSharp.Core.FSharpOption<ProjectDetails>> BuildProjectDetailsAsync(CatalogEntity updatedItem, IServerSpace serverSpace)
        {
            var computingAgent = _agentResolvingService.ResolveAgent(serverSpace);
            var projectPath = updatedItem.GetAbsoluteProjectPath(serverSpace, _filePathMapper);
            if (string.IsNullOrEmpty(projectPath))
            {
                return Microsoft.FSharp.Core.FSharpOption<ProjectDetails>.None;
            }
            
            var projectFileInfo = await computingAgent.FileSystem.GetFileInfoAsync(projectPath).ConfigureAwait(false);

            return FSAgent.OptionExt.SomeIfNotNull(new ProjectDetails(
                projectPath,
                projectFileInfo.Exists
                    ? (Microsoft.FSharp.Core.FSharpOption<DateTime>)projectFileInfo.LastWriteTimeUtc
                    : Microsoft.FSharp.Core.FSharpOption<DateTime>.None));
        }

        /// <summary>
        /// Add a related asset to a parent entity's RelatedEntities collection
        /// </summary>
        public async Task<CatalogEntity> AddRelatedAssetAsync(IServerSpace space, Guid catalogEntityId, Guid relatedAssetId, string initiatorUserName, InitiatorContext initiatorContext, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                var repo = _catalogOrchestrator.GetRepository(space);
                // The parent is loaded with all metadata so the full entity can be written back
                // with only RelatedEntities and the edit stamps changed.
                var parentEntity = repo.Get(catalogEntityId, CatalogRetrievalOptions.ItemWithAllMetadata.WithoutRelated()).Item1;
                
                if (parentEntity == null)
                {
                    throw new Morph.Server.FSLogic.Models.Exceptions.ApiNotFoundException($"Catalog item with ID {catalogEntityId} not found");
                }

                // The related asset is looked up before the directory check, so a missing related
                // asset on a directory parent is reported as not found rather than as an argument
                // error.
                var relatedAsset = repo.Get(relatedAssetId, CatalogRetrievalOptions.None).Item1;
                if (relatedAsset == null)
                {
                    throw new Morph.Server.FSLogic.Models.Exceptions.ApiNotFoundException($"Related asset with ID {relatedAssetId} not found");
                }

                if (parentEntity.Type == CatalogEntityType.Directory)
                {
                    throw new ArgumentException("Cannot add related assets to directories");
                }

                // A null RelatedEntities is treated as empty. Adding an id that is already present
                // throws instead of being ignored.
                if (parentEntity.RelatedEntities != null && parentEntity.RelatedEntities.Contains(relatedAssetId))
                {
                    throw new ArgumentException("Related asset is already associated with this catalog item");
                }

                // The new id is appended at the end, keeping the existing order. For example, [a,
                // b] plus c gives [a, b, c].
                var updatedRelatedEntities = (parentEntity.RelatedEntities ?? Array.Empty<Guid>()).Concat(new[] { relatedAssetId }).ToArray();
                var updatedEntity = parentEntity.Clone();
                updatedEntity.RelatedEntities = updatedRelatedEntities;
                // The edit time and editor are set here on the entity itself, in addition to the
                // user identity passed to the repository.
                updatedEntity.UpdatedUTC = DateTime.UtcNow;
                updatedEntity.LastEditedBy = initiatorUserName;

                var updated = repo.UpdateExistingItem(updatedEntity, onCollision: CatalogSetItemOptions.OnCollision.Fail, 
                    validation: CatalogSetItemOptions.ValidationBehavior.Default, userIdentity: initiatorUserName);
                
                await NotifyUpdatedIfExistsAsync(updated, space, initiatorContext).ConfigureAwait(false);
                // The related asset is returned, not the updated parent, and it is loaded with no
                // extra metadata.
                return relatedAsset;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Remove a related asset from a parent entity's RelatedEntities collection
        /// </summary>
        public async Task<bool> RemoveRelatedAssetAsync(IServerSpace space, Guid catalogEntityId, Guid relatedAssetId, string initiatorUserName, InitiatorContext initiatorContext, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);
            try
            {
                var repo = _catalogOrchestrator.GetRepository(space);
                var parentEntity = repo.Get(catalogEntityId, CatalogRetrievalOptions.ItemWithAllMetadata.WithoutRelated()).Item1;
                
                if (parentEntity == null)
                {
                    throw new Morph.Server.FSLogic.Models.Exceptions.ApiNotFoundException($"Catalog item with ID {catalogEntityId} not found");
                }

                // Unlike AddRelatedAssetAsync, the related asset's existence is not checked, so an
                // id whose asset no longer exists can still be unlinked.
                if (parentEntity.Type == CatalogEntityType.Directory)
                {
                    throw new ArgumentException("Cannot remove related assets from directories");
                }

                // Removing a link that is not present returns false, with no repository write and
                // no event.
                if (parentEntity.RelatedEntities == null || !parentEntity.RelatedEntities.Contains(relatedAssetId))
                {
                    return false;
                }

                // Every occurrence of the id is removed. For example, [a, b, a] without a gives
                // [b].
                var updatedRelatedEntities = parentEntity.RelatedEntities.Where(id => id != relatedAssetId).ToArray();
                var updatedEntity = parentEntity.Clone();
                updatedEntity.RelatedEntities = updatedRelatedEntities;
                updatedEntity.UpdatedUTC = DateTime.UtcNow;
                updatedEntity.LastEditedBy = initiatorUserName;

                var updated = repo.UpdateExistingItem(updatedEntity, onCollision: CatalogSetItemOptions.OnCollision.Fail, 
                    validation: CatalogSetItemOptions.ValidationBehavior.Default, userIdentity: initiatorUserName);
                
                await NotifyUpdatedIfExistsAsync(updated, space, initiatorContext).ConfigureAwait(false);
                // True means the parent was updated. The update event has already been enqueued
                // before the lock is released.
                return true;
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
