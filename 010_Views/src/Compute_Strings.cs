/// <summary>
/// The computations' named texts, read by name (CatalogOperations); each text is the one its name spells.
/// </summary>
internal static class Compute_Strings
{
    public static string Error_ComputationEntryNotScalar => "The computation entry is not a scalar.";
}
