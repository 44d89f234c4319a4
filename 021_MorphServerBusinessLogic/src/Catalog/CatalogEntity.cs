using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.BusinessLogic.Catalog
{
    /// <summary>
    /// A data catalog item or directory as stored in the space's catalog table (DataCatalogEntity),
    /// with its metadata keys and commands when they were requested.
    /// </summary>
    public class CatalogEntity
    {
        public Guid Id { get; set; }

        /// <summary>
        /// The containing directory; default (empty) for an item at the root.
        /// </summary>
        public Guid ParentId { get; set; }

        public string DisplayName { get; set; }
        public CatalogEntityType Type { get; set; }
        public CatalogEntityResult ResultDetail { get; set; }
        public string FullPath { get; set; }
        public string Icon { get; set; }
        public string ProjectPath { get; set; }
        public string PreviewData { get; set; }
        public string PreviewType { get; set; }
        public string[] ParameterNames { get; set; } = Array.Empty<string>();
        public string AnalysisViewXML { get; set; }
        public string LongDescription { get; set; }
        public string ShortDescription { get; set; }
        public string[] Tags { get; set; } = Array.Empty<string>();
        public CatlogCertifificationRecord Certification { get; set; }
        public DateTime? CreatedUTC { get; set; }
        public DateTime? UpdatedUTC { get; set; }
        public string CreatedBy { get; set; }
        public string LastEditedBy { get; set; }
        public Guid[] RelatedEntities { get; set; } = Array.Empty<Guid>();
        public CatalogEntityConfiguration Configuration { get; set; }
        public string SearchLookup { get; set; }

        /// <summary>
        /// The path of the containing directory without its trailing separator (empty at the root); a directory,
        /// whose path ends in the separator, gives its own path.
        /// </summary>
        public string ParentDirectoryPathTrimmed => CatalogRepository.CalculateParentDirectoryPath(FullPath, false);

        /// <summary>
        /// The path of the containing directory with its trailing separator (what a search result names).
        /// </summary>
        public string ParentDirectoryPath => CatalogRepository.CalculateParentDirectoryPath(FullPath);

        /// <summary>
        /// Null when metadata was not read or the item has none.
        /// </summary>
        public List<CatalogMetadataEntity> Metadata { get; set; }

        /// <summary>
        /// Null when commands were not read or the item has none.
        /// </summary>
        public List<CatalogItemCommandEntity> Commands { get; set; }

        /// <summary>
        /// A metric item's current value, filled in when metric values are fetched; not stored.
        /// </summary>
        public CatalogEntityComputedMetric ComputedMetric { get; set; }

        /// <summary>
        /// A state item's current value, filled in when state values are fetched; not stored.
        /// </summary>
        public CatalogEntityComputedState ComputedState { get; set; }

        /// <summary>
        /// A copy whose arrays, lists, certification, metadata and commands are new objects; the result
        /// detail, configuration and computed values are shared with the source.
        /// </summary>
        public CatalogEntity Clone()
        {
            var copy = (CatalogEntity)MemberwiseClone();
            copy.ParameterNames = ParameterNames?.ToArray();
            copy.Tags = Tags?.ToArray();
            copy.RelatedEntities = RelatedEntities?.ToArray();
            copy.Certification = Certification?.Clone();
            copy.Metadata = Metadata?.Select(m => m.Clone()).ToList();
            copy.Commands = Commands?.Select(c => c.Clone()).ToList();
            return copy;
        }
    }
}
