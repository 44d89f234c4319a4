/// <summary>
/// Accessor of the hidden strings: returns a marker made from the id alone ("_" + id); no text is decoded.
/// </summary>
public static class StringTable
{
	public static string Get(int id) => "_" + id;

	public static string GetString(int id) => "_" + id;

	public static string Lookup(int id) => "_" + id;

	public static string ResolveString(int id) => "_" + id;

	public static string aau(int id) => "_" + id;

	public static string ade(int id) => "_" + id;

	public static string ake(int id) => "_" + id;

	public static string bgw(int id) => "_" + id;

	public static string brn(int id) => "_" + id;

	public static string fsk(int id) => "_" + id;

	public static string ixx(int id) => "_" + id;

	public static string mom(int id) => "_" + id;
}
