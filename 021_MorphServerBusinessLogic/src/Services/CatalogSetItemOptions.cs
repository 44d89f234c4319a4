/*
 * Bundles what a catalog write needs: the entity, its parent folder, the acting user, what to do
 * when the name collides, and which validation steps to skip. Both NewEntity overloads set the
 * collision rule to Fail. ExistingEntity takes the rule from the caller. None of the factories
 * sets Validation, so every result keeps the shared ValidationBehavior.Default.
 */
using System.Collections.Generic;
using Morph.Server.BusinessLogic.Catalog;

namespace Morph.Server.BusinessLogic.Services
{

    public class CatalogSetItemOptions
    {
        /// <summary>
        /// General options for how to handle validation
        /// </summary>
        public class ValidationBehavior
        {
            public enum SkipProperty
            {
                ItemProject,
            }

            /// <summary>
            /// One static instance shared by every options object that does not replace Validation.
            /// Adding to Default.SkipProperties therefore makes all of those objects skip that
            /// property.
            /// </summary>
            public static readonly ValidationBehavior Default = new ValidationBehavior
            {
                SkipProperties = new HashSet<SkipProperty>()
            };

            /// <summary>
            /// Throws if SkipProperties was set to null, because Contains is called on it directly.
            /// </summary>
            public bool ShouldSkip(SkipProperty property)
            {
                return SkipProperties.Contains(property);
            }

            public HashSet<SkipProperty> SkipProperties { get; set; } = new HashSet<SkipProperty>();
        }

        public enum OnCollision
        {
            Overwrite,
            Skip,
            Fail,
            // The item is kept under the first name its folder has free ("Sales 2", "Sales 3" ...)
            ChangeName
        }

        public CatalogEntity Entity { get; set; }
        public CatalogEntity ParentFolder { get; set; }

        public string UserIdentity { get; set; }

        public OnCollision CollisionBehavior { get; set; }

        public ValidationBehavior Validation { get; set; } = ValidationBehavior.Default;
        
        /// <summary>
        /// Builds a fresh entity with a new Guid, the desired name as DisplayName and the user as
        /// CreatedBy.
        /// </summary>
        public static CatalogSetItemOptions NewEntity(CatalogEntityType entityType, string desiredName, CatalogEntity parentFolder, string userIdentity)
        {
            return new CatalogSetItemOptions
            {
                Entity = new CatalogEntity { DisplayName = desiredName, Type = entityType, Id = System.Guid.NewGuid(), CreatedBy = userIdentity },
                CollisionBehavior = OnCollision.Fail,
                UserIdentity = userIdentity,
                ParentFolder = parentFolder,
            };
        }
        
        /// <summary>
        /// Stores the template instance itself, without assigning a new Id or CreatedBy.
        /// </summary>
        public static CatalogSetItemOptions NewEntity(CatalogEntity entityTemplate, CatalogEntity parentFolder, string userIdentity)
        {
            return new CatalogSetItemOptions
            {
                Entity = entityTemplate,
                CollisionBehavior = OnCollision.Fail,
                UserIdentity = userIdentity,
                ParentFolder = parentFolder,
            };
        }

        /// <summary>
        /// The parameter named ensureUniquePath is stored as CollisionBehavior.
        /// </summary>
        public static CatalogSetItemOptions ExistingEntity(CatalogEntity entity, CatalogEntity parentFolder, string userIdentity, OnCollision ensureUniquePath)
        {
            return new CatalogSetItemOptions
            {
                Entity = entity,
                CollisionBehavior = ensureUniquePath,
                UserIdentity = userIdentity,
                ParentFolder = parentFolder,
            };
        }
    }
}
