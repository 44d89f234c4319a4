/*
 * What to do when a column type does not match during a database update: write NULL or fail the
 * batch.
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum UpdateDbColumnTypeMismatchOption
    {
        [Description("Write as NULL")]
        WriteNull = 0,
        [Description("Fail batch")]
        FailBatch = 1
    }
}
