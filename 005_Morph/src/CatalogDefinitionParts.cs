using System.IO;

/// <summary>
/// The package parts of a sheet that <see cref="CatalogDefinition"/> callers ask for: the sheet's own
/// part (the target of its workbook relationship) and the relationships part beside it.
/// </summary>
internal static class CatalogDefinitionParts
{
    /// <summary>The sheet's name.</summary>
    public static string GetName(this CatalogDefinition definition) => definition.Name();

    /// <summary>The sheet's part path, as the workbook relationship targets it.</summary>
    public static string GetPath(this CatalogDefinition definition) => definition.RelationId();

    /// <summary>The sheet's part path, as the workbook relationship targets it.</summary>
    public static string RelativePath(this CatalogDefinition definition) => definition.RelationId();

    /// <summary>The sheet's part path (the name <see cref="OfferCatalog"/> keeps).</summary>
    public static string __nce8c64132e4b1a127c33a174(this CatalogDefinition definition) => definition.RelationId();

    /// <summary>The relationships part of the sheet: "dir/_rels/name.rels" for the part "dir/name".</summary>
    public static string __na05f4c9bde89bf0ffe8a9f00(this CatalogDefinition definition)
    {
        string part = definition.RelationId().Replace('\\', '/');
        int slash = part.LastIndexOf('/');
        string folder = slash < 0 ? string.Empty : part.Substring(0, slash + 1);
        return folder + "_rels/" + Path.GetFileName(part) + ".rels";
    }
}
