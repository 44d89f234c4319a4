namespace Morph.CSContracts
{
    /// <summary>
    /// How Parse XML names the columns it makes: by the element name, by the last segment of the path only, or by
    /// the full path below the base path.
    /// </summary>
    public enum ParseXmlColumnNamesMode
    {
        ElementName,
        NameOnly,
        FullPath
    }
}
