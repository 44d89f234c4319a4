namespace Morph.Server.BusinessLogic.Helper;

/// <summary>
/// Picks the singular or plural form of a word for a count ("1 space", "Spaces A, B").
/// </summary>
public static class PlrHelper
{
    public static string SimplePlural(int count, string singular, string plural) => count == 1 ? singular : plural;
}
