/// <summary>
/// Accessor of the hidden strings: returns a marker made from the id alone ("_" + id); no text is decoded.
/// </summary>
public static class ResourceIds
{
	public static string GetString(int id) => "_" + id;

	public static string joj(int id) => "_" + id;
}
