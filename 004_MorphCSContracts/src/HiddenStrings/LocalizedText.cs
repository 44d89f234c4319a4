/// <summary>
/// Accessor of the hidden strings: returns a marker made from the id alone ("_" + id); no text is decoded.
/// </summary>
public static class LocalizedText
{
	public static string Get(int id) => "_" + id;

	public static string GetString(int id) => "_" + id;

	public static string htr(int id) => "_" + id;
}
