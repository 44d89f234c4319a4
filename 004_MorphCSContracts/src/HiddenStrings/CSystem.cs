/// <summary>
/// Accessor of the hidden strings: each member is a marker made from its own id alone ("_" + id); no text is decoded.
/// </summary>
public static class CSystem
{
	public static class TLSK
	{
		public const string S_2272 = "_S_2272";
	}
}
