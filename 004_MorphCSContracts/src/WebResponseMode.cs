/*
 * What to do with a web response: ignore it, return it as the action result, or save its body to a
 * file. Both Ignore and SaveToFile fail on an HTTP error.
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum WebResponseMode
    {
        [Description("Fail if HTTP error, otherwise ignore")]
        Ignore = 0,
        [Description("Return response as the action result")]
        ReturnAsResult = 1,
        [Description("Fail if HTTP error, otherwise save response body to file")]
        SaveToFile = 2
    }
}
