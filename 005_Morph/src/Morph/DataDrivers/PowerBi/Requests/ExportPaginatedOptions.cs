/*
 * Settings for a paginated export: file type, named parameter values, format settings as string
 * pairs, and a locale. Both collections start empty rather than null.
 */
using System.Collections.Generic;

using Morph.CSContracts;

namespace Morph.DataDrivers.PowerBi.Requests;

public class ExportPaginatedOptions
{
    public PowerBiPaginatedExportFileType FileType { get; set; }

    public List<PowerBiPaginatedParameterValue> Parameters { get; set; } = [];

    public Dictionary<string, string> FormatSettings { get; set; } = [];

    public string Locale { get; set; }
}
