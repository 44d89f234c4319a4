/// <summary>
/// The catalog's named texts, read by name (CatalogOperations): the errors shown when an entry is not of the kind
/// asked for and the icon names of the entries. Each text is the one its name spells.
/// </summary>
internal static class Catalog_Strings
{
    public static string Error_CatalogEntryNotDataset => "The catalog entry is not a dataset.";

    public static string Error_CatalogEntryNotFile => "The catalog entry is not a file.";

    // The names of the icons CatalogOperations.ApplyIconName gives a catalog entry by its result type (IconLibrary
    // finds an icon by its name; an unknown name gives the default icon).
    public static string Icon_Table => "Table";

    public static string Icon_Document => "Document";

    public static string Icon_Link => "Link";

    public static string Icon_Workflow => "Workflow";

    public static string Icon_Folder => "Folder";

    public static string Icon_Calculation => "Calculation";

    public static string Icon_Checklist => "Checklist";

    public static string Icon_DataSheet => "DataSheet";

    public static string Icon_BarCode => "BarCode";
}
