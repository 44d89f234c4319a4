using Morph.Server.BusinessLogic.Catalog;

namespace Morph.Server.BusinessLogic.Boards.Metric {

    /// <summary>
    /// Represents a single item in the Metric section configuration for a board.
    /// Belongs to a <see cref="MetricSection"/>.
    /// </summary>
    public class SharedMemoryStateSectionItem : BoardSectionItem, ICanBeIncomplete {

        /// <summary>
        /// Time series display title.
        /// </summary>
        public string? DisplayName { get; set; } = null;

        /// <summary>
        /// Shared memory key.
        /// </summary>
        public string? SharedMemoryKey { get; set; } = null;

        /// <summary>
        /// The last calculated state.
        /// </summary>
        public CatalogEntityComputedState? Result { get; set; } = null;

        /// <summary>
        /// List of rules for this state.
        /// </summary>
        public CatalogStateRule[] Rules { get; set; } = Array.Empty<CatalogStateRule>();

        /// <summary>
        /// Incomplete if shared memory key was not set.
        /// </summary>
        public bool IsIncomplete {
            get {
                // Same rule as the metric shared memory tile: null or empty key means incomplete,
                // and whitespace is accepted as set.
                return string.IsNullOrEmpty(SharedMemoryKey);
            }
        }
    }
}
