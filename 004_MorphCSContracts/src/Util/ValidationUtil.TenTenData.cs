namespace Morph.CSContracts.Util;

public static partial class ValidationUtil
{
    /// <summary>
    /// Checks a 10-10 data table path (dot-separated names, such as "uploads.sales.items"). Returns the error
    /// text, or null for a valid path: callers show it, throw it or ignore it.
    /// </summary>
    public static string ValidateTenTenDataTablePath(string tablePath)
    {
        if (String.IsNullOrWhiteSpace(tablePath))
        {
            return "The table path is empty.";
        }

        if (tablePath.Split('.').Any(String.IsNullOrWhiteSpace))
        {
            return $"The table path '{tablePath}' is not valid: the names in it are separated by single dots, with no empty name.";
        }

        return null;
    }
}
