namespace Morph.DataDrivers.Common.ProtoDataset;

/// <summary>
/// The texts of the errors the proto column helpers put in cells; each is followed by the value it is about.
/// </summary>
internal static class SR
{
    public const string CannotBeConvertedToNumber = "Cannot be converted to a number: ";
    public const string ValueOutOfRangeForDecimal = "Value is out of range for a decimal: ";
    public const string DateTimeOutOfOARange = "Date and time is out of range: ";
    public const string DateTimeOffsetOutOfOARange = "Date and time with offset is out of range: ";
    public const string DateOnlyOutOfOARange = "Date is out of range: ";
    public const string UnrecognizedOrUnsupportedValue = "Unrecognized or unsupported value";
}
