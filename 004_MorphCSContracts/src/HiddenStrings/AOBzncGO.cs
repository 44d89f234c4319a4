/// <summary>
/// Accessor of the hidden strings: returns a marker made from the id alone ("_" + id); no text is decoded.
/// </summary>
public static class AOBzncGO
{
	public static class Local
	{
		public static string bcGPjHycYWOion(int id) => "_" + id;
	}
}
