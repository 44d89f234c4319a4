using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.OData.Edm;
using Morph.CSContracts;
using Morph.DataServices;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Newtonsoft.Json;

namespace Morph.Server.BusinessLogic.Services.OData;

/// <summary>
/// Chooses how OData entity-set rows get their primary key.
/// <see cref="RowNumberStrategy"/> uses the row number;
/// <see cref="CustomColumnsStrategy"/> uses the configured key columns.
/// </summary>
public abstract class ODataKeyStrategy
{
    /// <summary>
    /// Adds a synthetic Int32 key; every data column stays nullable because none of them identifies
    /// a row.
    /// </summary>
    private sealed class RowNumberStrategy : ODataKeyStrategy
    {
        public static readonly RowNumberStrategy Instance = new();

        private const string KeyName = "RowNumber";

        /// <summary>
        /// The key name must not clash with a data column, ignoring case; for example, with a
        /// column "rownumber" the key gets an underscore suffix instead.
        /// </summary>
        private static string ResolveKeyName(IReadOnlyList<string> names) =>
            Sanitizer.DeduplicateIgnoreCase(names, KeyName, Sanitizer.Suffix.Underscore);

        private sealed class Writer(string name) : RowKeyWriter
        {
            public override void WriteKey(JsonWriter writer, int row)
            {
                writer.WritePropertyName(name);
                writer.WriteValue(row);
            }
        }

        /// <summary>
        /// Must resolve the same name as BuildEntityKeys, or the serialized rows would not match
        /// the EDM key property.
        /// </summary>
        public override RowKeyWriter CreateRowKeyWriter(IReadOnlyList<string> fieldNames, Field[] fields) =>
            new Writer(ResolveKeyName(fieldNames));

        /// <summary>
        /// The key property is added before the data columns so it is declared first in the entity
        /// type.
        /// </summary>
        public override void BuildEntityKeys(EdmEntityType entityType, IReadOnlyList<ODataColumnInfo> columns)
        {
            var rowKey = entityType.AddStructuralProperty(
                ResolveKeyName([.. columns.Select(it => it.Name)]),
                EdmPrimitiveTypeKind.Int32,
                isNullable: false);

            entityType.AddKeys(rowKey);

            foreach (var column in columns)
            {
                entityType.AddStructuralProperty(column.Name, ToEdmKind(column.Type), isNullable: true);
            }
        }
    }

    private sealed class CustomColumnsStrategy : ODataKeyStrategy
    {
        public static readonly CustomColumnsStrategy Instance = new();

        /// <summary>
        /// Key values already come out as ordinary columns, so nothing extra is written per row.
        /// </summary>
        public override RowKeyWriter CreateRowKeyWriter(IReadOnlyList<string> fieldNames, Field[] fields) =>
            RowKeyWriter.None;

        /// <summary>
        /// Key columns are non-nullable because OData key properties must always have a value; all
        /// other columns stay nullable.
        /// </summary>
        public override void BuildEntityKeys(EdmEntityType entityType, IReadOnlyList<ODataColumnInfo> columns)
        {
            var keys = new List<IEdmStructuralProperty>();

            foreach (var column in columns)
            {
                var property = entityType.AddStructuralProperty(
                    column.Name,
                    ToEdmKind(column.Type),
                    isNullable: !column.IsKey);

                if (column.IsKey)
                {
                    keys.Add(property);
                }
            }

            // Several marked columns form one composite key, in column order.
            entityType.AddKeys(keys);
        }
    }

    /// <summary>
    /// Integer maps to Int64 so large whole numbers fit; any unlisted type falls back to String.
    /// </summary>
    private static EdmPrimitiveTypeKind ToEdmKind(ODataExportType type) => type switch
    {
        ODataExportType.Integer => EdmPrimitiveTypeKind.Int64,
        ODataExportType.Decimal => EdmPrimitiveTypeKind.Decimal,
        ODataExportType.Date => EdmPrimitiveTypeKind.Date,
        ODataExportType.DateTimeOffset => EdmPrimitiveTypeKind.DateTimeOffset,
        ODataExportType.Boolean => EdmPrimitiveTypeKind.Boolean,
        ODataExportType.Guid => EdmPrimitiveTypeKind.Guid,
        _ => EdmPrimitiveTypeKind.String,
    };

    /// <summary>
    /// Chooses a key strategy: when a column of the endpoint is marked as a key and row number
    /// source is not selected, the endpoint key consists of all columns marked as keys.
    /// </summary>
    public static ODataKeyStrategy For(ODataEndpointConfiguration config)
    {
        // With no column marked as a key, the row number is used even when custom keys were
        // selected, so the entity set always has a key.
        return !config.KeySource.IsRowNumber && config.Columns.Any(c => c.IsKey)
            ? CustomColumnsStrategy.Instance
            : RowNumberStrategy.Instance;
    }

    /// <summary>
    /// Creates a writer that writes the primary key into each row.
    /// </summary>
    public abstract RowKeyWriter CreateRowKeyWriter(IReadOnlyList<string> fieldNames, Field[] fields);

    /// <summary>
    /// Adds the primary-key property (or properties) to the EDM entity type.
    /// </summary>
    public abstract void BuildEntityKeys(EdmEntityType entityType, IReadOnlyList<ODataColumnInfo> columns);

    /// <summary>
    /// Writes primary-key properties into each serialized row.
    /// </summary>
    public abstract class RowKeyWriter
    {
        /// <summary>
        /// Writes the key property (if any) for <paramref name="row"/>.
        /// </summary>
        public abstract void WriteKey(JsonWriter writer, int row);

        /// <summary>
        /// No-op writer for strategies whose key columns are already emitted as regular columns.
        /// </summary>
        public static readonly RowKeyWriter None = new NoOpWriter();

        private sealed class NoOpWriter : RowKeyWriter
        {
            public override void WriteKey(JsonWriter writer, int row)
            {
            }
        }
    }
}
