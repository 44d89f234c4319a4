/// <summary>
/// Accessor of the hidden strings: returns a marker made from the id alone ("#" + id); no text is decoded.
/// </summary>
public static class StringResources
{
	public static string Get(int id) => "#" + id;

	public static string GetString(int id) => "#" + id;

	public static string bcp(int id) => "#" + id;

	public static string cyz(int id) => "#" + id;
}
