/// <summary>
/// Message texts of the spreadsheet readers.
/// </summary>
internal static class Tokens
{
    public const string ElementConversionErrorMessage = "Cannot convert the element";

    public const string WorkSheetRangeIsInvalid = "The worksheet range is invalid";
}
