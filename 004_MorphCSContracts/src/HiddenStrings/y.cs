/// <summary>
/// Accessor of the hidden strings: returns a marker made from the id alone ("_" + id); no text is decoded.
/// </summary>
public static class y
{
	public static string ahm(int id) => "_" + id;
}
