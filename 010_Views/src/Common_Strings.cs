/// <summary>
/// The shared named texts, read by name (CatalogOperations); each text is the one its name spells.
/// </summary>
internal static class Common_Strings
{
    public static string Error_UnexpectedState => "Unexpected state.";
}
