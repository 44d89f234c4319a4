/*
 * What happens when a zip entry collides with an existing file: keep the newer file, keep the
 * older file, rename, or halt the project run.
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum ZipFileCollisionResolution
    {
        [Description("Keep newer")]
        KeepNewer = 0,
        [Description("Keep older")]
        KeepOlder = 1,
        [Description("Rename")]
        Rename = 2,
        [Description("Halt project execution")]
        HaltProjectExecution = 3
    }
}
