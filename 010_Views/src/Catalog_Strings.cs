/// <summary>
/// The catalog's named texts, read by name (CatalogOperations): the errors shown when an entry is not of the kind
/// asked for. Each text is the one its name spells.
/// </summary>
internal static class Catalog_Strings
{
    public static string Error_CatalogEntryNotDataset => "The catalog entry is not a dataset.";

    public static string Error_CatalogEntryNotFile => "The catalog entry is not a file.";
}
