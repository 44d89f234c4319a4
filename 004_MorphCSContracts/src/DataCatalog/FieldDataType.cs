/*
 * Lists the value types a column's metadata can record.
 */
using System;

using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataCatalog
{
    public enum FieldDataType
    {
        Number,
        Text,
        Date,
        Boolean,
        UID,
        Mixed
    }
}
