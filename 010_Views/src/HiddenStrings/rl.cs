/// <summary>
/// Hidden strings read as rl.&lt;key&gt;: each is the marker made from its key alone ("_" + key); no text is decoded.
/// </summary>
internal static class rl
{
	public const string Kx0mDDCjpnFVdDNoJTLVXeFe6oBaHtlm = "_Kx0mDDCjpnFVdDNoJTLVXeFe6oBaHtlm";

	public const string tOO5WNVNvhC5lJTKoESS9_IOFa40 = "_tOO5WNVNvhC5lJTKoESS9_IOFa40";
}
