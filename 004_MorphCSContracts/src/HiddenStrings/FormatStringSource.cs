/// <summary>
/// Accessor of the hidden strings: returns a marker made from the id alone ("#" + id); no text is decoded.
/// </summary>
public static class FormatStringSource
{
	public static string GetFormat(int id) => "#" + id;

	public static string GetString(int id) => "#" + id;

	public static string awh(int id) => "#" + id;
}
