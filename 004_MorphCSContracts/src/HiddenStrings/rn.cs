/// <summary>
/// Hidden strings read as rn.&lt;key&gt;: each is the marker made from its key alone ("_" + key); no text is decoded.
/// </summary>
public static class rn
{
	public const string papXXlpo5otgCdF1o3WZzQ = "_papXXlpo5otgCdF1o3WZzQ";

	public const string tg66eSgmK1qsfZB4zkxT6hs = "_tg66eSgmK1qsfZB4zkxT6hs";
}
