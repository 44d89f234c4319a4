/*
 * Builds a dictionary from dataset field names to database column descriptions and checks that the
 * matched columns have types usable for matching. Matching works either by name or through
 * explicit name pairs. The constructor is private, so instances come only from the static
 * MatchColumns factories, which pass the lookup to DatabaseUtil.GetRequiredDbColumns.
 * CalculateFieldIndexes separately maps each dataset field name to its position in the dataset.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.DataDrivers.Database.Helpers
{
    public class ColumnMapping : Dictionary<string, DbColumn>
    {
        private ColumnMapping(Dictionary<string, DbColumn> initializeWith) : base(initializeWith)
        {
        }

        public static ColumnMapping MatchColumns(
            Dataset dataset,
            List<DbColumn> dbColumns,
            bool ignoreDbColumnsCase)
        {
            return new ColumnMapping(DatabaseUtil.GetRequiredDbColumns(
                dbColumns,
                dataset.FieldNames,
                ignoreDbColumnsCase));
        }

        public static ColumnMapping MatchColumns(
            Dataset dataset,
            List<DbColumn> dbColumns,
            NamePairCollection matchingColumns)
        {
            // Each pair links a dataset field to a database column name, and the two projections
            // keep the pairs' order.
            var datasetFieldNames = matchingColumns.Select(p => p.DataFileField);
            var databaseFieldNames = matchingColumns.Select(p => p.Table.Name);
            var datasetColumns = new ErrorCollection();
            // Every failure is collected into datasetColumns first, so the thrown exception lists
            // all missing dataset fields at once.
            if (!ValidationUtil.ValidateColumnsExistence(datasetColumns, dataset, datasetFieldNames, null))
            {
                throw new Exception(datasetColumns.ConcatMessages("Error matching columns:\n"));
            }

            // The ignore-case flag is passed as false, and the result is then indexed by each
            // pair's database name, so that name must equal a key returned from this lookup.
            var filteredDbColumns = DatabaseUtil.GetRequiredDbColumns(dbColumns, databaseFieldNames, false);

            // The result is re-keyed by dataset field name, and ToDictionary throws if two pairs
            // name the same dataset field.
            return new ColumnMapping(matchingColumns
                .ToDictionary(
                    p => p.DataFileField,
                    p => filteredDbColumns[p.Table.Name]));
        }

        public static ColumnMapping MatchColumns(IEnumerable<string> fieldNames, List<DbColumn> dbColumns, bool ignoreDbColumnsCase)
        {
            return new ColumnMapping(DatabaseUtil.GetRequiredDbColumns(dbColumns,
                fieldNames, ignoreDbColumnsCase)
            );
        }

        public static Dictionary<string, int> CalculateFieldIndexes(Dataset dataset)
        {
            Field[] datasetFields = dataset.Fields;
            // Capacity is preallocated to the field count; Add throws if two fields share a name.
            Dictionary<string, int> fieldIndexes = new Dictionary<string, int>(datasetFields.Length);
            for (int i = 0; i < datasetFields.Length; i++)
            {
                fieldIndexes.Add(datasetFields[i].Name, i);
            }
            return fieldIndexes;
        }

        public void ValidateDbColumnTypesForMatching()
        {
            // Only these four column types are accepted, and the first mapped column with any
            // other type stops validation with an exception naming its column and types.
            var types = new HashSet<DbColumnType>
            {
                DbColumnType.DateTime,
                DbColumnType.Int,
                DbColumnType.Decimal,
                DbColumnType.String
            };

            foreach (var pair in this)
            {
                var column = pair.Value;
                if (!types.Contains(column.DataType))
                {
                    throw new Exception("Unable to match column, an unsupported type is specified in database: "
                    + string.Format("column '{0}', type '{1}', native_type {2}", ContractsUtil.ColumnName(column.Name), column.DataType, column.NativeType));
                }
            }
        }
    }
}
