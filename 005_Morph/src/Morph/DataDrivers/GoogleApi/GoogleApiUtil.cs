namespace Morph.DataDrivers.GoogleApi
{
    public static class GoogleApiUtil
    {
        public const string rsg = MimeTypes.Shortcut;
        public const string rsa = MimeTypes.Spreadsheet;
        /// <summary>The Sheets API's sheet type of a worksheet (a grid of cells).</summary>
        public const string rrv = "GRID";
    }
}
