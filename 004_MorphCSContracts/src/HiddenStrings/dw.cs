/// <summary>
/// Accessor of the hidden strings: returns a marker made from the id alone ("#" + id); no text is decoded.
/// </summary>
public static class dw
{
	public static string alr(int id) => "#" + id;

	public static string alp(int id) => "#" + id;

	public static string _185 => "#185";

	public static string _186 => "#186";

	public static string _187 => "#187";

	public static string _188 => "#188";

	public static string _189 => "#189";

	public static string _190 => "#190";
}
