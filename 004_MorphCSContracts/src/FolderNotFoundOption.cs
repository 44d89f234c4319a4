namespace Morph.CSContracts
{
    /// <summary>
    /// What a command does when the folder it works on does not exist.
    /// </summary>
    public enum FolderNotFoundOption
    {
        [System.ComponentModel.Description("Do nothing")] None,
        [System.ComponentModel.Description("Fail")] Fail
    }
}
