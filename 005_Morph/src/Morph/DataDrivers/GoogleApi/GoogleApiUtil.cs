namespace Morph.DataDrivers.GoogleApi
{
    public static class GoogleApiUtil
    {
        public const string ShortcutMimeType = MimeTypes.Shortcut;
        public const string SpreadsheetMimeType = MimeTypes.Spreadsheet;
        /// <summary>The Sheets API's sheet type of a worksheet (a grid of cells).</summary>
        public const string GridSheetType = "GRID";
    }
}
