using Morph.Server.BusinessLogic.Catalog;

namespace Morph.Server.BusinessLogic.Boards.Metric {
    /// <summary>
    /// Represents a single item in the Metric section configuration for a board.
    /// Belongs to a <see cref="MetricSection"/>.
    /// </summary>
    public class SharedMemorySectionItem : BoardSectionItem, ICanBeIncomplete {

        /// <summary>
        /// Time series display title.
        /// </summary>
        public string? DisplayName { get; set; } = null;

        /// <summary>
        /// Shared memory key.
        /// </summary>
        public string? SharedMemoryKey { get; set; } = null;

        /// <summary>
        /// The last calculated metric value.
        /// </summary>
        public CatalogEntityComputedMetric? Result { get; set; } = null;

        /// <summary>
        /// The metric's preferred display format.
        /// </summary>
        public CatalogMetricFormat? FormatDefinition { get; set; } = new();

        /// <summary>
        /// Incomplete if shared memory key was not set.
        /// </summary>
        public bool IsIncomplete {
            // Null and empty string are both unset. A whitespace-only key still counts as complete
            // because IsNullOrEmpty does not trim.
            get {
                return string.IsNullOrEmpty(SharedMemoryKey);
            }
        }
    }
}
