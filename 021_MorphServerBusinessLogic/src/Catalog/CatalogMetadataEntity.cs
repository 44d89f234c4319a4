using System;

namespace Morph.Server.BusinessLogic.Catalog
{
    /// <summary>
    /// The metadata entity stored in the DB.
    /// One metadata key belongs to one container.
    /// </summary>
    public class CatalogMetadataEntity
    {
        /// <summary>
        /// The name of the metadata key. In combination with the <see cref="Container"/> the name must be unique.
        /// </summary>
        public string Name { get; set; } = null!;

        /// <summary>
        /// The description for this metadata key. 
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// The data type of the metadata key.
        /// </summary>
        public string DataType { get; set; } = null!;

        /// <summary>
        /// The optional data role assigned to the metadata key.
        /// </summary>
        public string? DataRole { get; set; }

        /// <summary>
        /// Whether the metadata key is optional or not.
        /// </summary>
        public bool IsOptional { get; set; }

        /// <summary>
        /// The id for the catalog container.
        /// </summary>
        public Guid Container { get; set; }

        /// <summary>
        /// When the metadata key was created.
        /// </summary>
        public DateTime? CreatedUTC { get; set; }

        /// <summary>
        /// Lookup property for full text search.
        /// </summary>
        public string? SearchLookup { get; set; }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public CatalogMetadataEntity Clone()
        {
            // MemberwiseClone makes a shallow copy. Every field here is either a value type or an
            // immutable string, so the copy can be changed without affecting the original.
            return (CatalogMetadataEntity)MemberwiseClone();
        }

        /// <summary>
        /// Compares this metadata key to another instance.
        /// </summary>
        public bool IsSame(CatalogMetadataEntity other)
        {
            // Two keys are the same when they share a container and the name matches by ordinal,
            // case-sensitive comparison; description, data type, role and the other fields are
            // ignored. A null argument yields false rather than throwing.
            return other is not null && string.Equals(Name, other.Name) && Container == other.Container;
        }
    }
}
