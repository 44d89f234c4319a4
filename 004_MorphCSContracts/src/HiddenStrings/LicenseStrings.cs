/// <summary>
/// Accessor of the hidden strings: returns a marker made from the id alone ("#" + id); no text is decoded.
/// </summary>
public static class LicenseStrings
{
	public static string bua(int id) => "#" + id;
}
