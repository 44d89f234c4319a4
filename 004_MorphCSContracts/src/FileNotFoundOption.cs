namespace Morph.CSContracts
{
    /// <summary>
    /// What a command does when the file it works on does not exist. None is the first member, so it is the
    /// default value.
    /// </summary>
    public enum FileNotFoundOption
    {
        [System.ComponentModel.Description("Do nothing")] None,
        [System.ComponentModel.Description("Halt project execution")] HaltProjectExecution
    }
}
