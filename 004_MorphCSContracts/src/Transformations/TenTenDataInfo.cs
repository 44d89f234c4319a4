/*
 * Holds static lookup data for 10-10 data: the list of gateway names and the ordered table of
 * predefined formats. Both arrays are filled once in the static constructor and are only read
 * after that, through two getters. The format table is grouped by category in a fixed order, so
 * code that walks Formats sees the entries of each category next to each other.
 */
namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// Class to encapsulate all 10-10 data predefined information.
    /// </summary>
    public static partial class TenTenDataInfo
    {
        /// <summary>
        /// Gateway names in the order set by the static constructor.
        /// </summary>
        private static readonly string[] _gateways;
        /// <summary>
        /// Predefined formats, kept in the order they are declared.
        /// </summary>
        private static readonly TenTenDataFormatInfo[] _tentenDataFormats;


        /// <summary>
        /// The runtime runs this once, before the first access to any static member, so both arrays
        /// are in place before either getter returns them.
        /// </summary>
        static TenTenDataInfo()
        {
            // Three gateway entries. After them, 27 format entries in order: Text 3, Number 3,
            // Date 3, Month 10, Quarter 2, Time 4 and Date+Time 2. Every Date entry uses
            // SampleDate, every Month entry SampleMonth, and so on, so within a category the
            // entries differ only in type and displayed value. The disk file entry uses
            // DiskFilePath for both its sample and its displayed value.
            _gateways = new string[] { FromDatabase, FromClipboard, FromManuallyEnteredData };

            // ordered list
            _tentenDataFormats = new TenTenDataFormatInfo[]
                {
                    // Text
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryText, FormatDiskFile, DiskFilePath, DiskFilePath),
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryText, FormatEditMask, SampleMask, SampleMaskDisplay),
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryText, FormatAnyCharacters, AnyCharactersExample, AnyCharactersDisplay),

                    // Number
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryNumber, FormatNumber1, SampleNumber1, DisplayNumber1),
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryNumber, FormatNumber2, SampleNumber2, DisplayNumber2),
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryNumber, FormatNumber3, SampleNumber3, DisplayNumber3),

                    // Date
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryDate, FormatDate1, SampleDate, DisplayDate1),
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryDate, FormatDate2, SampleDate, DisplayDate2),
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryDate, FormatDate3, SampleDate, DisplayDate3),

                    // Month
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryMonth, FormatMonth1, SampleMonth, DisplayMonth1),
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryMonth, FormatMonth2, SampleMonth, DisplayMonth2),
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryMonth, FormatMonth3, SampleMonth, DisplayMonth3),
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryMonth, FormatMonth4, SampleMonth, DisplayMonth4),
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryMonth, FormatMonth5, SampleMonth, DisplayMonth5),
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryMonth, FormatMonth6, SampleMonth, DisplayMonth6),
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryMonth, FormatMonth7, SampleMonth, DisplayMonth7),
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryMonth, FormatMonth8, SampleMonth, DisplayMonth8),
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryMonth, FormatMonth9, SampleMonth, DisplayMonth9),
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryMonth, FormatMonth10, SampleMonth, DisplayMonth10),

                    // Quarter
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryQuarter, FormatQuarter1, SampleQuarter, DisplayQuarter1),
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryQuarter, FormatQuarter2, SampleQuarter, DisplayQuarter2),

                    // Time
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryTime, FormatTime1, SampleTime, DisplayTime1),
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryTime, FormatTime2, SampleTime, DisplayTime2),
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryTime, FormatTime3, SampleTime, DisplayTime3),
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryTime, FormatTime4, SampleTime, DisplayTime4),

                    // Date + Time
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryDateTime, FormatDateTime1, SampleDateTime, DisplayDateTime1),
                    new TenTenDataFormatInfo(TenTenDataFormatInfo.CategoryDateTime, FormatDateTime2, SampleDateTime, DisplayDateTime2)
                };
        }


        /// <summary>
        /// Gateways property.
        /// </summary>
        public static string[] Gateways
        {
            // Returns the stored array itself, not a copy, so a caller that changes an element
            // changes it for every later reader.
            get { return _gateways; }
        }

        /// <summary>
        /// 10-10 data formats.
        /// </summary>
        public static TenTenDataFormatInfo[] Formats
        {
            // Also returns the stored array itself, so callers share both the array and the
            // TenTenDataFormatInfo objects in it.
            get { return _tentenDataFormats; }
        }
    }
}
