/*
 * Settings for a rendered export: file type, a page given by title or by name, a report-level
 * filter string, a locale, and an optional hidden-pages flag that stays null unless set.
 */
using Morph.CSContracts;

namespace Morph.DataDrivers.PowerBi.Requests;

public class ExportRenderedOptions
{
    public PowerBiRenderedExportFileType FileType { get; set; }

    public string PageTitle { get; set; }

    public string PageName { get; set; }

    public string ReportLevelFilter { get; set; }

    public string Locale { get; set; }

    public bool? IncludeHiddenPages { get; set; }
}
