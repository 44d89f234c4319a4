/*
 * Answers classification questions about catalog entity types: whether a type is computed, accepts
 * an input dataset or has a project file, which kind it belongs to, and which type changes are
 * allowed. Most answers rest on the switch in CanBeComputed. GetCatalogEntityKind reuses that
 * switch, and it in turn feeds the precomputed CatalogKindsMapping. A new enum member must
 * therefore be listed in that switch and in the one in AcceptsInputDataset. GetAbsoluteProjectPath
 * resolves an entity's project path through the supplied mapper, using the space's public folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices
{
    public static class CatalogItemHelper
    {
        public static readonly CatalogEntityType[] AllCatalogItemTypes = Enum.GetValues(typeof(CatalogEntityType)).OfType<CatalogEntityType>().ToArray();

        /// <summary>
        /// Built once at type load by grouping every enum value under its kind, which calls
        /// CanBeComputed for each value. An enum member missing from that switch throws there and
        /// breaks the whole class's static initialization. Static initializers run in text order,
        /// so this field must stay below AllCatalogItemTypes or it would read null.
        /// </summary>
        private static readonly Dictionary<CatalogEntityKind, CatalogEntityType[]> CatalogKindsMapping =
            AllCatalogItemTypes
                .ToLookup(GetCatalogEntityKind)
                .ToDictionary(x => x.Key, x => x.ToArray());

        /// <summary>
        /// True only for a StaticFile whose ResultDetail is a CatalogStaticServerFileResult with
        /// source Connector; any other type or result detail gives false.
        /// </summary>
        public static bool IsStaticFileWithConnector(this CatalogEntity entity)
        {
            if (entity.Type != CatalogEntityType.StaticFile) return false;

            if (!(entity.ResultDetail is CatalogStaticServerFileResult staticFile)) return false;

            return staticFile.FileSource == CatalogStaticServerFileResult.Source.Connector;
        }

        public static bool CanBeComputed(this CatalogEntity entity)
        {
            return CanBeComputed(entity.Type);
        }

        public static bool AcceptsInputDataset(this CatalogEntity entity)
        {
            ArgumentNullException.ThrowIfNull(entity);
            return AcceptsInputDataset(entity.Type);
        }

        /// <summary>
        /// Seven computed types give true, and static assets and Directory give false. Any value
        /// outside the listed members, such as an integer cast to the enum, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static bool CanBeComputed(this CatalogEntityType type)
        {
            switch (type)
            {
                case CatalogEntityType.ComputedDataset:
                case CatalogEntityType.Transformer:
                case CatalogEntityType.Workflow:
                case CatalogEntityType.Exporter:
                case CatalogEntityType.ComputedFile:
                case CatalogEntityType.ComputedLink:
                case CatalogEntityType.DatabaseQuery:
                    return true;
                case CatalogEntityType.StaticDataset:
                case CatalogEntityType.StaticFile:
                case CatalogEntityType.StaticLink:
                case CatalogEntityType.Metric:
                case CatalogEntityType.State:
                case CatalogEntityType.TableauAsset:
                case CatalogEntityType.PowerBiAsset:
                case CatalogEntityType.RemoteFolder:
                    return false;
                case CatalogEntityType.Directory:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Only Exporter and Transformer take an input dataset; unlisted values throw as in
        /// CanBeComputed.
        /// </summary>
        public static bool AcceptsInputDataset(this CatalogEntityType type)
        {
            switch (type)
            {
                case CatalogEntityType.Exporter:
                case CatalogEntityType.Transformer:
                    return true;
                case CatalogEntityType.ComputedDataset:
                case CatalogEntityType.Workflow:
                case CatalogEntityType.ComputedFile:
                case CatalogEntityType.ComputedLink:
                case CatalogEntityType.StaticDataset:
                case CatalogEntityType.StaticFile:
                case CatalogEntityType.StaticLink:
                case CatalogEntityType.DatabaseQuery:
                case CatalogEntityType.Metric:
                case CatalogEntityType.State:
                case CatalogEntityType.TableauAsset:
                case CatalogEntityType.PowerBiAsset:
                case CatalogEntityType.RemoteFolder:
                case CatalogEntityType.Directory:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Every computed type except DatabaseQuery has a project file: Workflow gives true, while
        /// DatabaseQuery and StaticFile give false.
        /// </summary>
        public static bool HasProjectFile(this CatalogEntity entity)
        {
            return entity.CanBeComputed() && entity.Type != CatalogEntityType.DatabaseQuery;
        }

        /// <summary>
        /// Checks all three arguments for null and returns null when the entity has no ProjectPath.
        /// Otherwise it passes the space's public folder and that path to filePathMapper.Map.
        /// </summary>
        public static string? GetAbsoluteProjectPath(this CatalogEntity catalogEntity, IServerSpace serverSpace, IFilePathMapper filePathMapper)
        {
            if (catalogEntity is null)
            {
                throw new ArgumentNullException(nameof(catalogEntity));
            }

            if (filePathMapper is null)
            {
                throw new ArgumentNullException(nameof(filePathMapper));
            }

            if (serverSpace is null)
            {
                throw new ArgumentNullException(nameof(serverSpace));
            }

            if (catalogEntity.ProjectPath is null)
            {
                return null;
            }

            return filePathMapper.Map(serverSpace.SpaceSettings.PublicFolder, catalogEntity.ProjectPath);
        }

        /// <summary>
        /// Outlines the "mutation allowed" mapping between catalog item types
        /// </summary>
        public static bool IsTypeMutationAllowed(CatalogEntityType fromType, CatalogEntityType toType)
        {
            if (fromType == toType)
            {
                return true;
            }

            // Types in the same bucket may change into one another: ComputedFile to StaticFile is
            // allowed, ComputedFile to ComputedLink is not. A type in no bucket, such as Metric or
            // Directory, may only stay as it is through the equality check above.
            CatalogEntityType[][] buckets =
            [
                [CatalogEntityType.ComputedDataset, CatalogEntityType.Transformer, CatalogEntityType.StaticDataset, CatalogEntityType.DatabaseQuery],
                [CatalogEntityType.ComputedFile, CatalogEntityType.StaticFile],
                [CatalogEntityType.ComputedLink, CatalogEntityType.StaticLink],
                [CatalogEntityType.Workflow, CatalogEntityType.Exporter],
            ];

            // FirstOrDefault yields the first bucket holding the type, or null. The final ==
            // compares array references, which works because both lookups return elements of the
            // same buckets array.
            CatalogEntityType[]? fromBucket = buckets.FirstOrDefault(bucket => Array.FindIndex(bucket, f => f == fromType) != -1);
            CatalogEntityType[]? toBucket = buckets.FirstOrDefault(bucket => Array.FindIndex(bucket, f => f == toType) != -1);

            // Equality of buckets implies that mutation is allowed.
            return fromBucket is not null && toBucket is not null && fromBucket == toBucket;
        }

        public static CatalogEntityKind GetCatalogEntityKind(this CatalogEntity catalogEntity)
        {
            if (catalogEntity is null)
            {
                throw new ArgumentNullException("catalogEntity");
            }
            return GetCatalogEntityKind(catalogEntity.Type);
        }

        /// <summary>
        /// Directory is tested first because CanBeComputed returns false for it, which would
        /// otherwise classify it as StaticAsset.
        /// </summary>
        public static CatalogEntityKind GetCatalogEntityKind(CatalogEntityType catalogEntityType)
        {
            if (catalogEntityType == CatalogEntityType.Directory)
            {
                return CatalogEntityKind.Directory;
            }

            if (catalogEntityType.CanBeComputed())
            {
                return CatalogEntityKind.ComputedAsset;
            }

            return CatalogEntityKind.StaticAsset;
        }

        /// <summary>
        /// Fails with null when no enum value maps to the kind. On success it hands out the array
        /// stored in the mapping itself, not a copy, so changing it alters what later calls return.
        /// </summary>
        public static bool TryGetTypesByKind(CatalogEntityKind catalogEntityKind, out CatalogEntityType[]? data)
        {
            if (CatalogKindsMapping.TryGetValue(catalogEntityKind, out var discoveredCatalogItems) &&
                discoveredCatalogItems.Length > 0)
            {
                data = discoveredCatalogItems;
                return true;
            }
            data = null;
            return false;
        }
    }
}
