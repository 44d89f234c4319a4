/// <summary>
/// The accessors of the hidden strings that the desktop calls on LocalizedStrings: each returns a marker made from
/// the id alone ("_" + id); no text is decoded.
/// </summary>
public sealed partial class LocalizedStrings
{
    internal static string Get(int id) => "_" + id;

    internal static string GetString(int id) => "_" + id;

    internal static string ado(int id) => "_" + id;

    internal static string mal(int id) => "_" + id;
}
