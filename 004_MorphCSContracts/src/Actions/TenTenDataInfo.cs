/*
 * Provides two fixed lookup tables: the gateway names and the list of column formats. Each format
 * pairs a category and type with a sample value and its displayed result. Both tables are built
 * once in static fields, and the same arrays are returned on every access.
 */
using System;
namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// The currently supported gateways.
    /// </summary>
    public static class TenTenDataInfo
    {
        #region Constants and Read-Only Fields

        private static readonly string[] _gateways = new[] { "XG", "LDC", "Columbus" };
        /// <summary>
        /// There are 25 rows grouped by category. Rows written with literal category strings use
        /// the same text as the TenTenDataFormatInfo constants, so matching by a constant finds
        /// them too. Example: the Number row of type % displays the sample 0.5 as 50%.
        /// </summary>
        private static readonly TenTenDataFormatInfo[] _formats = new[]
        {
            // Category    Type        ExampleValue  DisplayedValue 
            new TenTenDataFormatInfo("Text",       "None",     "19850101",        "19850101"),
            new TenTenDataFormatInfo("Text",       "Num",      "19850101",        "19850101"),
            new TenTenDataFormatInfo("Text",       "Date",     "01JAN1985",       "01JAN1985"),
            new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryNumber, "1.0",      "0.5",             "1"),
            new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryNumber, "Currency", "0.5",             "$1"),
            new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryNumber, "%",        "0.5",             "50%"),
            new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryDate, "None",     "2009-05-03",      "2009-05-03"),
            new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryDate, "ISO",      "1985-05-03",      "1985-05-03"),
            new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryDate, "MISO",     "1985-05-03",      "05/03/1985"),
            new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryDate, "US",       "1985-05-03",      "5/3/1985"),
            new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryDate, "MUS",      "1985-05-03",      "05/03/85"),
            new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryDate, "Ldc",      "1985-05-03",      "03MAY1985"),
            new TenTenDataFormatInfo("Month",      "None",     "1998-11-01",      "1998-11-01"),
            new TenTenDataFormatInfo("Month",      "ISO",      "1998-11-01",      "1998-11"),
            new TenTenDataFormatInfo("Month",      "Jan 1998", "1998-11-01",      "Nov 1998"),
            new TenTenDataFormatInfo("Month",      "Jan98",    "1998-11-01",      "Nov98"),
            new TenTenDataFormatInfo("Month",      "1/98",     "1998-11-01",      "11/98"),
            new TenTenDataFormatInfo("Month",      "1Q98",     "1998-01-01",       "1Q98"),
            new TenTenDataFormatInfo("Quarter",    "None",     "1998-02-01",       "1998-02-01"),
            new TenTenDataFormatInfo("Time",       "None",     "13:45:03",         "13:45:03"),
            new TenTenDataFormatInfo("Date+Time",  "None",     "2005-10-17 09:34:12", "2005-10-17 09:34:12"),
            new TenTenDataFormatInfo("Date+Time",  "ISO",      "2005-10-17 09:34:12", "2005-10-17 09:34"),
            new TenTenDataFormatInfo("Date+Time",  "MISO",     "2005-10-17 09:34:12", "17/10/2005 09:34:12"),
            new TenTenDataFormatInfo("Date+Time",  "US",       "2005-10-17 09:34:12", "10/17/2005 09:34:12"),
            new TenTenDataFormatInfo("Date+Time",  "MUS",      "2005-10-17 09:34:12", "17/10/05 09:34"),
        };

        #endregion
        #region Public Properties

        /// <summary>
        /// Returns the shared array itself, not a copy, so a change to an element is seen by every
        /// caller.
        /// </summary>
        public static string[] Gateways
        {
            get { return _gateways; }
        }

        /// <summary>
        /// Like Gateways, this hands out the single static array; callers that need to reorder or
        /// edit entries must copy it first.
        /// </summary>
        public static TenTenDataFormatInfo[] Formats
        {
            get { return _formats; }
        }

        #endregion
    }
}
