/*
 * Keeps a catalog of directories and typed assets in SQLite, one row per item keyed by Id, with a
 * materialized FullPath in which every directory segment ends with a backslash. The public
 * operations without a transaction argument open one through WrapInTransaction and hand it to
 * private core methods, so every read and write in one request shares it. Most writes pass through
 * SetItemCore, which derives FullPath and ParentId from the parent, resolves name collisions,
 * validates, rewrites descendant paths when a directory's path changes, then replaces the item row
 * and rebuilds its metadata and command rows. MoveItem instead updates the path and parent columns
 * directly. The space settings held by the repository bound where an item's ProjectPath may point.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataDrivers.RestApi.Exceptions;
using Morph.Server.BusinessLogic.Boards.Repository;
using Morph.Server.BusinessLogic.Querybooks.Repository;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.BusinessLogic.Catalog
{
    /// <summary>
    /// Uses the SqliteRepositoryBase hooks for database file creation, schema creation and
    /// migration, the connection string, and the translation of SQLite exceptions into readable
    /// errors.
    /// </summary>
    public class CatalogRepository : SqliteRepositoryBase
    {
        /// <summary>
        /// Kept as given, possibly relative, and resolved to an absolute DatabasePath only in
        /// OnCreateDatabaseFile.
        /// </summary>
        private readonly string _originalDatabaseFilename;
        /// <summary>
        /// Its PublicFolder is the root that ValidateEntity requires every non-blank ProjectPath to
        /// resolve under. UpdateSpaceSettings replaces it after construction.
        /// </summary>
        private ServerSpaceSetting _spaceSettings;

        /// <summary>
        /// Sorts directories first (key 0) and all other types after them (key 1), each group by
        /// DisplayName, so directory "Zeta" comes before item "Alpha".
        /// </summary>
        private const string CatalogOrderingClause = "case Type when 'Directory' then 0 else 1 end asc, DisplayName asc";

        /// <summary>
        /// Ends every directory segment in FullPath, so a child's path is its parent's FullPath
        /// plus its own name. ValidateEntity rejects display names that contain it.
        /// </summary>
        public const char PathSeparatorChar = '\\';
        
        /// <summary>
        /// Runs DeleteItemCore in its own transaction. isDirectory must match the stored type, so
        /// directories and items are deleted through separate calls.
        /// </summary>
        public CatalogEntity Delete(Guid id, bool failIfMissing, bool isDirectory)
        {
            return WrapInTransaction(transaction =>
            {
                return DeleteItemCore(id, failIfMissing, isDirectory, transaction);
            });
        }

        /// <summary>
        /// Checks run in a fixed order: a missing row, then children, then a type mismatch, and
        /// only then the DELETE. A missing row gives null, or NotFoundApiException when
        /// failIfMissing is set. The result is the entity read before deletion, or null when the
        /// DELETE changed no rows. MoveItem calls this inside its own transaction to clear an
        /// overwritten destination.
        /// </summary>
        private CatalogEntity DeleteItemCore(Guid id, bool failIfMissing, bool isDirectory, SQLiteTransaction transaction)
        {
            var existingEntity = Get(id, transaction, CatalogRetrievalOptions.None);
            if (existingEntity == null)
            {
                if (failIfMissing)
                {
                    throw new NotFoundApiException($"Item with ID {id} not found!");
                }
                
                return null;
            }
            
            // Counts only rows whose ParentId is this id. That is enough, because any deeper
            // descendant also implies a direct child.
            var descendantsCount = ExecuteScalarInTransaction<int>($@"SELECT COUNT(Id) FROM {CatalogMapping.MainTableName} WHERE ParentId = @Id", transaction,
                new SQLiteParameter("@Id", id.ToString()));
            
            if (descendantsCount > 0)
            {
                // A non-empty directory and a non-directory that still has children get different
                // messages. The second case also reports the child count.
                if (existingEntity.Type == CatalogEntityType.Directory)
                {
                    throw new ConstraintException($"Directory '{existingEntity.DisplayName ?? id.ToString()}' is not empty!");
                }

                throw new ConstraintException($"Cannot delete - item '{existingEntity.DisplayName ?? id.ToString()}' has {descendantsCount} immediate children!");
            }

            // The two type guards keep a caller from deleting a directory through an item path,
            // and an item through a directory path.
            if (isDirectory && existingEntity.Type != CatalogEntityType.Directory)
            {
                throw new ConstraintException($"Cannot delete - '{existingEntity.DisplayName ?? id.ToString()}' is not a directory!");
            }
            
            if (!isDirectory && existingEntity.Type == CatalogEntityType.Directory)
            {
                throw new ConstraintException($"Cannot delete - item '{existingEntity.DisplayName ?? id.ToString()}' is a directory!");
            }
            
            // changes() runs in the same command, so it reports the rows removed by this DELETE: 1
            // when the row was removed, 0 otherwise.
            var modifiedRowsCount = ExecuteScalarInTransaction<int>($@"DELETE FROM {CatalogMapping.MainTableName} WHERE Id = @Id; select changes();", transaction,
                new SQLiteParameter("@Id", id.ToString()));
            if (modifiedRowsCount > 0)
            {
                return existingEntity;
            }
            
            return null;
        }

        /// <summary>
        /// Returns the entity and, when options.IncludeRelated is set, the entities listed in its
        /// RelatedEntities, all read in one transaction. An unknown id gives (null, empty array).
        /// </summary>
        public (CatalogEntity entity, CatalogEntity[] relatedEntities) Get(Guid id, CatalogRetrievalOptions options)
        {
            return WrapInTransaction(transaction =>
            {
                var entity = Get(id, transaction, options);
        
                if (entity == null)
                {
                    // The tuple still carries an empty array rather than null, so callers can
                    // enumerate relatedEntities without a null check.
                    return (entity: null, relatedEntities: Array.Empty<CatalogEntity>());
                }
        
                // Skip related entities retrieval if not needed
                if (!options.IncludeRelated)
                {
                    return (entity, relatedEntities: Array.Empty<CatalogEntity>());
                }
        
                var relatedList = new List<CatalogEntity>();
                // Related entities keep the order of entity.RelatedEntities. An id with no stored
                // row is skipped without error, so the array can be shorter than the id list.
                foreach (var relatedId in entity.RelatedEntities)
                {
                    // Use minimal options for related entities to avoid recursion issues
                    var related = Get(relatedId, transaction, CatalogRetrievalOptions.None);
                    if (related != null)
                    {
                        relatedList.Add(related);
                    }
                }
        
                return (entity, relatedEntities: relatedList.ToArray());
            });
        }
        
        /// <summary>
        /// Looks an item up by exact FullPath. A directory must be asked for with its trailing
        /// separator, for example "Reports\" and not "Reports".
        /// </summary>
        public CatalogEntity Get(string fullPath, CatalogRetrievalOptions options)
        {
            return WrapInTransaction(transaction =>
            {
                return Get(fullPath, transaction, options);
            });
        }

        /// <summary>
        /// Wraps the transactional Search overload, which over-fetches rows and ranks them against
        /// the tokens.
        /// </summary>
        public (List<CatalogSearchResult> items, int totalCount) Search(ICollection<CatalogSearchToken> tokens, CatalogSearchScope scope, bool includeDirectories, int offset, int limit)
        {
            return WrapInTransaction(transaction =>
            {
                return Search(transaction, tokens, scope, includeDirectories, offset, limit);
            });
        }
        
        /// <summary>
        /// Pages the direct children of parentId, or the root items when it is null, together with
        /// their total count.
        /// </summary>
        public (List<CatalogEntity> results, int totalCount) List(Guid? parentId, int offset, int limit)
        {
            return WrapInTransaction(transaction =>
            {
                return List(transaction, parentId, offset, limit);
            });
        }

        /// <summary>
        /// Lists the direct children of parentId that have one of the given types. Directories are
        /// always included.
        /// </summary>
        public List<CatalogEntity> Browse(Guid? parentId, CatalogEntityType[] assetTypes)
        {
            return WrapInTransaction(transaction =>
            {
                return Browse(transaction, parentId, assetTypes);
            });
        }

        /// <summary>
        /// A null parentDirectoryId creates the directory at the root. A name taken in the same
        /// parent is handled by SetItemCore according to the collision behavior the options carry.
        /// </summary>
        public CatalogEntity CreateDirectory(string directoryName, Guid? parentDirectoryId, string userIdentity)
        {
            return WrapInTransaction(transaction =>
            {
                // Throws when the given parent id is unknown or is not a directory, before
                // anything is written.
                var parent = GetDirectory(parentDirectoryId, transaction);
            
                return SetItemCore(CatalogSetItemOptions.NewEntity(
                    CatalogEntityType.Directory, 
                    directoryName, 
                    parent,
                    userIdentity), transaction);
            });
        }

        /// <summary>
        /// SetItemCore rebuilds the directory's own path under the new parent. Its
        /// MaybeMoveChildren step then rewrites the path prefix of every descendant in the same
        /// transaction.
        /// </summary>
        public CatalogEntity MoveDirectory(Guid directoryId, Guid? newParentId, string userIdentity, CatalogSetItemOptions.OnCollision collisionResolution)
        {
            return WrapInTransaction(transaction =>
            {
                var directory = GetDirectory(directoryId, transaction);
                var parent = GetDirectory(newParentId, transaction);
            
                // A null parent means the root. Moving a directory into itself or into one of its
                // own descendants is rejected here.
                if (directory.Id == parent?.Id)
                {
                    // A null parent never matches here, because directory.Id is a real id. Moving
                    // to the root therefore passes this check.
                    throw new ConstraintException("Cannot move directory to itself!");
                }

                // The trailing separator makes this a true ancestor test. Moving "A\" into "A\B\"
                // is rejected, while "AB\" does not start with "A\" and is allowed.
                if (parent != null && parent.FullPath.StartsWith(directory.FullPath, StringComparison.Ordinal))
                {
                    throw new ConstraintException("Cannot move directory into its own subdirectory!");
                }
                
                // The directory keeps its Id, so SetItemCore replaces its row instead of adding a
                // new one. A name clash in the new parent follows collisionResolution.
                return SetItemCore(CatalogSetItemOptions.ExistingEntity(
                    directory, 
                    parent,
                    userIdentity,
                    collisionResolution), transaction);
            });
        }
        
        /// <summary>
        /// The parent is looked up again from the stored ParentId, because SetItemCore needs its
        /// FullPath to rebuild the directory's path. Guid.Empty means the directory sits at the
        /// root.
        /// </summary>
        public CatalogEntity RenameDirectory(Guid directoryId, string newName, CatalogSetItemOptions.OnCollision onCollision, string userIdentity)
        {
            return WrapInTransaction(transaction =>
            {
                var directory = GetDirectory(directoryId, transaction);
                var parent = directory.ParentId != Guid.Empty ? GetDirectory(directory.ParentId, transaction) : null;
                // The new name must be set before SetItemCore, which derives the new FullPath and
                // the descendants' new prefix from DisplayName.
                directory.DisplayName = newName;
                directory.LastEditedBy = userIdentity;
                
                return SetItemCore(CatalogSetItemOptions.ExistingEntity(
                    directory, 
                    parent,
                    userIdentity,
                    onCollision), transaction);
            });
        }
        
        public CatalogEntity Get(Guid id)
        {
            return WrapInTransaction(transaction =>
            {
                return Get(id, transaction, CatalogRetrievalOptions.ItemWithMetadata);
            });
        }

        /// <summary>
        /// Renames a non-directory in place under its current parent. With Skip, a clash returns
        /// the unchanged entity instead of null.
        /// </summary>
        public CatalogEntity RenameItem(Guid itemId, string newName, CatalogSetItemOptions.OnCollision onCollision, string initiatorUserIdentity)
        {
            return WrapInTransaction(transaction =>
            {
                // Loaded with metadata so that SetItemCore, which deletes and rewrites the item's
                // metadata rows, writes the existing metadata back.
                var entity = Get(itemId, transaction, CatalogRetrievalOptions.ItemWithMetadata);
                if (entity == null)
                {
                    throw new NotFoundApiException($"Item with ID {itemId} not found!");
                }
                
                if (entity.Type == CatalogEntityType.Directory)
                {
                    throw new ConstraintException($"Item {entity.DisplayName} is a directory!");
                }

                // The clone keeps the pre-rename state, because SetItemCore changes entity in
                // place. A skipped rename can then return it.
                var initialEntity = entity.Clone();
                entity.DisplayName = newName;
                
                // A default ParentId marks an item at the root, which has no parent to look up.
                var parentFolder = entity.ParentId != default ? GetDirectory(entity.ParentId, transaction) : null;
                
                var modifiedEntity = SetItemCore(CatalogSetItemOptions.ExistingEntity(
                    entity, 
                    parentFolder,
                    initiatorUserIdentity,
                    onCollision), transaction);
                
                // SetItemCore returns null only when a clash is met under Skip. This turns that
                // result into the unchanged original.
                if (onCollision == CatalogSetItemOptions.OnCollision.Skip && modifiedEntity == null)
                {
                    return initialEntity;
                }

                return modifiedEntity;
            });
        }

        /// <summary>
        /// The template is cloned and always gets a fresh Id, so any Id it carries is ignored and
        /// the caller's object is not modified. CreatedBy is the caller, which SetItemCore keeps
        /// because it only fills CreatedBy when it is null.
        /// </summary>
        public CatalogEntity CreateItem(CatalogEntity entityTemplate, Guid? parentDirectoryId, string userIdentity)
        {
            return WrapInTransaction(transaction =>
            {
                var parent = GetDirectory(parentDirectoryId, transaction);
                var entity = entityTemplate.Clone();
                entity.Id = Guid.NewGuid();
                entity.CreatedBy = userIdentity;
                
                return SetItemCore(CatalogSetItemOptions.NewEntity(entity, parent, userIdentity), transaction);
            });
        }

        /// <summary>
        /// Replaces the stored fields of an existing non-directory item with those of the template,
        /// keeping it in its current folder.
        /// </summary>
        public CatalogEntity UpdateExistingItem(CatalogEntity template,
            CatalogSetItemOptions.OnCollision onCollision,
            CatalogSetItemOptions.ValidationBehavior validation,
            string userIdentity)
        {
            // Works on a clone, so the caller's template is never changed by the path and audit
            // fields that SetItemCore writes.
            var entity = template.Clone();
            
            return WrapInTransaction(transaction =>
            {
                var existingEntity = Get(entity.Id, transaction, CatalogRetrievalOptions.None);
                if (existingEntity == null)
                {
                    throw new NotFoundApiException($"Item with ID {entity.Id} not found!");
                }
                
                if (existingEntity.Type == CatalogEntityType.Directory)
                {
                    throw new ConstraintException($"Item {entity.DisplayName} is a directory!");
                }
                
                // The type may change only when CatalogItemHelper.IsTypeMutationAllowed accepts
                // the pair of stored and requested types.
                if (!CatalogItemHelper.IsTypeMutationAllowed(existingEntity.Type, entity.Type))
                {
                    throw new ConstraintException("Item type cannot be changed!");
                }

                // ParentId always comes from the stored row, so an update cannot move an item even
                // when the template names another parent.
                entity.ParentId = existingEntity.ParentId;
                
                var parentFolder = entity.ParentId != default ? GetDirectory(entity.ParentId, transaction) : null;
            
                // SetItemCore receives yet another clone, so later changes it makes to the entity
                // it writes do not reach the entity local variable.
                var modifiedEntity = SetItemCore(CatalogSetItemOptions.ExistingEntity(
                    entity.Clone(), 
                    parentFolder,
                    userIdentity,
                    onCollision), transaction);
                return modifiedEntity;
            });
        }

        /// <summary>
        /// Moves a non-directory under another directory, or to the root when targetParentId is
        /// null. It does not go through SetItemCore: after validation and collision handling it
        /// updates the path columns directly, and the name and search lookup too when ChangeName
        /// renamed it.
        /// </summary>
        public CatalogEntity MoveItem(Guid itemId, Guid? targetParentId, CatalogSetItemOptions.OnCollision onCollision, string userIdentity)
        {
            return WrapInTransaction(transaction =>
            {
                // The target is resolved first, so an unknown or non-directory target fails before
                // the item is looked up.
                var parentFolder = GetDirectory(targetParentId, transaction);
                var entity = Get(itemId, transaction, CatalogRetrievalOptions.None);
                if (entity == null)
                {
                    throw new NotFoundApiException($"Item with ID {itemId} not found!");
                }
                
                if (entity.Type == CatalogEntityType.Directory)
                {
                    throw new ConstraintException($"Item {entity.DisplayName} is a directory!");
                }
                
                // Computes the destination path on a clone. For example, item "Sales" moved into
                // "Reports\" gets FullPath "Reports\Sales".
                var modifiedItem = BuildRelationProperties(entity.Clone(), parentFolder);
                modifiedItem.UpdatedUTC = DateTime.UtcNow;
                modifiedItem.LastEditedBy = userIdentity;
                ValidateEntity(modifiedItem, parentFolder);

                // A row already at the destination path is a collision, unless it is the item
                // itself.
                var existingEntityAtDestination = Get(modifiedItem.FullPath, transaction, CatalogRetrievalOptions.None);
                var renamed = false;
                if (existingEntityAtDestination != null)
                {
                    // The item's own row at the destination means the target is the folder it is
                    // already in.
                    if (existingEntityAtDestination.Id == entity.Id)
                    {
                        throw new ConstraintException($"Cannot move item '{modifiedItem.FullPath}' to itself!");
                    }
                    
                    switch(onCollision)
                    {
                        case CatalogSetItemOptions.OnCollision.Overwrite:
                        {
                            // Overwrite may replace only another item, never a directory.
                            if (existingEntityAtDestination.Type == CatalogEntityType.Directory)
                            {
                                throw new ConstraintException("Item with such name exists and is a directory!");
                            }

                            // Uses DeleteItemCore with failIfMissing false. The destination must
                            // therefore have no children and be a non-directory, otherwise that
                            // call throws. A null result means nothing was deleted.
                            if (DeleteItemCore(existingEntityAtDestination.Id, false, false, transaction) == null)
                            {
                                throw new ConstraintException("Could not overwrite destination item");
                            }
                            break;
                        }
                        case CatalogSetItemOptions.OnCollision.Skip:
                        {
                            // Returns the entity as loaded, so the caller sees its unchanged
                            // location.
                            return entity;
                        }
                        case CatalogSetItemOptions.OnCollision.Fail:
                        {
                            throw new ConstraintException($"Item with path {modifiedItem.FullPath} already exists!");
                        }
                        case CatalogSetItemOptions.OnCollision.ChangeName:
                        {
                            // Gives the moved item the first free numbered name in the target
                            // folder. The flag makes the name columns be written below.
                            modifiedItem = WithFreeName(modifiedItem, parentFolder, transaction);
                            renamed = true;
                            break;
                        }
                        default:
                            throw new ArgumentOutOfRangeException(nameof(onCollision), onCollision, null);
                    }
                }
                
                // With OR REPLACE, a UNIQUE conflict on this update makes SQLite delete the
                // conflicting row rather than fail the statement. The update writes FullPath and
                // ParentId.
                const string updateCommand = @$"UPDATE OR REPLACE {CatalogMapping.MainTableName} 
                    SET FullPath = @NewPath, ParentId = @ParentId
                    WHERE Id = @Id;
                    select changes();";

                // A root destination stores NULL in ParentId rather than an empty Guid string.
                // This matches the "ParentId is null" conditions used by List and Browse.
                var changedRowCount = ExecuteScalarInTransaction<int>(updateCommand, transaction, 
                    new SQLiteParameter("@ParentId", (modifiedItem.ParentId == default) ? null : modifiedItem.ParentId.ToString()),
                    new SQLiteParameter("@NewPath", modifiedItem.FullPath),
                    new SQLiteParameter("@Id", modifiedItem.Id.ToString()));
                // Exactly one row must change, because the item was loaded by this Id in the same
                // transaction.
                if (changedRowCount != 1)
                {
                    throw new ConstraintException("Could not update item");
                }

                // A move under a free name (ChangeName) also stores the item's new name.
                if (renamed)
                {
                    // The search lookup is rebuilt because it is derived from the entity, and the
                    // name has just changed.
                    modifiedItem.SearchLookup = CatalogSearchService.BuildSearchLookup(modifiedItem);
                    ExecuteScalarInTransaction<int>($"UPDATE {CatalogMapping.MainTableName} SET DisplayName = @DisplayName, SearchLookup = @SearchLookup WHERE Id = @Id; select changes();", transaction,
                        new SQLiteParameter("@DisplayName", modifiedItem.DisplayName),
                        new SQLiteParameter("@SearchLookup", modifiedItem.SearchLookup),
                        new SQLiteParameter("@Id", modifiedItem.Id.ToString()));
                }

                // Returns the clone with the new path, parent, audit fields and any new name.
                return modifiedItem;
            });
        }

        /// <summary>
        /// Keeps the analysis view a user saved on a catalog item in the item's own column; false when no item has the id.
        /// </summary>
        public bool SetItemAnalysisView(Guid itemId, string analysisViewXml)
        {
            // The result is true only when the UPDATE changed exactly one row. An unknown id
            // changes none and gives false.
            return WrapInTransaction(transaction => ExecuteScalarInTransaction<int>(
                $"UPDATE {CatalogMapping.MainTableName} SET {CatalogMapping.EntityColumnNames.AnalysisView_XML} = @AnalysisView WHERE Id = @Id; select changes();",
                transaction,
                new SQLiteParameter("@AnalysisView", analysisViewXml),
                new SQLiteParameter("@Id", itemId.ToString())) == 1);
        }

        /// <summary>
        /// Returns a new repository built on this one. It is created on every call and is not
        /// cached.
        /// </summary>
        public BoardsRepository GetBoardsRepository()
        {
            return new BoardsRepository(this);
        }
        
        /// <summary>
        /// Returns a new repository built on this one, created on every call.
        /// </summary>
        public IssuesRepository GetIssuesRepository()
        {
            return new IssuesRepository(this);
        }

        /// <summary>
        /// Returns a new repository built on this one, created on every call.
        /// </summary>
        public QuerybookRepository GetQuerybookRepository()
        {
            return new QuerybookRepository(this);
        }

        /// <summary>
        /// No extra work is done after initialization. Schema setup happens in OnCreateSchema.
        /// </summary>
        protected override void OnAfterInitialize(SQLiteTransaction tx)
        {
        }

        /// <summary>
        /// Nothing touches the file system here. The filename is resolved and the file created
        /// later, in OnCreateDatabaseFile.
        /// </summary>
        public CatalogRepository(string databaseFilename, ServerSpaceSetting spaceSettings)
        {
            _originalDatabaseFilename = databaseFilename;
            _spaceSettings = spaceSettings;
        }

        /// <summary>
        /// Returns this instance in both branches. Settings that are not Equals to the current ones
        /// replace them and apply to later ProjectPath validation.
        /// </summary>
        internal CatalogRepository UpdateSpaceSettings(ServerSpaceSetting serverSpaceSpaceSettings)
        {
            if (Equals(_spaceSettings, serverSpaceSpaceSettings))
            {
                return this;
            }

            _spaceSettings = serverSpaceSpaceSettings;

            return this;
        }

        /// <summary>
        /// The schema is created before migrations run, because the migrations work on the tables
        /// that CreateSchema sets up.
        /// </summary>
        protected override void OnCreateSchema(SQLiteTransaction tx)
        {
            CatalogMapping.CreateSchema(tx);
            CatalogMapping.ExecuteMigrations(tx, this);
        }

        /// <summary>
        /// Writes an item row under its options: path and parent, collision handling, validation,
        /// audit fields and search lookup, child path rewrite, row replace, then metadata and
        /// command rows. It returns the written entity, or null for a clash under Skip. The
        /// options' Entity is changed in place.
        /// </summary>
        private CatalogEntity SetItemCore(CatalogSetItemOptions options, SQLiteTransaction transaction)
        {
            // Sets FullPath and ParentId on options.Entity itself and returns that same object.
            var modifiedItem = BuildRelationProperties(options.Entity, options.ParentFolder);

            // A row at the target path with the same Id is the entity's own row, for example a
            // rename to the same name, and is not a collision.
            var existingEntityAtDestination = Get(modifiedItem.FullPath, transaction, CatalogRetrievalOptions.None);
            if (existingEntityAtDestination != null
                && existingEntityAtDestination.Id != options.Entity.Id
                && options.CollisionBehavior == CatalogSetItemOptions.OnCollision.ChangeName)
            {
                // ChangeName picks a free numbered name. Clearing the collision keeps the block
                // below from firing.
                modifiedItem = WithFreeName(modifiedItem, options.ParentFolder, transaction);
                existingEntityAtDestination = null;
            }
            // Overwrite does not enter this block, so the write below goes ahead despite the
            // existing row at that path.
            if (existingEntityAtDestination != null 
                && existingEntityAtDestination.Id != options.Entity.Id
                && options.CollisionBehavior != CatalogSetItemOptions.OnCollision.Overwrite)
            {
                switch (options.CollisionBehavior)
                {
                    case CatalogSetItemOptions.OnCollision.Skip:
                    {
                        // Skip writes nothing. RenameItem turns this null into the original
                        // entity.
                        return null;
                    }
                    default:
                    // Any behavior other than Skip, Overwrite and ChangeName is treated as Fail.
                    case CatalogSetItemOptions.OnCollision.Fail:
                    {
                        throw new ConstraintException((modifiedItem.Type == CatalogEntityType.Directory ? "Directory" : "Item") + $" " +
                                                      $"with such name '{modifiedItem.DisplayName}' already exists");
                    }
                }
            }
            
            // Runs after the final name and path are known, so a name produced by ChangeName is
            // validated too.
            ValidateEntity(modifiedItem, options.ParentFolder);
            
            // Creation time and creator are filled only when missing. Existing items that carry
            // them keep them, while UpdatedUTC and LastEditedBy are refreshed on every write.
            modifiedItem.CreatedUTC ??= DateTime.UtcNow;
            
            modifiedItem.UpdatedUTC = DateTime.UtcNow;
            modifiedItem.CreatedBy ??= options.UserIdentity;
            modifiedItem.LastEditedBy = options.UserIdentity;
            modifiedItem.SearchLookup = CatalogSearchService.BuildSearchLookup(modifiedItem);
            // Each pair holds a column name (Item1) and its parameter (Item2). They give both the
            // column list and the VALUES list below, so the two stay in the same order.
            var itemParameters = CatalogMapping.CreateParameters(modifiedItem).ToArray();
            
            if (modifiedItem.Type == CatalogEntityType.Directory)
            {
                // This must run before REPLACE. MaybeMoveChildren compares the stored row's old
                // path with the new one, and after REPLACE the stored path would already equal the
                // new path, leaving descendants under the old prefix.
                MaybeMoveChildren(transaction, modifiedItem.Id, modifiedItem.FullPath);
            }

            // REPLACE INTO writes the whole row, inserting a new item or replacing the one with
            // this Id.
            ExecuteScalarInTransaction<int>($@"REPLACE INTO {CatalogMapping.MainTableName} 
                        ({string.Join(", ", itemParameters.Select(s => s.Item1))}) 
                        VALUES 
                        ({string.Join(", ", itemParameters.Select(s => s.Item2.ParameterName))})",
                transaction, itemParameters.Select(s => s.Item2).ToArray());

            // For non-directories, metadata and commands are cleared and rebuilt from the entity's
            // lists on every save. A null list leaves the item with none, and directories keep
            // theirs untouched.
            if (modifiedItem.Type != CatalogEntityType.Directory)
            {
                ExecuteScalarInTransaction<int>($"DELETE FROM {CatalogMapping.MetaTableName} WHERE ContainerId = @ContainerId", transaction,
                    new SQLiteParameter("@ContainerId", modifiedItem.Id));
                
                CreateMetadataRecords(transaction, modifiedItem.Metadata, modifiedItem.Id);
                
                ExecuteScalarInTransaction<int>($"DELETE FROM {CatalogMapping.CommandsTableName} WHERE ContainerId = @ContainerId", transaction,
                    new SQLiteParameter("@ContainerId", modifiedItem.Id));
                
                CreateCommandRecords(transaction, modifiedItem.Commands, modifiedItem.Id);
                
                return modifiedItem;
            }

            return modifiedItem;
        }

        private void CreateCommandRecords(SQLiteTransaction transaction, List<CatalogItemCommandEntity> commands, Guid entityId)
        {
            // A null list writes nothing. The caller has already deleted the item's previous
            // commands, so the item ends up with no commands.
            if (commands == null) return;
            
            foreach (var commandEntityTemplate in commands)
            {
                // Each command is cloned before it is linked to the item, so the caller's command
                // objects are not changed.
                var command = commandEntityTemplate.Clone();
                
                command.ParentItemId = entityId;
                command.UpdatedUTC = DateTime.UtcNow;
                command.CreatedUTC ??= DateTime.UtcNow;
                command.SearchLookup = CatalogSearchService.BuildSearchLookup(command);
                var itemParameters = CatalogMapping.CreateParameters(command).ToArray();
                
                // A plain INSERT is used. If it breaks a UNIQUE constraint on CatalogCommands,
                // OnUnhandledException turns the error into a "Command with such ... already
                // exists" message.
                ExecuteScalarInTransaction<int>($@"INSERT INTO {CatalogMapping.CommandsTableName} 
                            ({string.Join(", ", itemParameters.Select(s => s.Item1))}) 
                            VALUES 
                            ({string.Join(", ", itemParameters.Select(s => s.Item2.ParameterName))})",
                    transaction, itemParameters.Select(s => s.Item2).ToArray());
            }
        }

        private void CreateMetadataRecords(SQLiteTransaction transaction, List<CatalogMetadataEntity> metadata,
            Guid containerId)
        {
            // A null list writes nothing. The item's earlier metadata rows were already deleted by
            // the caller.
            if (metadata == null) return;
            
            foreach (var metadataRecord in metadata)
            {
                // Works on a clone, setting its Container to the owning item and rebuilding its
                // search lookup before the write.
                var metadataEntity = metadataRecord.Clone();
                
                metadataEntity.Container = containerId;
                metadataEntity.SearchLookup = CatalogSearchService.BuildSearchLookup(metadataEntity);
                var itemParameters = CatalogMapping.CreateParameters(metadataEntity).ToArray();

                ExecuteScalarInTransaction<int>($@"REPLACE INTO {CatalogMapping.MetaTableName} 
                        ({string.Join(", ", itemParameters.Select(s => s.Item1))}) 
                        VALUES 
                        ({string.Join(", ", itemParameters.Select(s => s.Item2.ParameterName))})",
                    transaction, itemParameters.Select(s => s.Item2).ToArray());
            }
        }

        private void MaybeMoveChildren(SQLiteTransaction transaction, Guid containerId, string modifiedPath)
        {
            // There is nothing to move when no row is stored yet, as for a new directory, or when
            // the stored row is not a directory.
            var existingEntity = Get(containerId, transaction, CatalogRetrievalOptions.None);
            if (existingEntity == null || existingEntity.Type != CatalogEntityType.Directory)
            {
                return;
            }

            // An unchanged path means no descendant prefix has to change.
            if (string.Equals(existingEntity.FullPath, modifiedPath, StringComparison.Ordinal))
            {
                return;
            }

            // Move child items to a new corresponding path
            const string updateCommand = @$"UPDATE OR REPLACE {CatalogMapping.MainTableName} 
                    SET FullPath = @NewPath || SUBSTR(FullPath, @OldPathLen) 
                    WHERE FullPath LIKE @OldPathPrefix ESCAPE ':';
                    select changes();";
            
            var originalFullPath = existingEntity.FullPath;
            // ':' is the ESCAPE character and is doubled first, so the escapes added for '%' and
            // '_' are not themselves doubled. "50%_off\" becomes "50:%:_off\", which matches
            // literally.
            var escapedFullPath = originalFullPath.Replace(":", "::").Replace("%", ":%").Replace("_", ":_"); // Escape special characters;
            
            ExecuteScalarInTransaction<int>(updateCommand, transaction, 
                new SQLiteParameter("@OldPathPrefix", escapedFullPath + "%"),
                new SQLiteParameter("@OldPathLen", originalFullPath.Length + 1),
                new SQLiteParameter("@NewPath", modifiedPath));
        }

        /// <summary>
        /// Throws at the first rule that fails: general fields, the parent type, the ProjectPath
        /// bounds, every command, and then the rules for the entity's type.
        /// </summary>
        private void ValidateEntity(CatalogEntity entity, CatalogEntity parentFolder)
        {
            // Common validation to make sure basic stuff always works
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            if (String.IsNullOrWhiteSpace(entity.DisplayName))
            {
                throw new ArgumentException("Name cannot be null or empty!", nameof(entity));
            }
            
            // A separator in a name would add a level to FullPath, so it is rejected here.
            if (entity.DisplayName.Contains(PathSeparatorChar))
            {
                throw new ArgumentException($"Name cannot contain `{PathSeparatorChar}` symbol!", nameof(entity));
            }

            // New items get their Id in CreateItem before they reach this check, so a default Id
            // means a template that was never assigned one.
            if (entity.Id == default)
            {
                throw new ArgumentException("Id cannot be default (unset)!", nameof(entity));
            }
            
            // A null parent stands for the root and passes.
            if (parentFolder != null && parentFolder.Type != CatalogEntityType.Directory)
            {
                throw new ArgumentException($"Parent entity {parentFolder.DisplayName ?? parentFolder.Id.ToString()} should be a directory!");
            }

            // ProjectPath is resolved against PublicFolder and must start with that folder plus
            // one separator. With "/srv/pub", "p/a" resolves to "/srv/pub/p/a" and passes, "../x"
            // resolves to "/srv/x" and fails. An absolute ProjectPath replaces the folder in
            // Path.Combine and fails unless it lies inside.
            if (!string.IsNullOrWhiteSpace(entity.ProjectPath) && !Path.GetFullPath(Path.Combine(_spaceSettings.PublicFolder, entity.ProjectPath))
                    .StartsWith(_spaceSettings.PublicFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar))
            {
                throw new ArgumentException("ProjectPath must be in Space public folder!");
            }

            // A null command list counts as empty.
            foreach (var command in entity.Commands ?? new List<CatalogItemCommandEntity>())
            {
                if (String.IsNullOrWhiteSpace(command.Name))
                {
                    throw new ArgumentException("Command name cannot be null or empty!", nameof(command));
                }

                if (command.Id == default)
                {
                    throw new ArgumentException("Command Id cannot be empty!", nameof(command));
                }

                // Each command type needs its matching options class. Any other command type
                // throws.
                switch (command.ItemCommandType)
                {
                    case CatalogItemCommandType.Row:
                    {
                        if (!(command.Options is CatalogItemRowCommandOptions))
                        {
                            throw new ArgumentException("Row command options has inconsistent type!", nameof(command));
                        }

                        break;
                    }
                    case CatalogItemCommandType.Column:
                    {
                        if (!(command.Options is CatalogItemColumnCommandOptions columnOptions))
                        {
                            throw new ArgumentException("Column command options has inconsistent type!", nameof(command));
                        }

                        // A Column command also needs a non-empty ColumnValueSeparator.
                        if (string.IsNullOrEmpty(columnOptions.ColumnValueSeparator))
                        {
                            throw new ArgumentException("Column command should have non-empty column value separator!", nameof(command));
                        }

                        break;
                    }
                    case CatalogItemCommandType.General:
                    {
                        if (!(command.Options is CatalogItemGeneralCommandOptions))
                        {
                            throw new ArgumentException("Dataset command options has inconsistent type!", nameof(command));
                        }

                        break;
                    }
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            
            switch (entity.Type)
            {
                case CatalogEntityType.DatabaseQuery:
                {
                    // A query entity must carry its raw query in a CatalogDatabaseQueryResult
                    // detail. A missing or different detail gives null and fails the check.
                    var query = (entity.ResultDetail as CatalogDatabaseQueryResult)?.RawQuery;
                    if (string.IsNullOrEmpty(query))
                    {
                        throw new Exception($"DatabaseQuery should have non-empty Body field!");
                    }
                
                    var queryInstance = new Query();
                    // XElement.Parse throws on malformed XML, so a query body must be well-formed
                    // XML.
                    var queryXml = XElement.Parse(query);
                    // The current query version comes from ContractsUtil as a string and must
                    // parse as an int before the body can be checked against it.
                    if (!int.TryParse(ContractsUtil.GetQueryVersion(), out var queryVersion))
                    {
                        throw new SystemFailureException($"Could not retrieve current Query version");
                    }
                    // The body must have a query version that the converter accepts relative to
                    // the current one. The versions it reports are not used further.
                    if (!Morph.Converters.Query.QueryConverter.ParseEnsureQueryVersion(queryXml, queryVersion, out var finalQueryVersion, out _))
                    {
                        throw new Exception($"Unknown Query version");
                    }
                    // The parsed query is only read to check that it loads. The instance is
                    // discarded and the raw text is what gets stored.
                    queryInstance.Read(queryXml);
                    break;
                }
                case CatalogEntityType.ComputedLink:
                {
                    // The computed types (ComputedLink, ComputedFile, ComputedDataset,
                    // Transformer, Workflow, Exporter) all need a non-blank ProjectPath. Its
                    // location was already checked against PublicFolder above.
                    if (String.IsNullOrWhiteSpace(entity.ProjectPath))
                    {
                        throw new ArgumentException("ComputedLink requires valid ProjectPath", nameof(entity));
                    }

                    break;
                }
                case CatalogEntityType.ComputedFile:
                {
                    if (String.IsNullOrWhiteSpace(entity.ProjectPath))
                    {
                        throw new ArgumentException("Computed file entity requires valid ProjectPath", nameof(entity));
                    }

                    break;
                }
                case CatalogEntityType.ComputedDataset:
                {
                    if (String.IsNullOrWhiteSpace(entity.ProjectPath))
                    {
                        throw new ArgumentException("Computed dataset entity requires valid ProjectPath", nameof(entity));
                    }

                    break;
                }
                case CatalogEntityType.Transformer:
                {
                    if (String.IsNullOrWhiteSpace(entity.ProjectPath))
                    {
                        throw new ArgumentException("Transformer entity requires valid ProjectPath", nameof(entity));
                    }

                    break;
                }
                case CatalogEntityType.Workflow:
                {
                    if (String.IsNullOrWhiteSpace(entity.ProjectPath))
                    {
                        throw new ArgumentException("Workflow entity requires valid ProjectPath", nameof(entity));
                    }

                    break;
                }
                case CatalogEntityType.Exporter:
                {
                    if (String.IsNullOrWhiteSpace(entity.ProjectPath))
                    {
                        throw new ArgumentException("Exporter entity requires valid ProjectPath", nameof(entity));
                    }

                    break;
                }
                case CatalogEntityType.StaticDataset:
                {
                    // Static datasets and static files need a result detail of the matching class
                    // with a non-blank ServerFilePath. A detail of the wrong class counts as
                    // missing.
                    var resultDetailDs = entity.ResultDetail as CatalogStaticDatasetResult;
                    if (string.IsNullOrWhiteSpace(resultDetailDs?.ServerFilePath))
                    {
                        throw new ArgumentException("Dataset entity requires valid dataset file path", nameof(entity));
                    }

                    break;
                }
                case CatalogEntityType.StaticFile:
                {
                    var resultDetail = entity.ResultDetail as CatalogStaticServerFileResult;
                    if (string.IsNullOrWhiteSpace(resultDetail?.ServerFilePath))
                    {
                        throw new ArgumentException("Remote file entity requires valid file path", nameof(entity));
                    }

                    break;
                }
                case CatalogEntityType.StaticLink:
                {
                    var resultDetailDs = entity.ResultDetail as CatalogStaticUriResult;
                    // IsValidUri rejects null, relative URIs and text starting with "/".
                    if (!IsValidUri(resultDetailDs?.URL))
                    {
                        throw new ArgumentException("Dataset entity requires valid URI", nameof(entity));
                    }

                    break;
                }
                case CatalogEntityType.TableauAsset:
                {
                    var resultDetailTableau = entity.ResultDetail as CatalogTableauAssetResult;
                    // Tableau and Power BI assets only need a non-blank ConnectorName in their
                    // matching detail class.
                    if (String.IsNullOrWhiteSpace(resultDetailTableau?.ConnectorName))
                    {
                        throw new ArgumentException("Tableau asset entity requires a connector name", nameof(entity));
                    }
                
                    break;
                }
                case CatalogEntityType.PowerBiAsset:
                {
                    var resultDetailPowerBi = entity.ResultDetail as CatalogPowerBiAssetResult;
                    if (String.IsNullOrWhiteSpace(resultDetailPowerBi?.ConnectorName))
                    {
                        throw new ArgumentException("Power BI asset entity requires a connector name", nameof(entity));
                    }
                
                    break;
                }
                case CatalogEntityType.Metric:
                {
                    // A metric needs a ValuePath. Only Fixed thresholds are checked, and fewer
                    // than two need no ordering.
                    if (String.IsNullOrWhiteSpace((entity.ResultDetail as CatalogMetricResult)?.ValuePath))
                    {
                        throw new ArgumentException("Metric entity requires valid value path", nameof(entity));
                    }

                    var catalogMetricResult = entity.ResultDetail as CatalogMetricResult;
                    var thresholds = catalogMetricResult?.Thresholds?.OfType<CatalogMetricThreshold.Fixed>().ToList();

                    if (thresholds == null || thresholds.Count <= 1)
                    {
                        break;
                    }
                
                    // OrderBy is stable, so equal values keep their order and still pass. [5, 5,
                    // 10] is accepted, while [10, 5] differs from its sorted form and is rejected.
                    var sortedThresholds = thresholds.OrderBy(t => t.Value).ToList();
                    var isSorted = thresholds.SequenceEqual(sortedThresholds);

                    if (!isSorted)
                    {
                        throw new ArgumentException("Thresholds should be in ascending order", nameof(entity));
                    }
                    
                    break;
                }
                case CatalogEntityType.State:
                {
                    var state = entity.ResultDetail as CatalogStateResult;
                    if (state == null)
                    {
                        throw new ArgumentException("State entity requires state result detail", nameof(entity));
                    }

                    if (string.IsNullOrWhiteSpace(state.ValuePath))
                    {
                        throw new ArgumentException("State entity requires valid value path", nameof(entity));
                    }

                    if (state.Rules == null)
                    {
                        throw new ArgumentException("State entity requires rule list", nameof(entity));
                    }

                    // An empty rule list passes. Each rule needs a defined predicate value, a
                    // non-null Value and a non-blank MeaningKey.
                    foreach (var rule in state.Rules)
                    {
                        if (!Enum.IsDefined(typeof(CatalogStatePredicateType), rule.Predicate))
                        {
                            throw new ArgumentException("State rule has invalid predicate", nameof(entity));
                        }

                        if (rule.Value == null)
                        {
                            throw new ArgumentException("State rule must have a value", nameof(entity));
                        }

                        if (string.IsNullOrWhiteSpace(rule.MeaningKey))
                        {
                            throw new ArgumentException("State rule meaning key is required", nameof(entity));
                        }
                    }
                    break;
                }

                // RemoteFolder and Directory have no type-specific checks.
                case CatalogEntityType.RemoteFolder:
                case CatalogEntityType.Directory:
                    break;
                default:
                    // Any other entity type is rejected, so a new type needs its own case here
                    // before it can be saved.
                    throw new ArgumentOutOfRangeException(nameof(entity), $"Unknown entity type - {entity.Type}");
            }
        }

        private static bool IsValidUri(string uri)
        {
            // Null becomes an empty string, so TryCreate fails on it. Only absolute URIs pass; a
            // rooted path such as "/x", which Unix-like hosts read as a file URI, does not.
            return Uri.TryCreate(uri ?? string.Empty, UriKind.Absolute, out _) && !uri.StartsWith("/");
        }

        /// <summary>
        /// ChangeName: the entity under the first name its folder has free, numbered from 2 as ContractsUtil.GetUniqueName
        /// numbers names ("Sales 2", "Sales 3" ...).
        /// </summary>
        private CatalogEntity WithFreeName(CatalogEntity entity, CatalogEntity parentFolder, SQLiteTransaction transaction)
        {
            // Numbers are appended to the original name, never to a previous try: "Sales" becomes
            // "Sales 2", then "Sales 3". The entity's name and path are changed in place.
            var name = entity.DisplayName;
            // The loop has no upper bound and stops at the first free path.
            for (int number = 2; ; number++)
            {
                entity.DisplayName = name + " " + number;
                BuildRelationProperties(entity, parentFolder);
                var taken = Get(entity.FullPath, transaction, CatalogRetrievalOptions.None);
                // The entity's own row counts as free, since taking that path does not clash with
                // another item.
                if (taken == null || taken.Id == entity.Id)
                {
                    return entity;
                }
            }
        }

        /// <summary>
        /// Changes the entity in place and returns it for chaining. A null parent gives a root path
        /// and a default ParentId.
        /// </summary>
        private CatalogEntity BuildRelationProperties(CatalogEntity entity, CatalogEntity parent)
        {
            entity.FullPath = CalculateMaterializedPath(entity, parent);
            entity.ParentId = parent?.Id ?? default;
            return entity;
        }

        /// <summary>
        /// Builds one selector with only an Id condition and no ordering or paging. It returns the
        /// first row read, or null when none matches.
        /// </summary>
        private CatalogEntity Get(Guid id, SQLiteTransaction tx, CatalogRetrievalOptions options)
        {
            var parametrizedSelectors = new[]
            {
                CatalogMapping.CreateCatalogSelector("c.Id=@Id", null, null, 
                    options, null, null)
            };

            var fullCommand = string.Join(" ", parametrizedSelectors);
            
            return ExecuteQueryInTransaction(fullCommand, tx, CatalogMapping.ReadEntities, 
                CatalogMapping.CreateParameter(new CatalogEntity
                {
                    Id = id
                }, nameof(CatalogEntity.Id), "@Id")).FirstOrDefault();
        }
        
        /// <summary>
        /// Matches FullPath exactly, with no LIKE patterns, and returns the first row or null.
        /// </summary>
        private CatalogEntity Get(string fullPath, SQLiteTransaction tx, CatalogRetrievalOptions options)
        {
            var parametrizedSelectors = new[]
            {
                CatalogMapping.CreateCatalogSelector("FullPath=@Path", null, null, 
                    options, null, null)
            };

            var fullCommand = string.Join(" ", parametrizedSelectors);
            
            return ExecuteQueryInTransaction(fullCommand, tx, CatalogMapping.ReadEntities, 
                CatalogMapping.CreateParameter(new CatalogEntity
                {
                    FullPath = fullPath
                }, nameof(CatalogEntity.FullPath), "@Path")).FirstOrDefault();
        }

        /// <summary>
        /// Reads up to limit * 1.1 + 100 rows from offset, for example 155 for a limit of 50, so
        /// that ToSearchResults has spare rows when it trims to limit. The total comes from a count
        /// query built from tokenClause alone.
        /// </summary>
        public (List<CatalogSearchResult> items, int totalCount) Search(SQLiteTransaction tx, ICollection<CatalogSearchToken> tokens, 
            CatalogSearchScope catalogSearchScope,
            bool includeDirectories,
            int offset, int limit)
        {
            var extraLimit = (int)(limit *1.1 + 100.0);
            
            var (tokenClause, tokenClauseOrTwo, parameters) = CatalogSearchService.ToSearchClause(tokens, includeDirectories, catalogSearchScope);
            // Metadata and commands are loaded because the search results are built from them as
            // well as from the item row. Analysis views and preview data are left out.
            var options = new CatalogRetrievalOptions
            {
                IncludeMetadata = true,
                IncludeCommands = true,
                IncludeAnalysisView = false,
                IncludePreviewData = false,
            };
            
            var parametrizedSelectors = new[]
            {
                CatalogMapping.CreateCatalogSelector(tokenClause, tokenClauseOrTwo, CatalogOrderingClause, options, 
                    "@Offset", "@Limit")
            };

            var fullCommand = string.Join(" ", parametrizedSelectors);
            var fullParameters = new List<SQLiteParameter>
            {
                new("@Offset", offset),
                new("@Limit", extraLimit),
            };
            fullParameters.AddRange(parameters);
            
            var catalogueItems = ExecuteQueryInTransaction(fullCommand, tx, CatalogMapping.ReadEntities,  
                fullParameters.ToArray());

            var fullCountCommand = CatalogMapping.CreateCatalogCountSelector(tokenClause, options);
            // The count query gets the same parameter list, including @Offset and @Limit, along
            // with the token parameters.
            var totalCount = ExecuteScalarInTransaction<int>(fullCountCommand, tx, fullParameters.ToArray());

            var searchResults = CatalogSearchService.ToSearchResults(catalogueItems, tokens, limit);
            
            return (items: searchResults, totalCount);
        }
        
        public List<CatalogEntity> Browse(SQLiteTransaction tx, Guid? parentId, CatalogEntityType[] assetTypes)
        {
            // Directory is always added, so folders stay browsable whatever types are asked for.
            // The HashSet drops duplicates, and an empty array yields directories only.
            var filterByAssetTypes = new HashSet<CatalogEntityType>(assetTypes)
            {
                CatalogEntityType.Directory
            };
            // The type names come from enum values, not from caller text. Each one becomes a
            // quoted equality test, joined with OR.
            var assetTypesClause = "(" + string.Join(" OR ", filterByAssetTypes.Select(assetType => $"Type='{assetType}'")) + ")";
            var whereConditions = new List<string>
            {
                parentId.HasValue ? "ParentId = @ParentId" : "ParentId is null",
                assetTypesClause,
            };
            
            var parametrizedSelectors = new[]
            {
                CatalogMapping.CreateCatalogSelector(string.Join(" AND ", whereConditions), null, CatalogOrderingClause, 
                    CatalogRetrievalOptions.None, null, null)
            };

            var fullCommand = string.Join(" ", parametrizedSelectors);

            // For the root the condition is "ParentId is null", so the empty-string @ParentId is
            // bound but not referenced.
            return ExecuteQueryInTransaction(fullCommand, tx, CatalogMapping.ReadEntities, 
                new SQLiteParameter("@ParentId", parentId?.ToString() ?? string.Empty));
        }
        
        public (List<CatalogEntity> results, int totalCount) List(SQLiteTransaction tx, Guid? parentId, int offset, int limit)
        {
            // Root items store NULL in ParentId, so they need "is null" rather than a comparison
            // with a parameter.
            var condition = parentId.HasValue ? "ParentId = @ParentId" : "ParentId is null";
            var parametrizedSelectors = new[]
            {
                CatalogMapping.CreateCatalogSelector(condition, 
                    null, CatalogOrderingClause,
                    CatalogRetrievalOptions.None, "@Offset", "@Limit")
            };

            var fullCommand = string.Join(" ", parametrizedSelectors);
            var fullCountCommand = CatalogMapping.CreateCatalogCountSelector(condition, CatalogRetrievalOptions.None);
            // The total is counted with the same condition, without paging, so it covers every
            // child and not just the current page.
            var totalCount = ExecuteScalarInTransaction<int>(fullCountCommand, tx, new SQLiteParameter("@ParentId", parentId?.ToString() ?? string.Empty));
            
            return (results: ExecuteQueryInTransaction(fullCommand, tx, CatalogMapping.ReadEntities, 
                        new SQLiteParameter("@ParentId", parentId?.ToString() ?? string.Empty),
                        new SQLiteParameter("@Offset", offset),
                        new SQLiteParameter("@Limit", limit)),
                    totalCount: totalCount);
        }

        /// <summary>
        /// Returns rows whose FullPath starts with path, ordered by Id and paged. A blank path
        /// becomes the empty prefix, whose pattern "%" matches every row.
        /// </summary>
        private List<CatalogEntity> List(SQLiteTransaction tx, string path, int offset, int limit)
        {
            if (String.IsNullOrWhiteSpace(path))
            {
                path = string.Empty; // Store root directory path as empty string
            }
            
            // Properly escape the path for SQLite LIKE pattern matching
            var escapedPath = path.Replace(":", "::")   // Escape the escape character first
                .Replace("%", ":%")   // Escape % character
                .Replace("_", ":_");  // Escape _ character
                
            // ':' is the LIKE escape character, matching the escaping applied to the path above.
            const string condition = "FullPath LIKE @FullPath ESCAPE ':'";
            var parametrizedSelectors = new[]
            {
                CatalogMapping.CreateCatalogSelector(condition, 
                    null, "Id ASC",
                    CatalogRetrievalOptions.None, "@Offset", "@Limit")
            };

            var fullCommand = string.Join(" ", parametrizedSelectors);
            
            return ExecuteQueryInTransaction(fullCommand, tx, reader => CatalogMapping.ReadEntities(reader), 
                new SQLiteParameter("@FullPath", String.Concat(escapedPath, "%")),
                new SQLiteParameter("@Offset", offset),
                new SQLiteParameter("@Limit", limit)).ToList();
        }
        
        /// <summary>
        /// Directories get a trailing separator from ConformEntityName. Item "Q1" under "Reports\"
        /// gives "Reports\Q1", and a root directory "Reports" gives "Reports\".
        /// </summary>
        private static string CalculateMaterializedPath(CatalogEntity entity, CatalogEntity parentFolder)
        {
            if (parentFolder != null)
            {
                return parentFolder.FullPath + ConformEntityName(entity);
            }

            return ConformEntityName(entity);
        }

        /// <summary>
        /// Returns the text up to and including the last separator, or without it when
        /// includeTrailingSeparator is false. "A\B\c" gives "A\B\" or "A\B". A null or blank input
        /// is returned as given.
        /// </summary>
        public static string CalculateParentDirectoryPath(string itemPath, bool includeTrailingSeparator = true)
        {
            if (String.IsNullOrWhiteSpace(itemPath))
            {
                return itemPath;
            }

            var lastIndex = itemPath.LastIndexOf('\\');
            // A separator at index 0, or no separator at all, is treated as the root and gives the
            // empty string.
            if (lastIndex >= 1)
            {
                return itemPath.Substring(0, includeTrailingSeparator ? lastIndex + 1 : lastIndex);
            }
            
            // Parent dir is root
            return string.Empty;
        }
        
        private static string ConformEntityName(CatalogEntity entity)
        {
            // A backslash in the name becomes '?' so the computed path never gains an extra level.
            // SetItemCore computes the path before ValidateEntity rejects such names.
            var result = entity.DisplayName.Replace('\\', '?');
            if (entity.Type == CatalogEntityType.Directory)
            {
                return result + "\\";
            }

            return result;
        }

        protected override void OnCreateDatabaseFile()
        {
            // Resolves the stored filename to an absolute DatabasePath and creates an empty file
            // if none exists. The connection string sets FailIfMissing, so the file must exist
            // before the first connection.
            this.DatabasePath = Path.GetFullPath(_originalDatabaseFilename);
            if (!File.Exists(this.DatabasePath))
            {
                File.Create(this.DatabasePath).Close();   
            }
        }

        public override string GetConnectionString()
        {
            // ForeignKeys = true switches on SQLite foreign-key enforcement for each connection.
            // Violations then come back as SQLite constraint errors, which OnUnhandledException
            // maps.
            var conString = new SQLiteConnectionStringBuilder
            {
                ForeignKeys = true,
                DataSource = FileSystemUtil.EscapeSqliteDatabasePath(this.DatabasePath),
                Version = 3,
                FailIfMissing = true,
            }.ConnectionString;
            return conString;
        }

        protected override bool OnUnhandledException(Exception exception)
        {
            // 19 is SQLite's SQLITE_CONSTRAINT result code, covering UNIQUE and FOREIGN KEY
            // failures among others.
            const int SQLITE_CONSTRAINT = 19;

            var sqLiteException = exception as SQLiteException;
            if (sqLiteException == null)
            {
                // Exceptions that are not SQLiteException are not handled here, and false is
                // returned.
                return false;
            }

            if (sqLiteException.ErrorCode == SQLITE_CONSTRAINT) {
                if (sqLiteException.Message.Contains("UNIQUE constraint failed")) {
                    // Takes the column named after "CatalogCommands." in the message, for example
                    // "UNIQUE constraint failed: CatalogCommands.Name" gives "Name", and falls
                    // back to "Name" when nothing is captured.
                    var matcher = new System.Text.RegularExpressions.Regex("CatalogCommands\\.(\\w+)");
                    var matches = matcher.Match(sqLiteException.Message);
                    var constraintName = matches.Groups.Count > 1 && !string.IsNullOrWhiteSpace(matches.Groups[1].Value)
                        ? matches.Groups[1].Value
                        : "Name";
                    // Only UNIQUE failures on CatalogCommands get a custom message. Those on other
                    // tables fall through and the method returns false.
                    if (sqLiteException.Message.Contains("CatalogCommands"))
                    {
                        throw new Exception("Command with such " + constraintName + " already exists for this item");
                    }
                }
                if (sqLiteException.Message.Contains("FOREIGN KEY constraint failed"))
                {
                    throw new Exception("Referenced catalog item does not exist");
                }
            }

            // Any constraint or SQLite error not matched above is left unhandled and false is
            // returned.
            return false;
        }
        
        /// <summary>
        /// A null id means the root and gives null, which callers pass on as "no parent". A given
        /// id must name an existing directory, or NotFoundApiException or ConstraintException is
        /// thrown.
        /// </summary>
        private CatalogEntity GetDirectory(Guid? directoryId, SQLiteTransaction transaction)
        {
            if (!directoryId.HasValue) return null;
            
            var entity = Get(directoryId.Value, transaction, CatalogRetrievalOptions.None);
            if (entity == null)
            {
                throw new NotFoundApiException($"Directory with ID {directoryId.Value} not found!");
            }

            if (entity.Type != CatalogEntityType.Directory)
            {
                throw new ConstraintException($"Item with ID {directoryId.Value} is not a directory!");
            }

            return entity;
        }
    }
}
