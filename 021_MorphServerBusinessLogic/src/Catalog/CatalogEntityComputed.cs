using System;
using System.Collections.Generic;

namespace Morph.Server.BusinessLogic.Catalog
{
    /// <summary>
    /// A metric item's value as read from shared memory when the catalog is listed: the number, its
    /// rendered text, the threshold values and the zone it falls in, or the errors met on the way.
    /// Computed on every read, never stored.
    /// </summary>
    public class CatalogEntityComputedMetric
    {
        public List<string> Errors { get; set; } = new List<string>();

        /// <summary>
        /// The raw text of a value that could not be read as a number.
        /// </summary>
        public string FailedValueText { get; set; }

        public decimal? MainValue { get; set; }
        public string MainValueText { get; set; }

        /// <summary>
        /// One value per threshold of the metric, in the metric's threshold order.
        /// </summary>
        public decimal[] Thresholds { get; set; } = Array.Empty<decimal>();

        /// <summary>
        /// The type of the zone the value falls in; null while not worked out.
        /// </summary>
        public string Zone { get; set; }

        public DateTime? LastUpdatedUTC { get; set; }
    }

    /// <summary>
    /// A state item's value as read from shared memory when the catalog is listed, with the meaning
    /// its first matching rule gives, or the errors met on the way. Computed on every read, never stored.
    /// </summary>
    public class CatalogEntityComputedState
    {
        public List<string> Errors { get; set; } = new List<string>();

        /// <summary>
        /// The raw text of a value that could not be used.
        /// </summary>
        public string FailedValueText { get; set; }

        public string ValueText { get; set; }
        public string MeaningKey { get; set; }
        public string MeaningDisplayName { get; set; }
        public string MeaningColor { get; set; }
        public DateTime? LastUpdatedUTC { get; set; }
    }
}
