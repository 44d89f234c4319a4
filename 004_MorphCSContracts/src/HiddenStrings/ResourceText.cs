/// <summary>
/// Accessor of the hidden strings: returns a marker made from the id alone ("_" + id); no text is decoded.
/// </summary>
public static class ResourceText
{
	public static string Get(int id) => "_" + id;

	public static string aqa(int id) => "_" + id;
}
