/// <summary>
/// Hidden strings read as rz.&lt;key&gt;: each is the marker made from its key alone ("_" + key); no text is decoded.
/// </summary>
public static class rz
{
	public const string Dataset = "_Dataset";

	public const string Inbox = "_Inbox";
}
