/// <summary>
/// Hidden strings read as ry.&lt;key&gt;: each is the marker made from its key alone ("_" + key); no text is decoded.
/// </summary>
internal static class ry
{
	public const string fOFw5l4rmmZESXJW6IMJ9QhoTuQ = "_fOFw5l4rmmZESXJW6IMJ9QhoTuQ";

	public const string GEIh194OTH2DrBuC94IHB_ejd = "_GEIh194OTH2DrBuC94IHB_ejd";
}
