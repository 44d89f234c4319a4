/// <summary>
/// Accessor of the hidden strings (Direct_, which the e-mail connectors reach through a using static):
/// returns a marker made from the id alone ("_" + id); no text is decoded.
/// </summary>
public static class DirectStrings
{
	public static string Direct_(int id) => "_" + id;
}
