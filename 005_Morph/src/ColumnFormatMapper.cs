/*
 * Converts column formats into numeric type codes and builds a per-collection map that holds one
 * entry for each distinct format.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;

using System.Collections.Generic;

/// <summary>Maps column formats to numeric type codes.</summary>
internal static class ColumnFormatMapper
{
    /// <summary>Mapping of column formats to their type codes.</summary>
    private static Dictionary<ColumnFormat, int> typeCodes = new Dictionary<ColumnFormat, int> {
        {
            ColumnFormat.Text,
            1
        },
        {
            ColumnFormat.IntNumber,
            2
        },
        {
            ColumnFormat.RealNumber,
            3
        },
        {
            ColumnFormat.Bool,
            4
        },
        {
            ColumnFormat.DateWithoutTime,
            9
        },
        {
            ColumnFormat.DateWithTime,
            10
        }
    };

    /// <summary>
    /// Auto returns -1. The ContractsUtil date checks run before the table, so a format they accept
    /// gets 14 or 22 and never reaches the table's entries. Any format not handled by these steps
    /// throws UnsupportedEnumValueException.
    /// </summary>
    public static int ToTypeCode(ColumnFormat format)
    {
        if (format == ColumnFormat.Auto)
        {
            return -1;
        }
        if (ContractsUtil.IsDateWithoutTimeColumnFormat(format))
        {
            return 14;
        }
        if (ContractsUtil.IsDateWithTimeColumnFormat(format))
        {
            return 22;
        }
        if (typeCodes.TryGetValue(format, out var value))
        {
            return value;
        }
        throw new UnsupportedEnumValueException(format);
    }

    /// <summary>
    /// Each distinct format is converted only once. For example, columns formatted Text, Text,
    /// IntNumber give {Text: 1, IntNumber: 2}. An unsupported format anywhere in the collection
    /// throws, and no map is returned.
    /// </summary>
    public static Dictionary<ColumnFormat, int> BuildFormatMap(ColumnMetaCollection columns)
    {
        Dictionary<ColumnFormat, int> dictionary = new Dictionary<ColumnFormat, int>();
        for (int i = 0; i < columns.GetCount(); i++)
        {
            ColumnFormat format = columns[i].Format;
            if (!dictionary.ContainsKey(format))
            {
                dictionary.Add(format, ToTypeCode(format));
            }
        }
        return dictionary;
    }
}
