/*
 * Names the globalization library in use: ICU, NLS, or unknown (0).
 */
namespace Morph.CSContracts.Util
{
    public enum GlobalizationLibrary
    {
        Unknown = 0,

        ICU,

        NLS
    }
}
