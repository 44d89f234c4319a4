/*
 * Which columns a verification covers: all of them, only the selected ones, or all except the
 * selected ones.
 */
using System.ComponentModel;

namespace Morph.CSContracts.Actions.Verify
{
    public enum VerifyColumnsMode
    {
        [Description("All columns")]
        All = 0,
        [Description("Selected columns")]
        Selected = 1,
        [Description("All except selected")]
        AllExceptSelected = 2
    }
}
