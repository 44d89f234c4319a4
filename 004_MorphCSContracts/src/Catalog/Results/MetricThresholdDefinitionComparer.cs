/*
 * Equality comparer for metric threshold definitions: two match when threshold type, fixed value
 * and value path are all equal, and the hash combines those same three fields.
 */
namespace Morph.CSContracts.Catalog.Results
{
    public class MetricThresholdDefinitionComparer : System.Collections.Generic.IEqualityComparer<MetricThresholdDefinition>
    {
        public MetricThresholdDefinitionComparer()
        {
        }

        public bool Equals(MetricThresholdDefinition? x, MetricThresholdDefinition? y)
        {
            // A null on either side gives false.
            return
                x is not null &&
                y is not null &&
                x.ThresholdType == y.ThresholdType &&
                x.FixedValue == y.FixedValue &&
                x.ValuePath == y.ValuePath;
        }

        public int GetHashCode(MetricThresholdDefinition obj)
        {
            return System.HashCode.Combine(obj.ThresholdType, obj.FixedValue, obj.ValuePath);
        }
    }
}
