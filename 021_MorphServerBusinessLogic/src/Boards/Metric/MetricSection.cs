using Morph.Server.BusinessLogic.Catalog;

namespace Morph.Server.BusinessLogic.Boards.Metric {
    /// <summary>
    /// Represents the Metric section configuration for a board.
    /// </summary>
    public class MetricSection : BoardSection, ISectionWithRowCount {

        /// <summary>
        /// Row count.
        /// </summary>
        public int? RowCount { get; set; }

        /// <summary>
        /// Items in row.
        /// </summary>
        public int ItemsInRow { get { return 3; } }
    }
}
