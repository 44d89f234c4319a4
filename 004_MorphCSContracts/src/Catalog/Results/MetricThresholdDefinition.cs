/*
 * Describes a metric threshold, either a fixed decimal or a path into shared memory. The
 * constructor is protected, so callers use the static factories. DisplayName shows the number for
 * fixed thresholds and the quoted path otherwise.
 */
using Morph.FSContracts;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Catalog.Results
{
    public class MetricThresholdDefinition
    {
        public CatalogMetricThresholdType ThresholdType { get; set; }
        public decimal? FixedValue { get; set; } = null;
        public string ValuePath { get; set; } = string.Empty;

        protected MetricThresholdDefinition() { }

        public string? DisplayName
        {
            get
            {
                // Every type other than Fixed, including Unknown, shows ValuePath in quotes; a
                // Fixed threshold with no value gives null.
                return ThresholdType switch
                {
                    CatalogMetricThresholdType.Fixed => FixedValue?.ToString(),
                    _ => StringUtil.InDoubleQuotes(ValuePath)
                };
            }
        }

        /// <summary>
        /// A shallow copy is enough because every property holds a value type or an immutable
        /// string.
        /// </summary>
        public MetricThresholdDefinition Clone() => (MetricThresholdDefinition)MemberwiseClone();

        /// <summary>
        /// The value is passed through DecimalHelper.normalize before it is stored, so DisplayName
        /// prints the normalized form.
        /// </summary>
        public static MetricThresholdDefinition NewFixed(decimal value) => new() { ThresholdType = CatalogMetricThresholdType.Fixed, FixedValue = DecimalHelper.normalize(value) };
        public static MetricThresholdDefinition NewSharedMemory(string valuePath) => new() { ThresholdType = CatalogMetricThresholdType.SharedMemory, ValuePath = valuePath };
        public static MetricThresholdDefinition Unknown() => new() { ThresholdType = CatalogMetricThresholdType.Unknown };
    }
}
