/*
 * Reports an invalid column name, formatting the message from ColumnDisplayName each time it is
 * read.
 */
using Morph.CSContracts.Locations;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Errors;

public class InvalidColumnNameError : Error
{
    public string ColumnDisplayName { get; set; } = string.Empty;

    public InvalidColumnNameError(string columnDisplayName)
            {
                ColumnDisplayName = columnDisplayName;
            }

    public override string Message => string.Format(
        Localize(nameof(Properties.Resources.InvalidColumnName)),
        ColumnDisplayName);
}
