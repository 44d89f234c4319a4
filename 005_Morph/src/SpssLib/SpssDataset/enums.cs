/*
 * Dataset enums for measurement level, alignment, data type and missing-value kind, each with
 * explicit codes so raw integers cast directly.
 */
namespace SpssLib.SpssDataset
{
    public enum MeasurementType
    {
        Nominal = 1,
        Ordinal = 2,
        Scale = 3
    }

    public enum Alignment
    {
        Left = 0,
        Right = 1,
        Centre = 2
    }

    public enum DataType
    {
        Numeric = 0,
        Text = 1
    }

    public enum MissingValueType
    {
        NoMissingValues = 0,
        OneDiscreteMissingValue = 1,
        TwoDiscreteMissingValue = 2,
        ThreeDiscreteMissingValue = 3,
        /// <summary>
        /// Negative codes mark ranges: -2 is a range alone, and -3 is a range together with
        /// discrete values.
        /// </summary>
        Range = -2,
        RangeAndDiscrete = -3,
    }
}
