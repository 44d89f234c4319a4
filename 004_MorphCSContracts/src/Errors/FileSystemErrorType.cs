namespace Morph.CSContracts.Errors
{
    /// <summary>
    /// The kind of a file-system error; Other covers every failure that is neither a missing nor a corrupt file.
    /// </summary>
    public enum FileSystemErrorType
    {
        Other,
        FileNotFound,
        FileCorrupt
    }
}
