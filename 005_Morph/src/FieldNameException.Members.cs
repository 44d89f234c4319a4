using System;

/// <summary>
/// The constructor the dataset overload chains to: it names the field whose cell text is longer than a
/// spreadsheet cell takes (32767 characters), and the row of that cell.
/// </summary>
internal sealed partial class FieldNameException
{
    public FieldNameException(string fieldName, int rowNumber)
        : base($"The text in field '{fieldName}', row {rowNumber}, is longer than 32767 characters, the most a spreadsheet cell holds.")
    {
    }
}
