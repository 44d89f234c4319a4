/// <summary>
/// Accessor of the hidden strings: returns a marker made from the id alone ("_" + id); no text is decoded.
/// </summary>
public static class FormatStringSource
{
	public static string GetFormat(int id) => "_" + id;

	public static string GetString(int id) => "_" + id;

	public static string awh(int id) => "_" + id;
}
