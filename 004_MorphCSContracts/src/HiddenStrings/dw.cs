/// <summary>
/// Accessor of the hidden strings: returns a marker made from the id alone ("#" + id); no text is decoded.
/// </summary>
public static class dw
{
	public static string alr(int id) => "#" + id;

	public static string alp(int id) => "#" + id;
}
