using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.DataServices;
using Morph.FSContracts;

namespace Morph.DataDrivers.Database.Helpers {

    /// <summary>
    /// Pairs the de-duplicated key rows with the target table columns they match, for deleting rows
    /// by key through a temporary key table.
    /// </summary>
    public class MatchedKeysData {
        /// <summary>
        /// Array of Database Column mappings - field name and DbColumn mappings from dataset to DB
        /// </summary>
        public DbColumnMapping[] MatchingColumns { get; private set; }

        /// <summary>
        /// Dictionary of matching from dataset field into target database table column
        /// </summary>
        public Dictionary<string, DbColumn> MatchingColumnsDict { get; private set; }

        /// <summary>
        /// De-duplicated by key fields Morph Dataset with data from Source data set that we will use for deleting operation in the destination database table
        /// </summary>
        public Dataset Keys { get; private set; }

        /// <summary>
        /// Database columns from target table, for all Data that are matched by the Unique tuples
        /// </summary>
        public DbColumn[] DbColumns { get; private set; }

        /// <summary>
        /// Casted to Morph C#-like data types of the database columns 
        /// </summary>
        public DbColumnType[] DbColumnTypes { get; private set; }


        /// <summary>
        /// Private so instances come only from Create, which de-duplicates the keys and validates
        /// column types first.
        /// </summary>
        MatchedKeysData(Dataset dataset, DbColumnMapping[] matchingColumns) {
            if (dataset == null) {
                throw new ArgumentNullException(nameof(dataset));
            }

            if (matchingColumns == null) {
                throw new ArgumentNullException(nameof(matchingColumns));
            }

            Keys = dataset;
            MatchingColumns = matchingColumns;
            // Duplicate field names in the mappings make ToDictionary throw ArgumentException.
            MatchingColumnsDict = matchingColumns.ToDictionary(d => d.FieldName, d => d.DbColumn);
            // Every field of Keys must have a mapping, else the dictionary lookup throws
            // KeyNotFoundException; Keys is expected to hold only the matched fields.
            DbColumns = Keys.Fields.Select(e => MatchingColumnsDict[e.Name]).ToArray();
            DbColumnTypes = DbColumns.Select( f => f.DataType).ToArray();
        }

        public static MatchedKeysData Create(Dataset dataset, NamePairCollection matchingColumnsCollection, List<DbColumn> targetTableColumns, CancellationToken token) {
            // Checked before any matching or de-duplication, so a cancelled call does no work.
            token.ThrowIfCancellationRequested();

            // With no key columns there is nothing to de-duplicate or match rows on.
            if (matchingColumnsCollection.Count == 0) {
                throw new Exception("Matching columns collection is empty");
            }

            var matchedColumns = ColumnMapper.MatchColumnsWithExplicitMapping(dataset, targetTableColumns, matchingColumnsCollection);
            ColumnMapper.ValidateDbColumnTypesForMatching(matchedColumns);
            var matchedFields = matchedColumns.Select(a => a.FieldName);
            // Each distinct key combination is kept once, so the temporary table holds no repeated
            // keys.
            return new MatchedKeysData(
                dataset: DatasetModule.New(DataServices.Deduplicate.CalcUniqueTuples(token, dataset, matchedFields)),
                matchingColumns: matchedColumns
            );
        }

        public static MatchedKeysData Create(DeleteDbRowsByKeysAction tran, List<DbColumn> targetTableColumns, CancellationToken token) {
            return Create(dataset: tran.FirstInput.Dataset, matchingColumnsCollection: tran.MatchingColumns, targetTableColumns: targetTableColumns, token: token);
        }

        public (string columnName, string columnType)[] CreateColumnsArrayForTempTable(SqlDialectBase dialect) {

            //. Constants
            var extVarcharType = dialect.IsExtendedDbColumnTypeSupported(DbColumnTypeExtended.NTEXT) ? DbColumnTypeExtended.NTEXT : DbColumnTypeExtended.CHAR;
            // Strings are capped at 1040 characters, or less when the dialect's national varchar
            // limit is lower.
            var maxVarcharLen = Math.Min(1040, dialect.GetNationalVarcharMaxLength());

            // Booleans are stored as text, as unbounded text (NTEXT) where the dialect supports it and
            // Char otherwise. The time and binary columns of the other version read here as Other.
            var dbColumnTypeToDbColumnTypeExtendedMapping = new Dictionary<DbColumnType, string> {
                {
                    DbColumnType.Boolean, dialect.GetExtendedColumnType(extVarcharType, null, null, null, null, false)
                },
                {
                    DbColumnType.DateTime, dialect.GetExtendedColumnType(DbColumnTypeExtended.DATETIME, null, null, null, null, false)
                },
                {
                    DbColumnType.Other, dialect.GetExtendedColumnType(DbColumnTypeExtended.DATETIME, null, null, null, null, false)
                },
                {
                    DbColumnType.Text, dialect.GetExtendedColumnType(DbColumnTypeExtended.NVARCHAR, maxVarcharLen, null, null, null, false)
                }
            };

            // Binary keys are mapped only when the dialect supports VarBinary; otherwise they fail
            // in BuildExtendedColumnType.
            if (dialect.IsExtendedDbColumnTypeSupported(DbColumnTypeExtended.VARBINARY)) {
                dbColumnTypeToDbColumnTypeExtendedMapping[DbColumnType.Other] = dialect.GetExtendedColumnType(DbColumnTypeExtended.VARBINARY, null, null, null, null, false);
            }

            string BuildExtendedColumnType(DbColumn a) {
                var morphDbColumnType = a.DataType;
                if (dbColumnTypeToDbColumnTypeExtendedMapping.ContainsKey(morphDbColumnType)) {
                    return dbColumnTypeToDbColumnTypeExtendedMapping[morphDbColumnType];
                }
                // Column types outside the mapping, for example numeric types, are rejected here
                // rather than given a guessed SQL type.
                throw new Exception($"Cannot map {nameof(DbColumnType)}.{morphDbColumnType} to extended DB type");
            }

            (string, string) ToNamePair(DbColumnMapping a) {
                return (a.FieldName, BuildExtendedColumnType(a.DbColumn));
            }

            // Columns follow the order of MatchingColumns and are named by dataset field, not by
            // database column.
            return MatchingColumns.Select(ToNamePair).ToArray();
        }

    }
}
