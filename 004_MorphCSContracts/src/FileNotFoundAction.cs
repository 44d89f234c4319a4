/*
 * Enumerates responses to a missing file: do nothing, or halt project execution.
 */
namespace Morph.CSContracts
{
    public enum FileNotFoundAction
    {
        [System.ComponentModel.Description("Do nothing")] None,
        [System.ComponentModel.Description("Halt project execution")] HaltProjectExecution
    }
}
