using System;
using System.Linq;
using Morph.Server.BusinessLogic.Catalog;

namespace Morph.Server.BusinessLogic.Boards.Metric {
    /// <summary>
    /// Represents a single item in the Metric section configuration for a board.
    /// Belongs to a <see cref="MetricSection"/>.
    /// </summary>
    public class MetricSectionItem : BoardSectionItem, ICanBeIncomplete {

        /// <summary>
        /// Catalog item id.
        /// </summary>
        public Guid? CatalogItemId { get; set; }

        /// <summary>
        /// Time series display title (from the catalog).
        /// </summary>
        public string? DisplayName { get; set; }

        /// <summary>
        /// Time series icon (from the catalog).
        /// </summary>
        public string? Icon { get; set; }

        /// <summary>
        /// The last calculated metric value.
        /// </summary>
        public CatalogEntityComputedMetric? Result { get; set; }

        /// <summary>
        /// The metric's preferred display format.
        /// </summary>
        public CatalogMetricFormat? FormatDefinition { get; set; }

        /// <summary>
        /// True if the result is missing, for example because the result has expired, or has never been calculated.
        /// </summary>
        public bool IsMissing { get; set; }

        /// <summary>
        /// Incomplete if itemId was not set.
        /// </summary>
        public bool IsIncomplete {
            get {
                // A null id and the all-zero Guid both count as unset, so a tile bound to
                // Guid.Empty is treated as incomplete rather than as a real catalog reference.
                return CatalogItemId == null || CatalogItemId == Guid.Empty;
            }
        }
    }
}
