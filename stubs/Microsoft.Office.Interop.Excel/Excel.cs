// Stand-in for the Excel primary interop assembly (Microsoft.Office.Interop.Excel, not served by NuGet). Excel is
// a host program reached through COM, which is not here: these are the called members only, as interfaces with no
// code. The commands start Excel through its COM class id (Excel Command Helpers.OpenWorkbookAndRun); where Excel is
// not registered that start fails before any of these members is reached.
namespace Microsoft.Office.Core
{
    public enum MsoAutomationSecurity
    {
        msoAutomationSecurityForceDisable
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFixedFormatType
    {
        xlTypePDF
    }

    public enum XlFixedFormatQuality
    {
        xlQualityStandard
    }

    public interface Application
    {
        Workbooks Workbooks { get; }
        bool DisplayAlerts { get; set; }
        bool Visible { get; set; }
        Microsoft.Office.Core.MsoAutomationSecurity AutomationSecurity { get; set; }
        void Quit();
        void CalculateFull();
        void CalculateFullRebuild();
        void CalculateUntilAsyncQueriesDone();
        object Run(object Macro, object Arg1, object Arg2, object Arg3, object Arg4, object Arg5, object Arg6, object Arg7, object Arg8,
            object Arg9, object Arg10, object Arg11, object Arg12, object Arg13, object Arg14, object Arg15, object Arg16, object Arg17,
            object Arg18, object Arg19, object Arg20, object Arg21, object Arg22, object Arg23, object Arg24, object Arg25, object Arg26,
            object Arg27, object Arg28, object Arg29, object Arg30);
    }

    public interface Workbooks
    {
        int Count { get; }
        Workbook this[object Index] { get; }
        Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword,
            object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter,
            object AddToMru, object Local, object CorruptLoad);
    }

    public interface _Workbook
    {
        void Close(object SaveChanges, object Filename, object RouteWorkbook);
    }

    public interface Workbook : _Workbook
    {
        Sheets Sheets { get; }
        Sheets Worksheets { get; }
        Names Names { get; }
        string FullName { get; }
        void RefreshAll();
        void Save();
        void ExportAsFixedFormat(XlFixedFormatType Type, object Filename, object Quality, object IncludeDocProperties, object IgnorePrintAreas,
            object From, object To, object OpenAfterPublish, object FixedFormatExtClassPtr);
    }

    public interface Sheets
    {
        int Count { get; }
        object this[object Index] { get; }
    }

    public interface Worksheet
    {
    }

    public interface Names
    {
        int Count { get; }
        Name Item(object Index, object IndexLocal, object RefersTo);
    }

    public interface Name
    {
        string Name { get; }
        bool Visible { get; }
        dynamic RefersToRange { get; }
    }
}
