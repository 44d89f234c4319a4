// Stand-in for the Google.Apis.Sheets.v4 package (not served by NuGet): the Sheets v4 data and the
// spreadsheets resource the drivers use, on the served Google.Apis core, which sends the requests to the
// Sheets REST API for real. Only the members called.
using System.Collections.Generic;
using Google.Apis.Requests;
using Newtonsoft.Json;

namespace Google.Apis.Sheets.v4.Data
{
    public class Spreadsheet : IDirectResponseSchema
    {
        [JsonProperty("spreadsheetId")] public virtual string SpreadsheetId { get; set; }
        [JsonProperty("properties")] public virtual SpreadsheetProperties Properties { get; set; }
        [JsonProperty("sheets")] public virtual IList<Sheet> Sheets { get; set; }
        [JsonProperty("namedRanges")] public virtual IList<NamedRange> NamedRanges { get; set; }
        [JsonProperty("spreadsheetUrl")] public virtual string SpreadsheetUrl { get; set; }
        public virtual string ETag { get; set; }
    }

    public class SpreadsheetProperties
    {
        [JsonProperty("title")] public virtual string Title { get; set; }
        [JsonProperty("locale")] public virtual string Locale { get; set; }
        [JsonProperty("timeZone")] public virtual string TimeZone { get; set; }
        public virtual string ETag { get; set; }
    }

    public class Sheet
    {
        [JsonProperty("properties")] public virtual SheetProperties Properties { get; set; }
        [JsonProperty("data")] public virtual IList<GridData> Data { get; set; }
        public virtual string ETag { get; set; }
    }

    public class SheetProperties
    {
        [JsonProperty("sheetId")] public virtual int? SheetId { get; set; }
        [JsonProperty("title")] public virtual string Title { get; set; }
        [JsonProperty("index")] public virtual int? Index { get; set; }
        [JsonProperty("sheetType")] public virtual string SheetType { get; set; }
        [JsonProperty("hidden")] public virtual bool? Hidden { get; set; }
        [JsonProperty("gridProperties")] public virtual GridProperties GridProperties { get; set; }
        public virtual string ETag { get; set; }
    }

    public class GridProperties
    {
        [JsonProperty("rowCount")] public virtual int? RowCount { get; set; }
        [JsonProperty("columnCount")] public virtual int? ColumnCount { get; set; }
        [JsonProperty("frozenRowCount")] public virtual int? FrozenRowCount { get; set; }
        [JsonProperty("frozenColumnCount")] public virtual int? FrozenColumnCount { get; set; }
        public virtual string ETag { get; set; }
    }

    public class GridData
    {
        [JsonProperty("columnMetadata")] public virtual IList<DimensionProperties> ColumnMetadata { get; set; }
        public virtual string ETag { get; set; }
    }

    public class NamedRange
    {
        [JsonProperty("namedRangeId")] public virtual string NamedRangeId { get; set; }
        [JsonProperty("name")] public virtual string Name { get; set; }
        [JsonProperty("range")] public virtual GridRange Range { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>A range of a sheet: indexes from 0, the ends excluded; a missing bound is unbounded.</summary>
    public class GridRange
    {
        [JsonProperty("sheetId")] public virtual int? SheetId { get; set; }
        [JsonProperty("startRowIndex")] public virtual int? StartRowIndex { get; set; }
        [JsonProperty("endRowIndex")] public virtual int? EndRowIndex { get; set; }
        [JsonProperty("startColumnIndex")] public virtual int? StartColumnIndex { get; set; }
        [JsonProperty("endColumnIndex")] public virtual int? EndColumnIndex { get; set; }
        public virtual string ETag { get; set; }
    }

    public class GridCoordinate
    {
        [JsonProperty("sheetId")] public virtual int? SheetId { get; set; }
        [JsonProperty("rowIndex")] public virtual int? RowIndex { get; set; }
        [JsonProperty("columnIndex")] public virtual int? ColumnIndex { get; set; }
        public virtual string ETag { get; set; }
    }

    public class DimensionRange
    {
        [JsonProperty("sheetId")] public virtual int? SheetId { get; set; }
        [JsonProperty("dimension")] public virtual string Dimension { get; set; }
        [JsonProperty("startIndex")] public virtual int? StartIndex { get; set; }
        [JsonProperty("endIndex")] public virtual int? EndIndex { get; set; }
        public virtual string ETag { get; set; }
    }

    public class DimensionProperties
    {
        [JsonProperty("pixelSize")] public virtual int? PixelSize { get; set; }
        [JsonProperty("hiddenByUser")] public virtual bool? HiddenByUser { get; set; }
        public virtual string ETag { get; set; }
    }

    public class ValueRange : IDirectResponseSchema
    {
        [JsonProperty("range")] public virtual string Range { get; set; }
        [JsonProperty("majorDimension")] public virtual string MajorDimension { get; set; }
        [JsonProperty("values")] public virtual IList<IList<object>> Values { get; set; }
        public virtual string ETag { get; set; }
    }

    public class NumberFormat
    {
        [JsonProperty("type")] public virtual string Type { get; set; }
        [JsonProperty("pattern")] public virtual string Pattern { get; set; }
        public virtual string ETag { get; set; }
    }

    public class CellFormat
    {
        [JsonProperty("numberFormat")] public virtual NumberFormat NumberFormat { get; set; }
        public virtual string ETag { get; set; }
    }

    public class ExtendedValue
    {
        [JsonProperty("numberValue")] public virtual double? NumberValue { get; set; }
        [JsonProperty("stringValue")] public virtual string StringValue { get; set; }
        [JsonProperty("boolValue")] public virtual bool? BoolValue { get; set; }
        [JsonProperty("formulaValue")] public virtual string FormulaValue { get; set; }
        public virtual string ETag { get; set; }
    }

    public class CellData
    {
        [JsonProperty("userEnteredValue")] public virtual ExtendedValue UserEnteredValue { get; set; }
        [JsonProperty("userEnteredFormat")] public virtual CellFormat UserEnteredFormat { get; set; }
        [JsonProperty("formattedValue")] public virtual string FormattedValue { get; set; }
        public virtual string ETag { get; set; }
    }

    public class RowData
    {
        [JsonProperty("values")] public virtual IList<CellData> Values { get; set; }
        public virtual string ETag { get; set; }
    }

    public class AddSheetRequest
    {
        [JsonProperty("properties")] public virtual SheetProperties Properties { get; set; }
        public virtual string ETag { get; set; }
    }

    public class DeleteSheetRequest
    {
        [JsonProperty("sheetId")] public virtual int? SheetId { get; set; }
        public virtual string ETag { get; set; }
    }

    public class UpdateSheetPropertiesRequest
    {
        [JsonProperty("properties")] public virtual SheetProperties Properties { get; set; }
        [JsonProperty("fields")] public virtual object Fields { get; set; }
        public virtual string ETag { get; set; }
    }

    public class UpdateCellsRequest
    {
        [JsonProperty("start")] public virtual GridCoordinate Start { get; set; }
        [JsonProperty("range")] public virtual GridRange Range { get; set; }
        [JsonProperty("rows")] public virtual IList<RowData> Rows { get; set; }
        [JsonProperty("fields")] public virtual object Fields { get; set; }
        public virtual string ETag { get; set; }
    }

    public class AppendCellsRequest
    {
        [JsonProperty("sheetId")] public virtual int? SheetId { get; set; }
        [JsonProperty("rows")] public virtual IList<RowData> Rows { get; set; }
        [JsonProperty("fields")] public virtual object Fields { get; set; }
        public virtual string ETag { get; set; }
    }

    public class RepeatCellRequest
    {
        [JsonProperty("range")] public virtual GridRange Range { get; set; }
        [JsonProperty("cell")] public virtual CellData Cell { get; set; }
        [JsonProperty("fields")] public virtual object Fields { get; set; }
        public virtual string ETag { get; set; }
    }

    public class CutPasteRequest
    {
        [JsonProperty("source")] public virtual GridRange Source { get; set; }
        [JsonProperty("destination")] public virtual GridCoordinate Destination { get; set; }
        [JsonProperty("pasteType")] public virtual string PasteType { get; set; }
        public virtual string ETag { get; set; }
    }

    public class CopyPasteRequest
    {
        [JsonProperty("source")] public virtual GridRange Source { get; set; }
        [JsonProperty("destination")] public virtual GridRange Destination { get; set; }
        [JsonProperty("pasteType")] public virtual string PasteType { get; set; }
        [JsonProperty("pasteOrientation")] public virtual string PasteOrientation { get; set; }
        public virtual string ETag { get; set; }
    }

    public class UpdateDimensionPropertiesRequest
    {
        [JsonProperty("range")] public virtual DimensionRange Range { get; set; }
        [JsonProperty("properties")] public virtual DimensionProperties Properties { get; set; }
        [JsonProperty("fields")] public virtual object Fields { get; set; }
        public virtual string ETag { get; set; }
    }

    public class UpdateChartSpecRequest
    {
        [JsonProperty("chartId")] public virtual int? ChartId { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>One change of a batch update; exactly one of its members is set.</summary>
    public class Request
    {
        [JsonProperty("addSheet")] public virtual AddSheetRequest AddSheet { get; set; }
        [JsonProperty("deleteSheet")] public virtual DeleteSheetRequest DeleteSheet { get; set; }
        [JsonProperty("updateSheetProperties")] public virtual UpdateSheetPropertiesRequest UpdateSheetProperties { get; set; }
        [JsonProperty("updateCells")] public virtual UpdateCellsRequest UpdateCells { get; set; }
        [JsonProperty("appendCells")] public virtual AppendCellsRequest AppendCells { get; set; }
        [JsonProperty("repeatCell")] public virtual RepeatCellRequest RepeatCell { get; set; }
        [JsonProperty("cutPaste")] public virtual CutPasteRequest CutPaste { get; set; }
        [JsonProperty("copyPaste")] public virtual CopyPasteRequest CopyPaste { get; set; }
        [JsonProperty("updateDimensionProperties")] public virtual UpdateDimensionPropertiesRequest UpdateDimensionProperties { get; set; }
        [JsonProperty("updateChartSpec")] public virtual UpdateChartSpecRequest UpdateChartSpec { get; set; }
        public virtual string ETag { get; set; }
    }

    public class BatchUpdateSpreadsheetRequest
    {
        [JsonProperty("requests")] public virtual IList<Request> Requests { get; set; }
        [JsonProperty("includeSpreadsheetInResponse")] public virtual bool? IncludeSpreadsheetInResponse { get; set; }
        public virtual string ETag { get; set; }
    }

    public class BatchUpdateSpreadsheetResponse : IDirectResponseSchema
    {
        [JsonProperty("spreadsheetId")] public virtual string SpreadsheetId { get; set; }
        public virtual string ETag { get; set; }
    }
}
