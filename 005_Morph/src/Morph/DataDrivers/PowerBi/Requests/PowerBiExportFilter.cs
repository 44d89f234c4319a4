/*
 * One export filter made of a column name, its values and the column type. The type defaults to
 * String, and the name and values start empty rather than null.
 */
using System;

using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.PowerBi.Requests;

public sealed class PowerBiExportFilter
{
    public string Name { get; set; } = string.Empty;

    public string[] Values { get; set; } = [];

    public PowerBiColumnType ColumnType { get; set; } = PowerBiColumnType.String;
}
