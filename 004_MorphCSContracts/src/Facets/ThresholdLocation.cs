namespace Morph.CSContracts.Facets
{
    /// <summary>
    /// Location of a value among numerical thresholds.
    /// </summary>
    internal static class ThresholdLocation
    {
        internal interface IThresholdLocator
        {
            /// <summary>
            /// Gives the position of a value among the thresholds passed in.
            /// </summary>
            int Locate(decimal value, decimal[] thresholds);
        }
    }
}
