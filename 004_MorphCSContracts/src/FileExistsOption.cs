namespace Morph.CSContracts
{
    /// <summary>
    /// What a command does when the file it is to write already exists.
    /// </summary>
    public enum FileExistsOption
    {
        [System.ComponentModel.Description("Overwrite")] Overwrite,
        [System.ComponentModel.Description("Do nothing")] DoNothing,
        [System.ComponentModel.Description("Halt project execution")] HaltProjectExecution
    }
}
