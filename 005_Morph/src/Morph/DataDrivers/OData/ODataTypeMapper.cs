/*
 * Maps Edm primitive type names from OData metadata to ODataColumnType values through a fixed,
 * case-insensitive table, and returns Unknown instead of throwing for any name it cannot place.
 */
using Morph.CSContracts.Actions;
using System;
using System.Collections.Generic;

namespace Morph.DataDrivers.OData
{
    public static class ODataTypeMapper
    {
        /// <summary>
        /// Keys compare with OrdinalIgnoreCase, so "edm.int32" and "Edm.Int32" both resolve to
        /// Int32.
        /// </summary>
        private static readonly Dictionary<string, ODataColumnType> _mappings = new Dictionary<string, ODataColumnType>(StringComparer.OrdinalIgnoreCase)
        {
            { "Edm.String", ODataColumnType.String },
            { "Edm.Decimal", ODataColumnType.Decimal },
            { "Edm.Double", ODataColumnType.Double },
            { "Edm.Single", ODataColumnType.Single },
            { "Edm.Int32", ODataColumnType.Int32 },
            { "Edm.Int64", ODataColumnType.Int64 },
            { "Edm.Boolean", ODataColumnType.Boolean },
            { "Edm.DateTime", ODataColumnType.DateTime },
            { "Edm.DateTimeOffset", ODataColumnType.DateTimeOffset },
            { "Edm.Time", ODataColumnType.Time },
            { "Edm.Guid", ODataColumnType.Guid },
            { "Edm.Binary", ODataColumnType.Binary }
        };

        public static ODataColumnType ToODataType(string edmTypeName)
        {
            // Null, empty or whitespace-only names return here first, because a null key would
            // make TryGetValue throw.
            if (string.IsNullOrWhiteSpace(edmTypeName))
                return ODataColumnType.Unknown;
            if (!_mappings.TryGetValue(edmTypeName, out var type))
                return ODataColumnType.Unknown;
            return type;
        }
    }

}
