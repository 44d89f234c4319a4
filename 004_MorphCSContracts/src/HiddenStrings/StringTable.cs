/// <summary>
/// Accessor of the hidden strings: returns a marker made from the id alone ("#" + id); no text is decoded.
/// </summary>
public static class StringTable
{
	public static string Get(int id) => "#" + id;

	public static string GetString(int id) => "#" + id;

	public static string Lookup(int id) => "#" + id;

	public static string ResolveString(int id) => "#" + id;

	public static string aau(int id) => "#" + id;

	public static string ade(int id) => "#" + id;

	public static string ake(int id) => "#" + id;

	public static string bgw(int id) => "#" + id;

	public static string brn(int id) => "#" + id;

	public static string fsk(int id) => "#" + id;

	public static string ixx(int id) => "#" + id;

	public static string mom(int id) => "#" + id;
}
