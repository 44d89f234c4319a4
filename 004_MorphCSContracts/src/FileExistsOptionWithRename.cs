namespace Morph.CSContracts
{
    /// <summary>
    /// What a command does when the file it is to write already exists, with renaming the new file as a choice.
    /// </summary>
    public enum FileExistsOptionWithRename
    {
        [System.ComponentModel.Description("Overwrite")] Overwrite,
        [System.ComponentModel.Description("Rename")] Rename,
        [System.ComponentModel.Description("Halt project execution")] HaltProjectExecution
    }
}
