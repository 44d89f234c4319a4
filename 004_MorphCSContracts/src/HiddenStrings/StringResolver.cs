/// <summary>
/// Accessor of the hidden strings: returns a marker made from the id alone ("_" + id); no text is decoded.
/// </summary>
public static class StringResolver
{
	public static string Lookup(int id) => "_" + id;

	public static string Resolve(int id) => "_" + id;

	public static string kz(int id) => "_" + id;
}
