using System;
using System.Linq;
using Morph.Server.BusinessLogic.Catalog;

namespace Morph.Server.BusinessLogic.Boards.Metric {
    /// <summary>
    /// Represents a single item in the State section configuration for a board.
    /// Belongs to a <see cref="MetricSection"/>.
    /// </summary>
    public class StateSectionItem : BoardSectionItem, ICanBeIncomplete {

        /// <summary>
        /// Catalog item id.
        /// </summary>
        public Guid? CatalogItemId { get; set; }

        /// <summary>
        /// State display name (from the catalog).
        /// </summary>
        public string? DisplayName { get; set; }

        /// <summary>
        /// State icon (from the catalog).
        /// </summary>
        public string? Icon { get; set; }

        /// <summary>
        /// The last calculated state.
        /// </summary>
        public CatalogEntityComputedState? Result { get; set; }

        /// <summary>
        /// True if the result is missing, for example because the result has expired, or has never been calculated.
        /// </summary>
        public bool IsMissing { get; set; }

        /// <summary>
        /// Incomplete if itemId was not set.
        /// </summary>
        public bool IsIncomplete {
            get {
                // Null and Guid.Empty both count as "no catalog item". Any other Guid is complete
                // here even if the catalog no longer holds that item.
                return CatalogItemId == null || CatalogItemId == Guid.Empty;
            }
        }
    }
}
