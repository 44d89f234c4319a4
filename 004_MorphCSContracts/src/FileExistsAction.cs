/*
 * Lists what to do when a target file exists, with display text given by Description attributes.
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum FileExistsAction
    {
        [Description("Overwrite")]
        Overwrite = 0,
        [Description("Do nothing")]
        DoNothing = 1,
        [Description("Halt project execution")]
        HaltProjectExecution = 2,
    }
}
