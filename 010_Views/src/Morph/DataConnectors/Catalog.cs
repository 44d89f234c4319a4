namespace Morph.DataConnectors;

/// <summary>
/// Message texts of the connector editors (a resource class the tree does not hold; each text is read off its
/// name).
/// </summary>
internal static class Catalog
{
    public const string AuthenticationKey = "authentication key";

    public static string PleaseEnterYour(string what)
    {
        return "Please enter your " + what + ".";
    }
}
