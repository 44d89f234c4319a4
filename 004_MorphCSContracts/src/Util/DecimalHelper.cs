namespace Morph.CSContracts.Util
{
    public static class DecimalHelper
    {
        /// <summary>
        /// The same value with its trailing zeros dropped (1.500m gives 1.5m, 2.00m gives 2m), so that equal
        /// thresholds print and compare alike.
        /// </summary>
        public static decimal normalize(decimal value)
        {
            return value / 1.000000000000000000000000000000000m;
        }
    }
}
