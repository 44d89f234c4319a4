/// <summary>
/// Accessor of the hidden strings keyed by an opaque text id: returns a marker made from the id alone ("_" + id); no
/// text is decoded.
/// </summary>
public static class CSExternalizedText
{
	public static string Get(string id) => "_" + id;
}
