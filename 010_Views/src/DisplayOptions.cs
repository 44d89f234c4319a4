using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.CSContracts;

/// <summary>
/// Display options stored under the ExportReportOptions element. Attribute names differ from the
/// property names they hold, so reading and writing must use the same pairs.
/// </summary>
internal sealed class DisplayOptions
{
    private DecimalSeparator numberSeparator;

    private CellBackground gridColor;

    private bool showHeaders = true;

    private bool showTotals;

    private bool highlightTotals;

    private bool showEmptyCells;

    private Language displayLanguage;

    private bool autoFitRows = true;

    private bool autoFitColumns = true;

    public bool GetAutoFitRows()
    {
        return autoFitRows;
    }

    public void SetAutoFitRows(bool value)
    {
        autoFitRows = value;
    }

    public bool GetAutoFitColumns()
    {
        return autoFitColumns;
    }

    public void SetAutoFitColumns(bool value)
    {
        autoFitColumns = value;
    }

    /// <summary>
    /// The auto-profile-column preference under the names the work areas and the catalog browser read it by; the
    /// preferences dialog keeps it in the show-headers slot.
    /// </summary>
    public bool AutoProfileColumn => GetShowHeaders();

    public bool AutoProfileColumnChecked => GetShowHeaders();

    public bool GetAutoProfileColumn() => GetShowHeaders();

    /// <summary>
    /// The preference the workflow editor reads that no preferences page of this tree stores: the table shows its
    /// column suggestions.
    /// </summary>
    public bool ShowSuggestions => true;

    /// <summary>
    /// The number separator under the name the workflow editor reads it by: the paste data dialog takes it as the
    /// default decimal separator of the pasted data.
    /// </summary>
    public DecimalSeparator HasHeaders() => GetNumberSeparator();

    /// <summary>
    /// The number separator under the name the condition list dialog reads it by: values pasted into its manual list
    /// are read with it.
    /// </summary>
    public DecimalSeparator GetDecimalSeparator() => GetNumberSeparator();

    /// <summary>
    /// The number separator under the name the add-data dialog's paste page (Views.ClipboardImportPanel) reads it
    /// by: its decimal separator choice starts on it.
    /// </summary>
    public DecimalSeparator DecimalSeparators() => GetNumberSeparator();

    /// <summary>
    /// The preferences dialog's "Run queries on open" (AutoRunQueries, kept in the auto-fit-columns slot) under the
    /// name the query window reads it by: a new query builder query starts with auto preview (its AutoRunQuery) on.
    /// </summary>
    public bool GetEnableAutoPreviewOnQueryConnectorBuilderByDefault() => GetAutoFitColumns();

    /// <summary>The trace log preference (the preferences dialog names it CollectTraceLog): the run controller writes a trace log of each run.</summary>
    public bool WriteInfoLogEntries() => GetShowTotals();

    public DecimalSeparator GetNumberSeparator()
    {
        return numberSeparator;
    }

    public void SetNumberSeparator(DecimalSeparator value)
    {
        numberSeparator = value;
    }

    public CellBackground GetGridColor()
    {
        return gridColor;
    }

    public void SetGridColor(CellBackground value)
    {
        gridColor = value;
    }

    public bool GetShowHeaders()
    {
        return showHeaders;
    }

    public void SetShowHeaders(bool value)
    {
        showHeaders = value;
    }

    public bool GetShowTotals()
    {
        return showTotals;
    }

    public void SetShowTotals(bool value)
    {
        showTotals = value;
    }

    public bool GetHighlightTotals()
    {
        return highlightTotals;
    }

    public void SetHighlightTotals(bool value)
    {
        highlightTotals = value;
    }

    public bool GetShowEmptyCells()
    {
        return showEmptyCells;
    }

    public void SetShowEmptyCells(bool value)
    {
        showEmptyCells = value;
    }

    public Language GetDisplayLanguage()
    {
        return displayLanguage;
    }

    public void SetDisplayLanguage(Language value)
    {
        displayLanguage = value;
    }

    /// <summary>
    /// If the element is missing nothing changes and current values stay; missing attributes take
    /// the defaults given here.
    /// </summary>
    public void ReadFromXml(XElement b)
    {
        XElement xElement = b.Element("ExportReportOptions");
        if (xElement != null)
        {
            // Stored as "updateTableOfContents"; renaming it would break saved files.
            SetAutoFitRows(XmlUtil.GetXAttributeBoolValue(xElement, "updateTableOfContents", true));
            SetAutoFitColumns(XmlUtil.GetXAttributeBoolValue(xElement, "embedFonts", true));
            SetNumberSeparator(XmlUtil.GetXAttributeEnumValue(xElement, "decimalSeparator", DecimalSeparator.Point));
            SetGridColor(XmlUtil.GetXAttributeEnumValue(xElement, "clippingAreaColor", CellBackground.VeryLightGray));
            SetShowHeaders(XmlUtil.GetXAttributeBoolValue(xElement, "openPdfFileAfterExport", true));
            SetShowTotals(XmlUtil.GetXAttributeBoolValue(xElement, "replaceHttp", false));
            SetHighlightTotals(XmlUtil.GetXAttributeBoolValue(xElement, "removeCanDoLines", false));
            SetShowEmptyCells(XmlUtil.GetXAttributeBoolValue(xElement, "removeRowRepeatedValues", false));
            SetDisplayLanguage(XmlUtil.GetXAttributeEnumValue(xElement, "language", Language.English));
        }
    }

    /// <summary>
    /// Appends a new element each call, so writing twice to the same parent gives two
    /// ExportReportOptions elements.
    /// </summary>
    public void WriteToXml(XElement b)
    {
        XElement xElement = new XElement("ExportReportOptions");
        b.Add(xElement);
        xElement.Add(XmlUtil.CreateAttribute("updateTableOfContents", GetAutoFitRows()), XmlUtil.CreateAttribute("embedFonts", GetAutoFitColumns()), XmlUtil.CreateAttribute("decimalSeparator", GetNumberSeparator()), XmlUtil.CreateAttribute("clippingAreaColor", GetGridColor()), XmlUtil.CreateAttribute("openPdfFileAfterExport", GetShowHeaders()), XmlUtil.CreateAttribute("replaceHttp", GetShowTotals()), XmlUtil.CreateAttribute("removeCanDoLines", GetHighlightTotals()), XmlUtil.CreateAttribute("removeRowRepeatedValues", GetShowEmptyCells()), XmlUtil.CreateAttribute("language", GetDisplayLanguage()));
    }
}
