using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Catalog;
using Morph.DataDrivers.Hibc;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using Morph.FSContracts.RunEnvironments;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.DataCatalog;
using Morph.Server.BusinessLogic.Services.DatasetExchange;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Implements ICatalogServiceShim on top of injected services. Its fields are readonly and
    /// assigned once in the constructor, so concurrent calls share only those service references
    /// and keep no per-call state on the instance.
    /// </summary>
    public class InprocCatalogServiceShim : ICatalogServiceShim
    {
        #region CTOR({
        
        /// <summary>
        /// Resolves a space by name; every caller in this class turns a null result into a "not
        /// found" exception.
        /// </summary>
        private readonly ISpacesManager _spacesManager;
        /// <summary>
        /// Performs directory and item lookups, listings and writes. Entities are addressed by id
        /// once resolved, except for the path lookup in GetEntityAndSpace.
        /// </summary>
        private readonly ISpaceCatalogService _catalogService;
        /// <summary>
        /// Reads, sets and increments values of items whose ResultDetail is a CatalogMetricResult.
        /// </summary>
        private readonly ISpaceCatalogMetricService _metricService;
        /// <summary>
        /// Reads and sets values of items whose ResultDetail is a CatalogStateResult; values are
        /// handed over as text produced by CellToString.
        /// </summary>
        private readonly ISpaceCatalogStateService _stateService;
        /// <summary>
        /// Starts computations for computable catalog items in ObtainResultFromEntity.
        /// </summary>
        private readonly IComputationsManagementService _computationsManagementService;
        /// <summary>
        /// Supplies the system-module initiator context passed with writes, result reads and
        /// computation starts.
        /// </summary>
        private readonly IInitiatorContextFactory _initiatorContextFactory;
        /// <summary>
        /// Polled by ObtainResultFromEntity for the latest snapshot of a started computation; an
        /// entry that can no longer be found ends the wait as a cancellation.
        /// </summary>
        private readonly IComputationsCollection _computationsCollection;
        private readonly IEventBusPipe<InprocCatalogServiceShim> _eventBusPipe;
        /// <summary>
        /// Gives access to a finished computation's serialized dataset by its result id.
        /// </summary>
        private readonly IResultManagerService _resultManagerService;
        /// <summary>
        /// Picks the computing agent whose file system maps paths relative to a space's public
        /// folder onto files.
        /// </summary>
        private readonly IComputingAgentResolvingService _computingAgentResolvingService;
        /// <summary>
        /// Stores an input dataset and returns a ticket that is passed to the computation as its
        /// input reference.
        /// </summary>
        private readonly IWebConsoleDatasetExchangeStore _webConsoleDatasetExchangeStore;

        public InprocCatalogServiceShim(ISpacesManager spacesManager,
            ISpaceCatalogService catalogService,
            IComputationsManagementService computationsManagementService,
            IInitiatorContextFactory initiatorContextFactory,
            IComputationsCollection computationsCollection,
            IEventBusPipe<InprocCatalogServiceShim> eventBusPipe,
            IResultManagerService resultManagerService,
            IComputingAgentResolvingService computingAgentResolvingService,
            ISpaceCatalogMetricService metricService,
            ISpaceCatalogStateService stateService,
            IWebConsoleDatasetExchangeStore webConsoleDatasetExchangeStore)
        {
            _spacesManager = spacesManager;
            _catalogService = catalogService;
            _computationsManagementService = computationsManagementService;
            _initiatorContextFactory = initiatorContextFactory;
            _computationsCollection = computationsCollection;
            _eventBusPipe = eventBusPipe;
            _resultManagerService = resultManagerService;
            _computingAgentResolvingService = computingAgentResolvingService;
            _metricService = metricService;
            _stateService = stateService;
            _webConsoleDatasetExchangeStore = webConsoleDatasetExchangeStore;
        }
        

        #endregion

        #region CUD({

        #region Directory

        /// <summary>
        /// Moves a directory under another directory or under the catalog root. The source must
        /// exist and be a directory, and a missing source throws inside GetEntityAndSpace before
        /// the type check. A root target designator, or a path that is empty after trimming, gives
        /// a null parent id, which is passed on as the root.
        /// </summary>
        public async Task<RetrievalResult> MoveDirectory(
            FSharpOption<string>? spaceName,
            MaterializedAssetDesignator directoryPath,
            MaterializedAssetDesignator targetDirectoryPath,
            bool failIfExists,
            CancellationToken token)
        {
            // isDirectoryTarget is true, so a non-blank path designator gets a trailing separator
            // appended before the lookup.
            var (target, space) = await GetEntityAndSpace(spaceName.AsNullableString(), directoryPath,
                CatalogRetrievalOptions.None, true, true, token);
            if (target.Type != CatalogEntityType.Directory)
                throw new InvalidOperationException($"{directoryPath} is not a directory");
            
            // Resolved after the source, so a missing source is reported before a missing or
            // non-directory target.
            var targetDirectory = await GetDirectoryOrRoot(spaceName, targetDirectoryPath, token);

            await _catalogService.MoveDirectory(
                space, target.Id, targetDirectory?.Id, string.Empty,
                _initiatorContextFactory.ForSystemModule<InprocCatalogServiceShim>(),
                failIfExists, token);
            
            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Renames a directory in place. The entity is located with the same directory path
        /// handling as MoveDirectory, and failIfExists is handed to the catalog service unchanged.
        /// </summary>
        public async Task<RetrievalResult> RenameDirectory(
            FSharpOption<string>? spaceName,
            MaterializedAssetDesignator targetDirectoryPath,
            string desiredName,
            bool failIfExists,
            CancellationToken token)
        {
            var (target, space) = await GetEntityAndSpace(spaceName.AsNullableString(), targetDirectoryPath,
                CatalogRetrievalOptions.None, true, true, token);
            if (target.Type != CatalogEntityType.Directory)
                throw new InvalidOperationException($"{targetDirectoryPath} is not a directory");
            
            await _catalogService.RenameDirectory(
                space, target.Id, desiredName, failIfExists,
                string.Empty,
                _initiatorContextFactory.ForSystemModule<InprocCatalogServiceShim>(),
                token);
            
            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Creates a directory under a parent resolved by GetDirectoryOrRoot. The space checks are
        /// repeated here because no entity is looked up for the new directory itself.
        /// </summary>
        public async Task<RetrievalResult> CreateDirectory(
            FSharpOption<string>? spaceName,
            MaterializedAssetDesignator parentPath, 
            string desiredName,
            bool failIfExists,
            CancellationToken token)
        {
            var space = _spacesManager.GetSpace(spaceName.AsNullableString());
            if (space is null)
                throw new Exception($"Space '{spaceName}' not found.");
            if (!space.SpaceFeatures.DataCatalog.IsEnabled)
                throw new Exception($"Catalog is not enabled in the space '{spaceName}'");

            // A missing parent path throws here, because GetDirectoryOrRoot looks it up with
            // failIfNotFound set.
            var parentDirectory = await GetDirectoryOrRoot(spaceName, parentPath, token);
            try
            {
                await _catalogService.CreateDirectory(
                    space, desiredName, parentDirectory?.Id,
                    string.Empty,
                    _initiatorContextFactory.ForSystemModule<InprocCatalogServiceShim>(),
                    token);
            }
            catch (ConstraintException)
            {
                // With failIfExists false, a ConstraintException from the catalog service is
                // swallowed and the call returns success with no warnings.
                if (failIfExists) throw;
            }
            catch (Exception e)
            {
                // Any other exception is written to the console and then rethrown unchanged.
                Console.WriteLine(e);
                throw;
            }

            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Maps a designator to the directory entity it names, or to null for the catalog root. For
        /// example, an empty path or a path made only of backslashes trims to empty and yields
        /// null, while a path naming a folder is looked up as a directory. A non-directory entity
        /// throws here, and a missing one throws inside GetEntityAndSpace.
        /// </summary>
        private async Task<CatalogEntity?> GetDirectoryOrRoot(
            FSharpOption<string>? spaceName, 
            MaterializedAssetDesignator designator, 
            CancellationToken token)
        {
            // The root designator returns before any lookup, so from here it never reaches
            // GetEntityAndSpace.
            if (designator.IsCatalogRootDirectory)
                return null;

            // Only trailing backslash characters are trimmed for this root test; the path passed
            // on to the lookup is left as it was.
            if (designator is MaterializedAssetDesignator.Path path
                && string.IsNullOrEmpty(path.itemPath.TrimEnd('\\')))
                return null;

            // failIfNotFound and isDirectoryTarget are both true, so a missing directory throws
            // and a path gets a trailing separator before the lookup.
            var (entity, _) = await GetEntityAndSpace(spaceName.AsNullableString(), designator,
                CatalogRetrievalOptions.None, true, true, token);

            if (entity.Type != CatalogEntityType.Directory)
                throw new Exception($"Item '{designator}' is not a directory");
            return entity;
        }
        
        /// <summary>
        /// Deletes a directory by id. With failIfMissing false, a directory that cannot be found
        /// returns an empty transparent result instead of throwing. A false return from the catalog
        /// service's delete throws only when failIfMissing is true; otherwise it is reported as
        /// success with no warnings.
        /// </summary>
        public async Task<RetrievalResult> DeleteDirectory(
            FSharpOption<string>? spaceName,
            MaterializedAssetDesignator targetPath, 
            bool failIfMissing,
            CancellationToken token)
        {
            // failIfMissing decides whether a missing directory throws here or comes back as a
            // null entity.
            var (entity, space) = await GetEntityAndSpace(spaceName.AsNullableString(), targetPath,
                CatalogRetrievalOptions.None, failIfMissing, true, token);
            if (entity is null)
                return RetrievalResult.NewTransparent(Array.Empty<string>());
            
            // A path that resolves to a non-directory entity is refused rather than deleted as an
            // item.
            if (entity.Type != CatalogEntityType.Directory)
                throw new Exception($"Cannot delete item '{targetPath}' as directory");
            
            var warnings = Array.Empty<string>();
            if (!await _catalogService.DeleteDirectory(space, entity.Id, false,
                    _initiatorContextFactory.ForSystemModule<InprocCatalogServiceShim>(),
                    token))
            {
                if (failIfMissing)
                    throw new Exception($"Directory '{targetPath}' not found");;
            }
            return RetrievalResult.NewTransparent(warnings);
        }
        
        #endregion

        #region Item

        /// <summary>
        /// Deletes a non-directory item. The lookup uses isDirectoryTarget false, so no separator
        /// is appended to the path. Unlike DeleteDirectory, a false return from the catalog service
        /// becomes a warning in the result, whatever the value of failIfMissing.
        /// </summary>
        public async Task<RetrievalResult> DeleteItem(
            FSharpOption<string>? spaceName, 
            MaterializedAssetDesignator targetAssetPath,
            bool failIfMissing,
            CancellationToken token)
        {
            var (entity, space) = await GetEntityAndSpace(spaceName.AsNullableString(), targetAssetPath,
                CatalogRetrievalOptions.None, failIfMissing, false, token);
            if (entity is null)
                return RetrievalResult.NewTransparent(Array.Empty<string>());
            
            // Directories must be removed through DeleteDirectory; reaching one here throws before
            // anything is deleted.
            if (entity.Type == CatalogEntityType.Directory)
                throw new Exception($"Cannot delete directory '{targetAssetPath}' as item");
            
            var warnings = Array.Empty<string>();
            if (!await _catalogService.DeleteItem(space, entity.Id, false,
                    _initiatorContextFactory.ForSystemModule<InprocCatalogServiceShim>(), 
                    token))
            {
                warnings = new[] { $"Item '{targetAssetPath}' not found" };
            }

            return RetrievalResult.NewTransparent(warnings);
        }

        /// <summary>
        /// Moves an item into another directory or the root. OverwriteBehavior maps to OnCollision
        /// as Overwrite to Overwrite, Fail to Fail and DoNothing to Skip. Any other case throws
        /// ArgumentOutOfRangeException before the catalog service is called.
        /// </summary>
        public async Task<RetrievalResult> MoveItem(
            FSharpOption<string>? spaceName, 
            MaterializedAssetDesignator targetAssetPath,
            MaterializedAssetDesignator targetDirectoryPath,
            OverwriteBehavior overwriteBehavior,
            CancellationToken token)
        {
            var(entity, space) = await GetEntityAndSpace(spaceName.AsNullableString(), targetAssetPath,
                CatalogRetrievalOptions.None, true, false, token);
            if (entity.Type == CatalogEntityType.Directory)
                throw new Exception($"Cannot move directory '{targetAssetPath}' as item");
            // Resolved after the item, so a missing item is reported before a missing or
            // non-directory target directory.
            var targetDirectory = await GetDirectoryOrRoot(spaceName, targetDirectoryPath, token);

            CatalogSetItemOptions.OnCollision onCollision;
            if (overwriteBehavior.IsOverwrite)
                onCollision = CatalogSetItemOptions.OnCollision.Overwrite;
            else if (overwriteBehavior.IsFail)
                onCollision = CatalogSetItemOptions.OnCollision.Fail;
            else if (overwriteBehavior.IsDoNothing)
                onCollision = CatalogSetItemOptions.OnCollision.Skip;
            else
                throw new ArgumentOutOfRangeException(nameof(overwriteBehavior));

            await _catalogService.MoveItem(
                space, entity.Id, targetDirectory?.Id, onCollision, string.Empty,
                _initiatorContextFactory.ForSystemModule<InprocCatalogServiceShim>(),
                token);
            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }
        
        /// <summary>
        /// Renames an item within its directory, using the same OverwriteBehavior to OnCollision
        /// mapping as MoveItem. The entity is loaded with ItemWithMetadata, whereas MoveItem uses
        /// None.
        /// </summary>
        public async Task<RetrievalResult> RenameItem(
            FSharpOption<string>? spaceName,
            MaterializedAssetDesignator targetAssetPath, 
            string desiredName,
            OverwriteBehavior overwriteBehavior,
            CancellationToken token)
        {
            var (entity, space) =
                await GetEntityAndSpace(spaceName.AsNullableString(), targetAssetPath,
                    CatalogRetrievalOptions.ItemWithMetadata, true, false, token);
            if (entity.Type == CatalogEntityType.Directory)
                throw new Exception($"Cannot rename directory '{targetAssetPath}' as item");
            
            CatalogSetItemOptions.OnCollision onCollision;
            if (overwriteBehavior.IsOverwrite)
                onCollision = CatalogSetItemOptions.OnCollision.Overwrite;
            else if (overwriteBehavior.IsFail)
                onCollision = CatalogSetItemOptions.OnCollision.Fail;
            else if (overwriteBehavior.IsDoNothing)
                onCollision = CatalogSetItemOptions.OnCollision.Skip;
            else
                throw new ArgumentOutOfRangeException(nameof(overwriteBehavior));

            await _catalogService.RenameItem(
                space, 
                entity.Id, desiredName,
                onCollision,
                string.Empty,
                _initiatorContextFactory.ForSystemModule<InprocCatalogServiceShim>(),
                token);
            
            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        #endregion

        #region ItemFields

        /// <summary>
        /// Merges field definitions read from a dataset into an item's metadata, then saves the
        /// whole entity with Overwrite. Each row supplies a field name from nameColumn and, when
        /// those columns are named, a description and an optional flag. Names match ignoring case
        /// throughout. Example: existing Amount and Date, rows amount and Region,
        /// deleteNotMatchedFields true. Date is removed, Amount keeps its entry and takes any given
        /// description and flag, and Region is added as a Text field with the Data role.
        /// </summary>
        public async Task<RetrievalResult> AddOrUpdateFields(
            FSharpOption<string>? spaceName, 
            MaterializedAssetDesignator targetAssetPath,
            string nameColumn,
            FSharpOption<string>? descriptionColumn, 
            FSharpOption<string>? isOptionalColumn,
            bool deleteNotMatchedFields,
            Dataset fields,
            CancellationToken token)
        {
            var (entity, space) = await GetEntityAndSpace(spaceName.AsNullableString(), targetAssetPath,
                CatalogRetrievalOptions.ItemWithMetadata, true, false, token);
            if (entity.Type == CatalogEntityType.Directory)
                throw new Exception($"Cannot update fields for directory '{targetAssetPath}'");
            
            // Captures the metadata list before a null is replaced below, so an item with no
            // metadata yields an empty deletion set.
            var entityFields = entity.Metadata;
            // Guarantees a list to add to; the saved entity carries this list even when the
            // dataset has no rows.
            entity.Metadata ??= new List<CatalogMetadataEntity>();

            // Each named column is looked up once, before the row loop reads it by index.
            var nameDataField = fields.GetField(nameColumn);
            var descriptionDataField = descriptionColumn is null ? null : fields.GetField(descriptionColumn.Value);
            var isOptionalDataField = isOptionalColumn is null ? null : fields.GetField(isOptionalColumn.Value);
            var requestedIsOptionalDataFieldValue =
                new List<(string FieldName, string? Description, bool IsOptional)>(); 
            for (var i = 0; i < fields.Length; ++i)
            {
                var name = nameDataField[i].Content;
                var description = descriptionDataField?[i].Content;
                // A row counts as optional only when its cell is a Boolean true. A missing column,
                // a Nothing cell or a text cell such as "true" all give false.
                var isOptional = (isOptionalDataField?[i]) is Cell.Boolean value && value.Item;
                // Rows are kept in input order, and repeated names stay as separate entries for
                // the update loop below.
                requestedIsOptionalDataFieldValue.Add((name, description, isOptional));
            }
            
            List<string> fieldNamesToDelete;
            // The deletion set matches names ignoring case, as the removal and update loops that
            // follow do. Example: an existing "Amount" with a requested "amount" is kept and
            // updated, not deleted and added back as a new text field.
            if (deleteNotMatchedFields)
                fieldNamesToDelete = (entityFields?.Select(f => f.Name)
                                      .Except(requestedIsOptionalDataFieldValue.Select(s => s.FieldName), StringComparer.OrdinalIgnoreCase) 
                                     ?? Enumerable.Empty<string>())
                    .ToList();
            else 
                fieldNamesToDelete = new List<string>();
            
            // Names here are drawn from the existing metadata, so each one finds its own entry and
            // removes it.
            foreach (var fieldName in fieldNamesToDelete)
            {
                var existingField = entity.Metadata!.FirstOrDefault(f =>
                    string.Equals(f.Name, fieldName, StringComparison.OrdinalIgnoreCase));
                if (existingField != null)
                    entity.Metadata.Remove(existingField);
            }

            // A repeated name creates the field on its first row and then updates that same entry
            // on later rows. The last row's description and flag therefore win when those columns
            // are given.
            foreach (var field in requestedIsOptionalDataFieldValue)
            {
                var existingField = entity.Metadata!.FirstOrDefault(f =>
                    string.Equals(f.Name, field.FieldName, StringComparison.OrdinalIgnoreCase));
                if (existingField is null)
                {
                    // New fields always start as Text with the Data role, whatever the dataset's
                    // own column types are.
                    existingField = new CatalogMetadataEntity()
                    {
                        Name = field.FieldName,
                        Description = field.Description,
                        IsOptional = field.IsOptional,
                        DataRole = FieldDataRole.Data.ToString(),
                        DataType = FieldDataType.Text.ToString(),
                    };
                    entity.Metadata.Add(existingField);
                }
                else
                {
                    // When a column is not named, the existing value is left alone rather than
                    // being cleared or reset to false.
                    if (descriptionColumn is not null)
                        existingField.Description = field.Description;
                    if (isOptionalColumn is not null)
                        existingField.IsOptional = field.IsOptional;
                }
            }

            // Saves the whole entity, unchanged properties included, with Overwrite and default
            // validation.
            await _catalogService.UpdateItem(space, entity,
                CatalogSetItemOptions.OnCollision.Overwrite,
                CatalogSetItemOptions.ValidationBehavior.Default,
                string.Empty, _initiatorContextFactory.ForSystemModule<InprocCatalogServiceShim>(), token);

            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Changes the short and long descriptions of an item. An option that is not Some leaves
        /// the matching property as it was, so passing neither still saves the entity unchanged.
        /// </summary>
        public async Task<RetrievalResult> UpdateDescriptions(
            FSharpOption<string>? spaceName,
            MaterializedAssetDesignator targetItemPath,
            FSharpOption<string>? description,
            FSharpOption<string>? longDescription,
            CancellationToken token)
        {
            var (entity, space) = await GetEntityAndSpace(spaceName.AsNullableString(), targetItemPath,
                CatalogRetrievalOptions.ItemWithMetadata, true, false, token);
            if (entity.Type == CatalogEntityType.Directory)
                throw new Exception($"Cannot update descriptions for directory '{targetItemPath}'");

            if (description.IsSome())
                entity.ShortDescription = description.Value;
            if (longDescription.IsSome())
                entity.LongDescription = longDescription.Value;

            await _catalogService.UpdateItem(space, entity,
                CatalogSetItemOptions.OnCollision.Overwrite,
                CatalogSetItemOptions.ValidationBehavior.Default,
                string.Empty, _initiatorContextFactory.ForSystemModule<InprocCatalogServiceShim>(), token);

            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Removes fields from an item and saves it. With no list given, all metadata is cleared.
        /// Otherwise each named field is removed, matching names ignoring case, and names with no
        /// matching field are skipped without a warning.
        /// </summary>
        public async Task<RetrievalResult> DeleteFields(
            FSharpOption<string>? spaceName,
            MaterializedAssetDesignator targetAssetPath, 
            FSharpOption<string[]>? specicFields,
            CancellationToken token)
        {
            var (entity, space) = await GetEntityAndSpace(spaceName.AsNullableString(), targetAssetPath,
                CatalogRetrievalOptions.ItemWithMetadata, true, false, token);
            if (entity.Type == CatalogEntityType.Directory)
                throw new Exception($"Cannot update fields for directory '{targetAssetPath}'");

            // An item with no metadata has nothing to clear and is still saved.
            if (specicFields is null)
                entity.Metadata?.Clear();
            else
            {
                foreach (var field in specicFields.Value)
                {
                    // Only the first match is removed, so a name listed twice removes up to two
                    // entries that share it.
                    var entityField = entity.Metadata?.FirstOrDefault(f =>
                        string.Equals(f.Name, field, StringComparison.OrdinalIgnoreCase));
                    if (entityField is not null)
                        entity.Metadata.Remove(entityField);
                }
            }

            await _catalogService.UpdateItem(space, entity,
                CatalogSetItemOptions.OnCollision.Overwrite,
                CatalogSetItemOptions.ValidationBehavior.Default,
                string.Empty, _initiatorContextFactory.ForSystemModule<InprocCatalogServiceShim>(), token);

            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Lists the non-directory entities under a directory as a dataset. Unlike the write
        /// methods, it requires the space name to be Some. The space checks are repeated here
        /// because listing needs no entity for the directory itself. Pages are gathered by
        /// ListAllEntities, and directories are filtered out afterwards.
        /// </summary>
        public async Task<RetrievalResult> ListItems(FSharpOption<string>? spaceName, MaterializedAssetDesignator assetDirectory, CancellationToken token)
        {
            // ValueOrThrowException rejects a missing space name with its message before any space
            // lookup.
            var space = _spacesManager.GetSpace(spaceName.ValueOrThrowException("Server-side execution requires a well-formed space name"));
            if (space is null)
                throw new Exception($"Space '{spaceName}' not found.");
            if (!space.SpaceFeatures.DataCatalog.IsEnabled)
                throw new Exception($"Catalog is not enabled in the space '{spaceName}'");
            var parentDirectory = await GetDirectoryOrRoot(spaceName, assetDirectory, token);
            var items = await ListAllEntities(space, parentDirectory?.Id, token);
            
            // Each pair is a column header and a selector applied to each entity in list order.
            var mapper = new CatalogItemDatasetMapper<CatalogEntity>(
                ("Directory", item => item.ParentDirectoryPathTrimmed),
                ("Item name", item => item.DisplayName),
                ("Item type", item => item.Type.GetEnumDescription()),
                ("Last modified", item => item.UpdatedUTC?.ToLocalTime()),
                ("Definition", item =>
                {
                    // The Definition column is chosen in order: the project path for computable
                    // items, then the table text of a database query, then a static file path,
                    // then a URL, otherwise null.
                    if (CatalogItemHelper.CanBeComputed(item)) 
                        return item.ProjectPath;

                    if (item.ResultDetail is CatalogDatabaseQueryResult dbResult)
                        return dbResult.AsQuery()?.Model?.TableName?.ToString(
                            emptyText: "",
                            firstValueText: "specified by the first value in ");
                    
                    if (item.ResultDetail is 
                        CatalogStaticDatasetResult or 
                        CatalogStaticServerFileResult)
                    {
                        return item.ResultDetail is CatalogStaticDatasetResult dataset
                            ? dataset.ServerFilePath
                            : ((CatalogStaticServerFileResult)item.ResultDetail).ServerFilePath;
                    }

                    if (item.ResultDetail is CatalogStaticUriResult uriResult)
                        return uriResult.URL;

                    return null;
                }),
                ("Parameters", item => string.Join(",", item.ParameterNames)),
                ("Connector", item =>
                {
                    // Only database query items have a connector; any other item yields null.
                    if (item.ResultDetail is not CatalogDatabaseQueryResult dbResult)
                        return null;

                    return dbResult.AsQuery()
                        ?.DataConnectorDefinition
                        ?.Name;
                }),
                ("Short description", item => item.ShortDescription),
                ("Long description", item => item.LongDescription));

            return RetrievalResult.NewDataset(mapper.Map(items.Where(e => e.Type != CatalogEntityType.Directory)),
                Array.Empty<string>());
        }

        /// <summary>
        /// Lists directories under a parent as a single Directory column holding each directory's
        /// full path, with the same space checks and paging as ListItems.
        /// </summary>
        public async Task<RetrievalResult> ListDirectories(FSharpOption<string>? spaceName, 
            MaterializedAssetDesignator parentDirectory, CancellationToken token)
        {
            var space = _spacesManager.GetSpace(spaceName.ValueOrThrowException("Server-side execution requires a well-formed space name"));
            if (space is null)
                throw new Exception($"Space '{spaceName}' not found.");
            if (!space.SpaceFeatures.DataCatalog.IsEnabled)
                throw new Exception($"Catalog is not enabled in the space '{spaceName}'");
            var parentDirectoryEntity = await GetDirectoryOrRoot(spaceName, parentDirectory, token);
           
            var items = await ListAllEntities(space, parentDirectoryEntity?.Id, token);
            var mapper = new CatalogItemDatasetMapper<CatalogEntity>(
                ("Directory", item => item.FullPath));
            
            return RetrievalResult.NewDataset(mapper.Map(items.Where(e => e.Type == CatalogEntityType.Directory)),
                Array.Empty<string>());
        }

        /// <summary>
        /// Lists an item's metadata fields with name, description, optional flag, data type and
        /// data role, in the order they are stored on the entity.
        /// </summary>
        public async Task<RetrievalResult> ListFields(FSharpOption<string>? spaceName, MaterializedAssetDesignator targetAssetPath,
            CancellationToken token)
        {
            var (entity, _) = await GetEntityAndSpace(spaceName.AsNullableString(), targetAssetPath,
                CatalogRetrievalOptions.ItemWithMetadata, true, false, token);
            if (entity.Type == CatalogEntityType.Directory)
                throw new Exception($"Cannot list fields for directory '{targetAssetPath}'");

            var mapper = new CatalogItemDatasetMapper<CatalogMetadataEntity>(
                ("Field name", field => field.Name),
                ("Field description", field => field.Description),
                ("Is optional", field => field.IsOptional),
                ("Data type", field => field.DataType),
                ("Data role", field => field.DataRole));
            
            return RetrievalResult.NewDataset(mapper.Map(entity.Metadata), Array.Empty<string>());
        }

        #endregion

        #region Item metric and state
        /// <summary>
        /// Sets a metric item's value. The item must have a CatalogMetricResult, and the value must
        /// be a Number cell, so Nothing and text both throw rather than reaching the metric
        /// service. decimalValue is therefore never null when it is passed on.
        /// </summary>
        public async Task<RetrievalResult> SetMetricValue(
            FSharpOption<string>? spaceName, MaterializedAssetDesignator assetPath, Cell value,
            CancellationToken token)
        {
            var (entity, space) = await GetEntityAndSpace(spaceName.AsNullableString(), assetPath,
                CatalogRetrievalOptions.None, true, false, token);
            if (entity.ResultDetail is not CatalogMetricResult)
                throw new Exception($"Item '{assetPath}' is not a metric");

            decimal? decimalValue = null;
            if (value is Cell.Number number)
                decimalValue = number.Item;
            else
                throw new Exception($"Value '{value}' is not a number");

            await _metricService.SetMetricValue(space, entity.Id, decimalValue,
                _initiatorContextFactory.ForSystemModule<InprocCatalogServiceShim>(), token);
            
            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Reads a metric and returns one row of three columns named after the item. For an item
        /// shown as Sales, the columns are Sales, Meaning of Sales and Formatted Sales, holding the
        /// numeric value, the zone and the formatted text. A missing number, a null zone or blank
        /// text becomes Nothing.
        /// </summary>
        public async Task<RetrievalResult> GetMetricValue(
            FSharpOption<string>? spaceName, MaterializedAssetDesignator assetPath, CancellationToken token)
        {
            var (entity, space) = await GetEntityAndSpace(spaceName.AsNullableString(), assetPath,
                CatalogRetrievalOptions.None, true, false, token);
            if (entity.ResultDetail is not CatalogMetricResult)
                throw new Exception($"Item '{assetPath}' is not a metric");

            var metricValue = await _metricService.GetMetricValue(space, entity.Id, token);
            if (metricValue is null)
                throw new Exception($"Failed getting value of '{assetPath}'");
            // Any error on the read value fails the call, with all errors joined by commas, even
            // when a value was also returned.
            if (metricValue.Errors?.Any() == true)
                throw new Exception("Error reading metric value: " + string.Join(",", metricValue.Errors));

            return RetrievalResult.SingleRowDataset(new[]
            {
                (entity.DisplayName, metricValue.MainValue.HasValue
                    ? Cell.NewNumber(metricValue.MainValue.Value)
                    : Cell.Nothing),
                ("Meaning of " + entity.DisplayName, metricValue.Zone == null ? Cell.Nothing : Cell.New(metricValue.Zone)),
                ("Formatted " + entity.DisplayName, string.IsNullOrWhiteSpace(metricValue.MainValueText) 
                    ? Cell.Nothing
                    : Cell.New(metricValue.MainValueText)),
            }, Array.Empty<string>());
        }

        /// <summary>
        /// Adds a numeric amount to a metric through the metric service, after the same item-type
        /// and Number checks as SetMetricValue.
        /// </summary>
        public async Task<RetrievalResult> IncrementMetric(
            FSharpOption<string>? spaceName, MaterializedAssetDesignator assetPath, Cell value,
            CancellationToken token)
        {
            var (entity, space) = await GetEntityAndSpace(spaceName.AsNullableString(), assetPath,
                CatalogRetrievalOptions.None, true, false, token);
            if (entity.ResultDetail is not CatalogMetricResult)
                throw new Exception($"Item '{assetPath}' is not a metric");

            decimal? decimalValue = null;
            if (value is Cell.Number number)
                decimalValue = number.Item;
            else
                throw new Exception($"Value '{value}' is not a number");
            
            await _metricService.IncrementMetricValue(space, entity.Id, decimalValue,
                _initiatorContextFactory.ForSystemModule<InprocCatalogServiceShim>(), token);

            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }
        
        /// <summary>
        /// Sets a state item's value as text. Directories and items whose ResultDetail is not a
        /// CatalogStateResult throw InvalidOperationException. The cell is converted by
        /// CellToString, so a Nothing cell is passed as null.
        /// </summary>
        public async Task<RetrievalResult> SetStateValue(
            FSharpOption<string>? spaceName, MaterializedAssetDesignator assetPath, Cell value,
            CancellationToken token)
        {
            var (entity, space) = await GetEntityAndSpace(spaceName.AsNullableString(), assetPath,
                CatalogRetrievalOptions.None, true, false, token);
            if (entity is null || entity.Type == CatalogEntityType.Directory)
                throw new InvalidOperationException($"Item '{assetPath}' is not a catalog item");
            if (entity.ResultDetail is not CatalogStateResult)
                throw new InvalidOperationException($"Item '{assetPath}' is not a state");
            
            var textValue = CellToString(value);
            await _stateService.SetStateValue(space, entity.Id, textValue,
                _initiatorContextFactory.ForSystemModule<InprocCatalogServiceShim>(), token);

            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Converts a cell to the text stored for a state. Null or Nothing gives null, text is used
        /// as it is, and numbers and booleans use ToString, so a true cell becomes "True". Error
        /// cells throw InvalidOperationException, and any other cell kind throws ArgumentException.
        /// </summary>
        private static string? CellToString(Cell value)
        {
            if (value == null || value.IsNothing)
                return null;
            if (value is Cell.Text textCell)
                return textCell.Item;
            if (value is Cell.Number numberCell)
                return numberCell.Item.ToString();
            if (value is Cell.Boolean booleanCell)
                return booleanCell.Item.ToString();
            if (value.IsError)
                throw new InvalidOperationException("Cannot set state value to an error");
            throw new ArgumentException("Unsupported cell type", nameof(value));
        }

        /// <summary>
        /// Reads a state value and returns one row with the value text and its meaning, each under
        /// a header built from the item's display name. Blank strings become Nothing, and a null
        /// result or any reported error throws.
        /// </summary>
        public async Task<RetrievalResult> GetStateValue(
            FSharpOption<string>? spaceName, MaterializedAssetDesignator assetPath, CancellationToken token)
        {
            var (entity, space) = await GetEntityAndSpace(spaceName.AsNullableString(), assetPath,
                CatalogRetrievalOptions.None, true, false, token);
            if (entity.ResultDetail is not CatalogStateResult)
                throw new Exception($"Item '{assetPath}' is not a state");

            var stateValue = await _stateService.GetStateValue(space, entity.Id, token);
            if (stateValue is null)
                throw new Exception($"Failed getting value of '{assetPath}'");
            if (stateValue.Errors?.Any() == true)
                throw new Exception("Error reading state value: " + string.Join(",", stateValue.Errors));

            return RetrievalResult.SingleRowDataset(new[]
            {
                (entity.DisplayName, string.IsNullOrWhiteSpace(stateValue.ValueText)
                    ? Cell.Nothing
                    : Cell.New(stateValue.ValueText)),
                ("Meaning of " + entity.DisplayName, string.IsNullOrWhiteSpace(stateValue.MeaningDisplayName)
                    ? Cell.Nothing
                    : Cell.New(stateValue.MeaningDisplayName))
            }, Array.Empty<string>());
        }
        
        
        #endregion

        #endregion

        #region BCRUD

        /// <summary>
        /// Retrieves a dataset-producing item, computing it when needed, and either returns its
        /// fields or writes the serialized dataset to outputFilePath. Only the six listed entity
        /// types are accepted. The kind of result decides the source: a DatasetResult is read from
        /// the result manager, a Scalar is a path in the space's public folder, and a Transparent
        /// result returns only warnings.
        /// </summary>
        public async Task<RetrievalResult> RetrieveDatasetItem(
            FSharpOption<string>? spaceName, 
            string itemPath, 
            FSharpOption<string>? outputFilePath, 
            KeyValuePair<string, string>[] parameters, 
            FSharpOption<Dataset>? inputDataset,
            FSharpOption<InitiatorContextDescriptor>? initiatorContextDescriptor,
            FSharpFunc<string, Unit> statusBoradcast, 
            CancellationToken token)
        {
             string? conformedOutputPath = null;
            // The space name must be Some; None throws before any lookup or computation starts.
            var space = spaceName.ValueOrThrowException("Server-side execution requires a well-formed space name");
            var retrievalResult = await ObtainResultFromEntity(space, itemPath,
                new[]
                {
                    CatalogEntityType.ComputedDataset, CatalogEntityType.Transformer,
                    CatalogEntityType.StaticDataset, CatalogEntityType.DatabaseQuery,
                    CatalogEntityType.Workflow,
                    CatalogEntityType.Exporter
                }, parameters, inputDataset, statusBoradcast, token);

            // The output path gets a .dset extension unless it already ends with one, in any
            // letter case. For example, sales becomes sales.dset, while report.DSET stays as it
            // is.
            if (outputFilePath.IsSome())
            {
                conformedOutputPath = outputFilePath.Value;
                if (conformedOutputPath != null && 
                    !conformedOutputPath.EndsWith(".dset", StringComparison.OrdinalIgnoreCase))
                    conformedOutputPath += ".dset";
            }
                
            switch (retrievalResult)
            {
                case Result.DatasetResult result:
                    // The container is disposed when this block exits, after its stream has been
                    // copied or read.
                    using (var container = await _resultManagerService.GetResult(
                                     _initiatorContextFactory.ForSystemModule<InprocCatalogServiceShim>(),
                                     result.ResultId, space, token))
                    {
                        // A result id that the result manager cannot find throws instead of
                        // returning an empty dataset.
                        if (container.IsNotFound)
                            throw new Exception(
                                "Computation result was not found in result manager. It may have expired or may be deleted.");

                        // A file target receives the stream's bytes unchanged, without
                        // deserializing them.
                        if (outputFilePath.IsSome())
                            return await HandleStreamToFile(container.ResultStream, retrievalResult, conformedOutputPath, token);
                        
                        // The result stream goes through MakeSeekableAsync with its estimated
                        // size, and the deserializer reads the returned stream rather than the raw
                        // one. That wrapper is disposed once the fields are built.
                        var seekable = await SeekableStreamStorage.MakeSeekableAsync(
                            container.ResultStream, container.EstimatedSize, token).ConfigureAwait(false);
                        await using (seekable)
                        {
                            var datasetReader = HIBCDeserializer.CreateForNotEncodedDataset().ReadFromStream(seekable.Stream, token);
                            var fields = datasetReader.ToDataFields();
                            return RetrievalResult.NewDataset(fields, retrievalResult.Warnings);
                        }
                    }

                // A Scalar value is treated as a path relative to the space's public folder and
                // mapped through the agent's file system.
                case Result.Scalar scalarResult:
                {
                    var agent = _computingAgentResolvingService.ResolveAgent(retrievalResult.Space);
                    var filePath = await agent.FileSystem.MapPathAsync(
                        retrievalResult.Space.SpaceSettings.PublicFolder, scalarResult.Value, default);
                    var targetDi = await agent.FileSystem.GetFileInfoAsync(filePath, default);
                    // A missing file throws before any output file or temp file is created.
                    if (!targetDi.Exists)
                        throw new Exception("Dataset file not found");
                    
                    using (var source = targetDi.OpenRead())
                    {
                        if (outputFilePath.IsSome())
                            return await HandleStreamToFile(source, retrievalResult, conformedOutputPath, token);
                        var datasetReader = HIBCDeserializer.CreateForNotEncodedDataset().ReadFromStream(source, token);
                        return RetrievalResult.NewDataset(datasetReader.ToDataFields(), retrievalResult.Warnings);
                    }
                }
                
                // Transparent results carry no data; only the computation's warnings are returned.
                case Result.Transparent:
                    return RetrievalResult.NewTransparent(retrievalResult.Warnings);
                
                default:
                    throw new Exception("Unexpected result type while retrieving dataset");
            }
        }

        /// <summary>
        /// Finds an asset by id, by path or by both, according to the query's strategy, and reports
        /// Found with details or NotFound with the query's id and path. Lookups pass failIfNotFound
        /// false, so a missing entity is null rather than an exception, though a missing space or
        /// disabled catalog still throws. PreferPathThenId tries the path and then the id, IdOnly
        /// and PathOnly try one each, and any other strategy tries the id and then the path.
        /// </summary>
        public async Task<ResolveAssetResult> ResolveAsset(FSharpOption<string>? spaceName, AssetResolveQuery query,
            CancellationToken token)
        {
            var resolvedSpaceName = spaceName.ValueOrThrowException(
                "Server-side execution requires a well-formed space name");

            ResolvedAssetInfo? resolved;

            if (query.Strategy.IsPreferPathThenId)
            {
                resolved = await TryResolveByPath();
                // ??= runs the id lookup only when the path lookup found nothing.
                resolved ??= await TryResolveById();
            }
            else if (query.Strategy.IsIdOnly)
            {
                resolved = await TryResolveById();
            }
            else if (query.Strategy.IsPathOnly)
            {
                resolved = await TryResolveByPath();
            }
            else
            {
                resolved = await TryResolveById();
                resolved ??= await TryResolveByPath();
            }

            // A null AssetPath is reported as an empty string in NotFound.
            return resolved is null
                ? ResolveAssetResult.NewNotFound(
                    query.AssetId,
                    query.AssetPath ?? string.Empty)
                : ResolveAssetResult.NewFound(resolved);

            async Task<ResolvedAssetInfo?> TryResolveById()
            {
                // A query without an id skips the lookup entirely.
                if (query.AssetId is null)
                    return null;

                var (entity, _) = await GetEntityAndSpace(
                    resolvedSpaceName,
                    MaterializedAssetDesignator.NewId(query.AssetId.Value),
                    CatalogRetrievalOptions.None,
                    false,
                    false,
                    token);

                return entity is null ? null : BuildResolvedAssetInfo(entity, AssetResolvedBy.Id);
            }

            async Task<ResolvedAssetInfo?> TryResolveByPath()
            {
                // A blank or whitespace-only path skips the lookup rather than resolving to
                // anything.
                if (string.IsNullOrWhiteSpace(query.AssetPath))
                    return null;

                var (entity, _) = await GetEntityAndSpace(
                    resolvedSpaceName,
                    MaterializedAssetDesignator.NewPath(query.AssetPath),
                    CatalogRetrievalOptions.None,
                    false,
                    false,
                    token);

                return entity is null ? null : BuildResolvedAssetInfo(entity, AssetResolvedBy.Path);
            }
        }            

        /// <summary>
        /// Retrieves a link item, computing it when needed, and returns one row with its URL and
        /// whether it is Computed or Static. Only computed and static link types pass the type
        /// check, and no input dataset is supplied.
        /// </summary>
        public async Task<RetrievalResult> RetrieveUrlItem(
            FSharpOption<string>? spaceName, 
            string itemPath,
            KeyValuePair<string, string>[] parameters,
            FSharpFunc<string, Unit> statusBoradcast, 
            CancellationToken token)
        {
            var space = spaceName.ValueOrThrowException("Server-side execution requires a well-formed space name");

            var retrievalResult = await ObtainResultFromEntity(space, itemPath,
                new[] { CatalogEntityType.ComputedLink, CatalogEntityType.StaticLink },
                parameters,
                FSharpOption<Dataset>.None,
                statusBoradcast, token);

            // A link is expected to end as a Scalar; a dataset or transparent result throws.
            if (retrievalResult is not Result.Scalar scalarResult)
                throw new Exception(
                    "Unexpected result type while retrieving single-row dataset");
            
            return RetrievalResult.SingleRowDataset(
                new[]
                {
                    ("URL", Cell.New(scalarResult.Value)), 
                    ("Item type", Cell.New(CatalogItemHelper.CanBeComputed(retrievalResult.Entity) 
                        ? "Computed" 
                        : "Static")) 
                },
                retrievalResult.Warnings);
        }

        /// <summary>
        /// Retrieves a file item. With outputFilePath, the file is copied from the agent's file
        /// system to that path with no extension added, unlike RetrieveDatasetItem. Without it, one
        /// row describes the relative path, a fixed connector type, an empty connector name and
        /// whether the item is computed.
        /// </summary>
        public async Task<RetrievalResult> RetrieveFileItem(
            FSharpOption<string>? spaceName, 
            string itemPath,
            FSharpOption<string>? outputFilePath, 
            KeyValuePair<string, string>[] parameters,
            FSharpFunc<string, Unit> statusBoradcast, 
            CancellationToken token)
        {
            var space = spaceName.ValueOrThrowException("Server-side execution requires a well-formed space name");

            var retrievalResult = await ObtainResultFromEntity(space, itemPath,
                new[] { CatalogEntityType.ComputedFile, CatalogEntityType.StaticFile },
                parameters,
                FSharpOption<Dataset>.None,
                statusBoradcast, token);
            
            if (retrievalResult is not Result.Scalar scalarResult)
                throw new Exception(
                    "Unexpected result type while retrieving single-row dataset");

            if (outputFilePath.IsSome())
            {
                var agent = _computingAgentResolvingService.ResolveAgent(retrievalResult.Space);
                var filePath = await agent.FileSystem.MapPathAsync(
                    retrievalResult.Space.SpaceSettings.PublicFolder, scalarResult.Value, default);
                var targetDi = await agent.FileSystem.GetFileInfoAsync(filePath, default);
                if (!targetDi.Exists)
                    throw new Exception("Dataset file not found");
                    
                // The source stream stays open until HandleStreamToFile has finished copying and
                // replacing.
                using (var source = targetDi.OpenRead())
                    return await HandleStreamToFile(source, retrievalResult, outputFilePath.Value, token);
            }
            else
            {
                return RetrievalResult.SingleRowDataset(
                    new[]
                    {
                        ("Relative path", Cell.New(scalarResult.Value)),
                        ("Connector type", Cell.New("Server link")),
                        ("Connector name", Cell.Nothing),
                        ("Item type", Cell.New(CatalogItemHelper.CanBeComputed(retrievalResult.Entity)
                            ? "Computed"
                            : "Static"))
                    },
                    retrievalResult.Warnings);
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Writes a stream to outputFilePath through a temp file in the same folder, then replaces
        /// the target with Overwrite. Any exception deletes the temp file and is rethrown, so a
        /// failed copy leaves no partial file under the target name. The result carries only the
        /// retrieval's warnings.
        /// </summary>
        private async Task<RetrievalResult> HandleStreamToFile(Stream source, Result result, string outputFilePath, CancellationToken token)
        {
            // Checked before any folder or temp file is touched.
            token.ThrowIfCancellationRequested();

            var folderPath = Path.GetDirectoryName(outputFilePath);
            FileSystemUtil.CheckFolder(folderPath, true);
            // The temp file is placed beside the target, so the final replace happens within one
            // folder.
            var tempFilePath = FileSystemUtil.GetRandomTempFileNameInFolder(folderPath);
            try
            {
                // Copies with an 8 KB buffer; FileMode.Create truncates the temp file if it
                // already exists.
                using (var streamToWriteTo = System.IO.File.Open(tempFilePath, FileMode.Create))
                    await source.CopyToAsync(streamToWriteTo, 8 * 1024, token);
                FileSystemUtil.ReplaceTargetFileWithTempFile(outputFilePath,
                    tempFilePath, FileExistsOptionWithRename.Overwrite, cancellationToken: token);
                return RetrievalResult.NewTransparent(result.Warnings);
            }
            catch (Exception)
            {
                FileSystemUtil.DeleteTempFileIfExists(tempFilePath, true);
                throw;
            }
        }

        /// <summary>
        /// Resolves an item by path, checks its type against expectedTypes and produces a Result.
        /// Static items are answered from their stored path or URL without running anything.
        /// Computable items start a computation with the given parameters and optional input
        /// dataset, then poll once per second, forwarding new status texts, until a final state.
        /// Success yields DatasetResult, Scalar or Transparent according to the payload, while
        /// cancellation, failure, time-out and any other final state throw.
        /// </summary>
        private async Task<Result> ObtainResultFromEntity(
            string spaceName, 
            string itemPath, 
            CatalogEntityType[] expectedTypes,
            KeyValuePair<string, string>[]? parameters,
            FSharpOption<Dataset>? inputDataset, 
            FSharpFunc<string, Unit> statusBroadcast, 
            CancellationToken token)
        {
            var (entity, space) = await GetEntityAndSpace(spaceName, 
                MaterializedAssetDesignator.NewPath(itemPath),
                CatalogRetrievalOptions.None, true, false, token);

            if (!expectedTypes.Contains(entity.Type))
            {
                // The descriptions of all expected types are joined with " or " for the error
                // message.
                var requestedTypeAsString = string.Join(" or ", expectedTypes.Select(t => t.GetEnumDescription()));
                throw new Exception(
                    $"Can't retrieve item of type {entity.Type.GetEnumDescription()}, " +
                    $"expected {requestedTypeAsString}");
            }

            // Static items skip parameters, input datasets and computation entirely.
            if (CatalogItemHelper.CanBeComputed(entity) == false)
                return HandleStaticEntity(space, entity);

            // Each parameter becomes a JobParameter with an empty third argument; null parameters
            // give an empty list.
            var jobParameters =
                parameters?.Select(p => new JobParameter(p.Key, p.Value, "")).ToList() 
                    ?? new List<JobParameter>();

            var inputDatasetReference = FSharpOption<string>.None;
            // An input dataset is stored and referenced only when the entity accepts one and a
            // dataset was given; otherwise it is dropped and the reference stays None.
            if (CatalogItemHelper.AcceptsInputDataset(entity) && inputDataset.IsSome())
            {
                var ticket = await _webConsoleDatasetExchangeStore.PutDatasetAsync(
                    inputDataset.Value,
                    space.NameNormalized,
                    DatasetExchangeDefaults.TicketTtl,
                    token).ConfigureAwait(false);
                inputDatasetReference = ticket.SomeIfNotNull();
            }

            // The token is not passed to the start call; it takes effect in the polling delay
            // below.
            var computation = await _computationsManagementService.StartDataCatalogItemAsync(
                _initiatorContextFactory.ForSystemModule<InprocCatalogServiceShim>(),
                space,
                new CatalogStartOptions.StartItem(
                    entity,
                    jobParameters,
                    FSharpOption<CatalogQuery>.None,
                    FSharpOption<string>.None,
                    inputDatasetReference,
                    CausalityId.None,
                    UploadContextId.NotSet));

            // Counts the statuses already forwarded; comparing it with TotalStatusesCount shows
            // how many are new.
            var broadcastCount = 0;
            do
            {
                // Each pass replaces computation with the latest snapshot. If the computation is
                // no longer in the collection, the wait ends with OperationCanceledException.
                if (!_computationsCollection.TryGet(computation.ComputationId, out computation))
                    throw new OperationCanceledException();

                    
                if (broadcastCount < computation.TotalStatusesCount)
                {
                    var statuses = computation.GetRecentStatuses();
                    // The skip keeps the last (total minus forwarded) entries of the recent list.
                    // Example: 10 recent statuses, total 25, 22 forwarded: 3 are new, so 7 are
                    // skipped and 3 sent. With 15 new and only 10 in the list, the skip is 0 and
                    // all 10 are sent. Blank texts are dropped but still counted as forwarded.
                    foreach (var statusText in statuses
                                 .Skip(Math.Max(0, statuses.Length - (computation.TotalStatusesCount - broadcastCount)))
                                 .Where(s => string.IsNullOrWhiteSpace(s.StatusText) == false))
                        statusBroadcast?.Invoke(statusText.StatusText);
                    // Set after forwarding, so the next pass sends only statuses counted after
                    // this point.
                    broadcastCount = computation.TotalStatusesCount;
                }

                // The delay uses the token, so a cancelled caller throws here. The loop condition
                // then checks the snapshot read before the delay, so a final state still costs one
                // more second.
                await Task.Delay(1_000, token);
            } while (!IsFinalState(computation.ComputationState));

            switch (computation.ComputationState)
            {
                case ComputationState.Canceled:
                    throw new OperationCanceledException();
                // Only the first error's message is reported, with a fixed fallback text when
                // there is none.
                case ComputationState.Failure failure:
                    throw new Exception(failure.Errors.FirstOrDefault()?.Message ?? "Computation failed");
                
                #pragma warning disable CS8509
                // Warnings are cast to RuntimeEvent and their messages collected; a null warning
                // gives a null entry in the array.
                case ComputationState.Success { Payload: ComputationResultSuccessPayload.DatasetRef result }:
                    return new Result.DatasetResult(space, entity, result.resultId,
                        computation.GetRecentWarnings()
                            .Select(w => ((RuntimeEvent)w.Warning)?.Message)
                            .ToArray());
                
                case ComputationState.Success { Payload: ComputationResultSuccessPayload.Scalar result }:
                    return new Result.Scalar(space, entity, result.value,
                        computation.GetRecentWarnings()
                            .Select(w => ((RuntimeEvent)w.Warning)?.Message)
                            .ToArray());
                
                // A success with no payload carries only warnings.
                case ComputationState.Success { Payload.IsNothing: true }:
                    return new Result.Transparent(space, entity,
                        computation.GetRecentWarnings()
                            .Select(w => ((RuntimeEvent)w.Warning)?.Message)
                            .ToArray());
                #pragma warning restore CS8509
                
                case ComputationState.TimedOut:
                    throw new Exception("Computation timed out");

                // TaskFinished ends the polling loop but is not matched above, so it arrives here
                // and throws, as does any other unmatched state.
                default:
                    throw new Exception("Computation ended up in unexpected state " + 
                                        computation.ComputationState?.GetType().Name);
            }
        }

        /// <summary>
        /// Resolves the space and, unless the designator names the catalog root, the entity. The
        /// space must exist and have the data catalog enabled. Id designators are looked up
        /// directly. Path designators get Path.DirectorySeparatorChar appended when
        /// isDirectoryTarget is set and the path is not blank, so on Windows Reports becomes
        /// Reports followed by a backslash. A root designator always returns a null entity, even
        /// with failIfNotFound set.
        /// </summary>
        private async Task<(CatalogEntity entity, IServerSpace space)> GetEntityAndSpace(
            string spaceName, 
            MaterializedAssetDesignator designator,
            CatalogRetrievalOptions options, 
            bool failIfNotFound, 
            bool isDirectoryTarget, 
            CancellationToken token)
        {
            var space = _spacesManager.GetSpace(spaceName);
            if (space is null)
                throw new Exception($"Space '{spaceName}' not found.");
            if (!space.SpaceFeatures.DataCatalog.IsEnabled)
                throw new Exception($"Catalog is not enabled in the space '{spaceName}'");
            
            if (designator.IsCatalogRootDirectory)
                return (null, space);   // root directory

            CatalogEntity? entity = null;
            switch (designator)
            {
                // isDirectoryTarget has no effect on id lookups.
                case MaterializedAssetDesignator.Id idDesignator:
                    entity = await _catalogService.GetItem(space, idDesignator.itemId, options, token);
                    break;
                
                case MaterializedAssetDesignator.Path pathIdentifier:
                    var relativePath = pathIdentifier.itemPath;
                    // catalog service requires full path with a trailing '\'
                    if (isDirectoryTarget && !string.IsNullOrWhiteSpace(relativePath))
                        relativePath =
                            relativePath.EndsWith(Path.DirectorySeparatorChar)
                                ? relativePath
                                : relativePath + Path.DirectorySeparatorChar;
                    entity = await _catalogService.GetItem(space, relativePath, options, token);
                    break;
                
                default:
                    // Any designator kind other than Id or Path that is not the root is rejected.
                    throw new ArgumentOutOfRangeException(nameof(designator));
            }
            
            // A missing entity throws when failIfNotFound is set; otherwise the space is still
            // returned with a null entity.
            if (entity is null)
            {
                if (failIfNotFound)
                    throw new Exception($"Catalog entity '{designator}' not found");
                return (null, space);
            }
            return (entity, space);
        }

        /// <summary>
        /// Turns a static item into a Scalar holding its server file path or URL, with no warnings.
        /// Any other ResultDetail, null included, throws.
        /// </summary>
        private Result HandleStaticEntity(IServerSpace serverSpace, CatalogEntity entity)
        {
            return entity.ResultDetail switch
            {
                CatalogStaticDatasetResult static1 => new Result.Scalar(serverSpace, entity, static1.ServerFilePath, Array.Empty<string>()),
                CatalogStaticServerFileResult static2 => new Result.Scalar(serverSpace, entity, static2.ServerFilePath, Array.Empty<string>()),
                CatalogStaticUriResult value => new Result.Scalar(serverSpace, entity, value.URL, Array.Empty<string>()),
                _ => throw new Exception($"Entity {entity.DisplayName} had unexpected result type " +
                                         entity.ResultDetail?.GetType().Name),
            };
        }

        /// <summary>
        /// Copies the identifying and descriptive fields into ResolvedAssetInfo, replacing null
        /// strings with empty ones, and records how the asset was found, whether it can be computed
        /// and whether it accepts an input dataset.
        /// </summary>
        private static ResolvedAssetInfo BuildResolvedAssetInfo(CatalogEntity entity, AssetResolvedBy resolvedBy)
        {
            return new ResolvedAssetInfo(
                entity.Id,
                entity.FullPath ?? string.Empty,
                entity.DisplayName ?? string.Empty,
                entity.LongDescription ?? string.Empty,
                entity.Icon ?? string.Empty,
                resolvedBy,
                CatalogItemHelper.CanBeComputed(entity),
                CatalogItemHelper.AcceptsInputDataset(entity));
        }

         /// <summary>
         /// Collects every entity under a directory, or under the root for a null id, page by page.
         /// Each call asks for one more than the page size, so an extra row signals another page.
         /// With 1500 entities, the first call returns 1025, keeps 1024 and moves to offset 1024;
         /// the second returns 476 and stops. Exactly 1024 entities take one call, and so does an
         /// empty directory.
         /// </summary>
         private async Task<List<CatalogEntity>> ListAllEntities(
            IServerSpace space,
            Guid? directoryId,
            CancellationToken token)
        {
            var result = new List<CatalogEntity>();
            var offset = 0;
            const int limit = 1024;
            while (true)
            {
                // Item1 of the returned tuple is the page of entities; the rest of the tuple is
                // not used here.
                var items = (await _catalogService.List(space, directoryId, limit + 1, offset, token)).Item1;
                result.AddRange(items.Take(limit ));
                // The offset advances by the page size, which equals the number kept whenever
                // another page follows.
                offset += limit;
                if (items.Count <= limit )
                    break;
            }

            return result;
        }
        
        /// <summary>
        /// A state ends polling when it is not running and is Canceled, Failure, Success,
        /// TaskFinished or TimedOut.
        /// </summary>
        private static bool IsFinalState(ComputationState state) =>
            state.IsRunning == false &&
            state is ComputationState.Canceled or
                ComputationState.Failure or
                ComputationState.Success or
                ComputationState.TaskFinished or
                ComputationState.TimedOut;

        /// <summary>
        /// Internal outcome of ObtainResultFromEntity: the space, the resolved entity and the
        /// warnings, with one subclass per kind of payload. The nested subclasses can assign the
        /// private setters because nested types share the outer type's access.
        /// </summary>
        private class Result
        {
            public class DatasetResult : Result
            {
                /// <summary>
                /// Result manager id of the computed dataset, read back by RetrieveDatasetItem.
                /// </summary>
                public string ResultId { get; }
                
                public DatasetResult(IServerSpace serverSpace, CatalogEntity entity, string resultId, string[] warnings)
                {
                    Space = serverSpace;
                    Entity = entity;
                    ResultId = resultId;
                    Warnings = warnings;
                }
            }

            public class Scalar : Result
            {
                /// <summary>
                /// Either a path relative to the public folder or a URL, depending on the entity's
                /// result kind.
                /// </summary>
                public string Value { get; }
                public Scalar(IServerSpace serverSpace, CatalogEntity entity, string value, string[] warnings)
                {
                    Space = serverSpace;
                    Entity = entity;
                    Value = value;
                    Warnings = warnings;
                }
            }

            public class Transparent : Result
            {
                public Transparent(IServerSpace serverSpace, CatalogEntity entity, string[] warnings)
                {
                    Space = serverSpace;
                    Entity = entity;
                    Warnings = warnings;
                }
            }

            public IServerSpace Space { get; private set; }
            public CatalogEntity Entity { get; private set; }
            /// <summary>
            /// Defaults to an empty array, but each subclass constructor overwrites it with the
            /// array it is given, which may contain null messages.
            /// </summary>
            public string[] Warnings { get; private set; } = Array.Empty<string>();
        }
        #endregion
    }
}
