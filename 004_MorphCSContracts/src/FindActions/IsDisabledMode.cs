/*
 * Selects which disabled state a find matches: permanent, temporary or either; the default (0) is
 * permanent.
 */
using System.ComponentModel;

namespace Morph.CSContracts.FindActions
{
    public enum IsDisabledMode
    {
        [Description("Permanently")]
        Permanently = 0,

        [Description("Temporarily")]
        Temporarily,

        [Description("Permanently or temporarily")]
        PermanentlyOrTemporarily
    }
}
