/// <summary>
/// Accessor of the hidden strings: returns a marker made from the id alone ("#" + id); no text is decoded.
/// </summary>
public static class StringLookup
{
	public static string Get(int id) => "#" + id;

	public static string GetString(int id) => "#" + id;

	public static string LookupString(int id) => "#" + id;

	public static string beh(int id) => "#" + id;

	public static string ehv(int id) => "#" + id;
}
