/*
 * Selects whether a find matches actions that call, iterate, or either; the default (0) is either.
 */
using System.ComponentModel;

namespace Morph.CSContracts.FindActions
{
    public enum CallsIteratesMode
    {
        [Description("Calls or iterates")]
        CallsOrIterates = 0,

        [Description("Calls")]
        Calls,

        [Description("Iterates")]
        Iterates
    }
}
