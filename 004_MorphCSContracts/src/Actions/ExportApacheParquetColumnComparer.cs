/*
 * Decides whether two Parquet export column definitions match: name, type and nullability must
 * agree, plus one type-specific flag for Int64 or Timestamp columns.
 */
using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    public class ExportApacheParquetColumnComparer : IEqualityComparer<ExportApacheParquetColumn>
    {
        public ExportApacheParquetColumnComparer()
        {
        }

        public bool Equals(ExportApacheParquetColumn x, ExportApacheParquetColumn y)
        {
            // Either argument null yields false, even when both are null, so the checks below can
            // safely read x and y.
            bool b = x != null && y != null && x.Name == y.Name && x.Type == y.Type && x.CanBeNull == y.CanBeNull;

            if (b) 
            {
                // Only one extra flag applies per type; other types keep the base result.
                if (x.Type == ApacheParquetColumnType.Int64)
                {
                    b = x.Unsigned == y.Unsigned;
                }
                else if (x.Type == ApacheParquetColumnType.Timestamp)
                {
                    b = x.IsAdjustedToUTC == y.IsAdjustedToUTC;
                }
            }

            return b;
        }

        public int GetHashCode(ExportApacheParquetColumn obj)
        {
            return obj.GetHashCode();
        }
    }
}
