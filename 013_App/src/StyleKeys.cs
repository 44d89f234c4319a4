/// <summary>
/// Style and brush resource keys of the date picker (CustomDatePicker): each key is the name of its member.
/// </summary>
internal static class StyleKeys
{
    public const string DatePicker = "DatePicker";
    public const string DatePickerCalendar = "DatePickerCalendar";
    public const string TextBoxWithoutValidationTriggers = "TextBoxWithoutValidationTriggers";
    public const string CellTextBoxBrush = "CellTextBoxBrush";
}
