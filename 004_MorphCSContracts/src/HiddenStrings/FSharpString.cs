/// <summary>
/// Accessor of the hidden strings: returns a marker made from the id alone ("_" + id); no text is decoded.
/// </summary>
public static class FSharpString
{
	public static string Create(int id) => "_" + id;
}
