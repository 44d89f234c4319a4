/*
 * Picks the validator class that matches a column type and hands it the type and the field. String
 * columns also get the value 4000. Any type without a case raises ArgumentOutOfRangeException, so
 * a new enum member needs its own case here.
 */
using System;
using Morph.CSContracts;
using Morph.DataDrivers.PowerBi;
using Morph.FSContracts;

internal static class ColumnValidatorFactory
{
    public static ColumnValidator Create(PowerBiColumnType columnType, Field field)
    {
        switch (columnType)
        {
            case PowerBiColumnType.Boolean:
                return new BooleanColumnValidator(columnType, field);
            case PowerBiColumnType.Date:
                return new DateColumnValidator(columnType, field);
            case PowerBiColumnType.Double:
                return new DoubleColumnValidator(columnType, field);
            case PowerBiColumnType.Int64:
                return new Int64ColumnValidator(columnType, field);
            case PowerBiColumnType.String:
                return new StringColumnValidator(columnType, field, 4000);
            case PowerBiColumnType.Decimal:
                // Passing the literal Decimal here is the same as passing columnType, since only
                // that case reaches this line.
                return new DecimalColumnValidator(PowerBiColumnType.Decimal, field);
            default:
                throw new ArgumentOutOfRangeException(nameof(columnType));
        }
    }
}
