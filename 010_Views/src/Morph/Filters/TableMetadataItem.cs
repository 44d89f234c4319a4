/*
 * Holds profiling statistics for one table column. Callers fill in the raw counts, extremes and
 * sums, then call Calculate to derive the ratio properties and the all-unique label. Those derived
 * values have private setters and stay unset until Calculate runs, so it must be called again
 * after any count changes. Uniqueness is not derived here and is only formatted.
 */
namespace Morph.Filters
{
    internal class TableMetadataItem
    {
        public string ColumnName { get; set; } = string.Empty;

        public TableMetadataItem(string columnName)
        {
            ColumnName = columnName;
        }

        public bool IsCalculated { get; set; }

        public int Count { get; set; }
        public int UniqueCount { get; set; }
        public decimal Uniqueness { get; set; }
        /// <summary>
        /// Null until Calculate runs, and then either the suffix text or empty.
        /// </summary>
        public string AllUnique { get; private set; }
        public int NullCount { get; set; }
        public int ErrorCount { get; set; }
        public int MaxCount { get; set; }
        public int TextCount { get; set; }
        public int NumCount { get; set; }
        public int IntegerCount { get; set; }
        public int NonIntegerCount { get; set; }
        public int DateCount { get; set; }
        public int DateTimeCount { get; set; }
        public decimal? MinNumber { get; set; }
        public decimal? MaxNumber { get; set; }
        public int? MinTextLength { get; set; }
        public int? MaxTextLength { get; set; }

        public decimal? NumSum { get; set; }
        public decimal? NumAvg { get; set; }


        public double? UniquesPercentage { get; private set; }
        public double? NullPercentage { get; private set; }
        public double? ErrorPercentage { get; private set; }
        public double? TextPercentage { get; private set; }
        public double? NumPercentage { get; private set; }
        public double? IntegerPercentage { get; private set; }
        public double? NonIntegerPercentage { get; private set; }

        public string FormattedUniqueness
        {
            get
            {
                // The "P2" format multiplies by 100 and keeps two decimals, so 0.4567 shows as
                // 45.67 with the culture's percent sign.
                return Uniqueness.ToString("P2");
            }
        }


        public void Calculate()
        {
            // A zero or negative Count takes the else branch, so no ratio is ever computed by
            // dividing by zero, which would give NaN or infinity.
            if (Count > 0)
            {
                // The leading space lets the suffix be appended directly after other text.
                AllUnique = Count == UniqueCount ? " (All Unique)" :
                    string.Empty;
                // The double cast avoids integer division, and results are fractions rather than
                // percents: 3 unique of 4 gives 0.75.
                UniquesPercentage = (double)UniqueCount / Count;
                NullPercentage = (double)NullCount / Count;
                ErrorPercentage = (double)ErrorCount / Count;
                TextPercentage = (double)TextCount / Count;
                NumPercentage = (double)NumCount / Count;
                IntegerPercentage = (double)IntegerCount / Count;
                NonIntegerPercentage = (double)NonIntegerCount / Count;
            }
            else
            {
                AllUnique = string.Empty;
                UniquesPercentage = null;
                NullPercentage = null;
                ErrorPercentage = null;
                TextPercentage = null;
                NumPercentage = null;
                IntegerPercentage = null;
                NonIntegerPercentage = null;
            }
        }
    }
}
