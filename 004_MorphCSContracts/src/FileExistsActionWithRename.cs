/*
 * Enumerates what to do when a target file already exists; Description attributes hold display
 * text.
 */
namespace Morph.CSContracts
{
    public enum FileExistsActionWithRename
    {
        [System.ComponentModel.Description("Overwrite")] Overwrite,
        [System.ComponentModel.Description("Rename")] Rename,
        [System.ComponentModel.Description("Halt project execution")] HaltProjectExecution
    }
}
