/*
 * Exception for a dataset field whose mapped database column type doesn't match; each overload
 * reduces its input to the field name and the column's native type.
 */
using System;
using Morph.CSContracts.Database;

namespace Morph.DataDrivers.Database.Helpers {
    public partial class MismatchingDbColumnTypeException : Exception {
        public MismatchingDbColumnTypeException(DbColumnMapping columnMapping) : this(columnMapping.FieldName, columnMapping.DbColumn) { }
        public MismatchingDbColumnTypeException(string fieldName, DbColumn dbColumn) : this(fieldName, dbColumn.NativeType) { }
    }
}
