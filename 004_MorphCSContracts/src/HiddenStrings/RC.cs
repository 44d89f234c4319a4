/// <summary>
/// Resource names read as RC.&lt;key&gt; (an image name that is also its tooltip): each is the marker made from its key
/// alone ("_" + key); no text is decoded.
/// </summary>
public static class RC
{
	public const string ImageClearText = "_ImageClearText";
}
