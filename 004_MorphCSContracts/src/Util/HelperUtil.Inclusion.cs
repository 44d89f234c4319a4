namespace Morph.CSContracts.Util;

public static partial class HelperUtil
{
    /// <summary>
    /// The word put after a quantity of listed items in a step's documentation ("3 columns included"):
    /// whether the listed items are the ones taken in or the ones left out.
    /// </summary>
    public static string GetInclusionPhrase(bool included)
    {
        return included ? "included" : "excluded";
    }
}
